/*
 * Runs once at startup to bring the SQLite database up to the schema and data the rest of the app
 * reads. EnsureCreated builds the full schema only for a database that does not exist yet. Each
 * later step therefore adds a table or column an older file may lack, fills NULL log fields,
 * splits combined log texts into per-language columns, or hashes plain passwords. Every step sits
 * in its own try with an empty catch, so a step that fails is skipped and startup goes on; an
 * ALTER for a column that already exists fails this way.
 */
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using JallaRel.Data;

namespace JallaRel
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            using (var context = new AppDbContext())
            {
                context.Database.EnsureCreated();

                // Asigurăm existența tabelelor pentru structura nouă fără reseții
                try
                {
                    context.Database.ExecuteSqlRaw("CREATE TABLE IF NOT EXISTS Suppliers (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, Phone TEXT, Email TEXT);");
                }
                catch { }

                try
                {
                    context.Database.ExecuteSqlRaw("ALTER TABLE Products ADD COLUMN SupplierId INTEGER NULL REFERENCES Suppliers(Id);");
                }
                catch { }

                try
                {
                    context.Database.ExecuteSqlRaw("ALTER TABLE Logs ADD COLUMN Level TEXT;");
                }
                catch { }

                // Migrare bilingvă istoric (pentru DB-uri deja existente)
                try
                {
                    context.Database.ExecuteSqlRaw("ALTER TABLE Logs ADD COLUMN ActionEn TEXT;");
                }
                catch { }

                try
                {
                    context.Database.ExecuteSqlRaw("ALTER TABLE Logs ADD COLUMN ActionFr TEXT;");
                }
                catch { }

                // Curățare date vechi NULL (previne NullReferenceException în serviciu/statistici)
                try
                {
                    // This needs the Level column from the ALTER above. These updates and the log
                    // split below share one try, so the first failure skips everything after it in
                    // this block.
                    context.Database.ExecuteSqlRaw("UPDATE Logs SET Level = 'Info' WHERE Level IS NULL;");
                    context.Database.ExecuteSqlRaw("UPDATE Logs SET Action = '' WHERE Action IS NULL;");
                    context.Database.ExecuteSqlRaw("UPDATE Logs SET Username = 'System' WHERE Username IS NULL;");
                    context.Database.ExecuteSqlRaw("UPDATE Logs SET ProductInfo = '' WHERE ProductInfo IS NULL;");

                    // Opțional: Migrăm jurnalele vechi bilingve în coloana ActionEn/ActionFr
                    var uncoupled = context.Logs.Where(l => (l.ActionEn == null || l.ActionEn == "") && l.Action != null && l.Action.Contains(" / ")).ToList();
                    if (uncoupled.Any())
                    {
                        // Texts are split on " / " in Romanian, English, French order: "Produs
                        // Adăugat / Product Added / Produit Ajouté" yields those three, while a
                        // two-part text copies its English half into ActionFr as well.
                        foreach (var l in uncoupled)
                        {
                            var parts = l.Action.Split(new[] { " / " }, System.StringSplitOptions.None);
                            if (parts.Length >= 2)
                            {
                                l.Action = parts[0].Trim();
                                l.ActionEn = parts[1].Trim();
                                l.ActionFr = parts.Length >= 3 ? parts[2].Trim() : parts[1].Trim();
                            }
                        }
                        context.SaveChanges();
                    }
                }
                catch { }

                // Capacity shef migrare
                try
                {
                    // Shelves that existed before the column was added get 0 through its default.
                    context.Database.ExecuteSqlRaw("ALTER TABLE Shelves ADD COLUMN Capacity INTEGER DEFAULT 0;");
                }
                catch { }

                // Accounts saved before passwords were hashed keep their password as typed; it is
                // replaced by its hash, so they log in as before.
                try
                {
                    foreach (var user in context.Users.Where(u => !u.PasswordHash.StartsWith(Services.PasswordHasher.Prefix)).ToList())
                        user.PasswordHash = Services.PasswordHasher.Hash(user.PasswordHash);
                    // One SaveChanges stores every rehashed user at once; if it throws, the catch
                    // skips it and startup continues.
                    context.SaveChanges();
                }
                catch { }
            }
        }
    }
}
