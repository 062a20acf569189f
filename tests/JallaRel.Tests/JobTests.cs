/*
 * xUnit tests that run the app's own services against real files and a database: remembered
 * logins, password hashing, language choice, the activity log, product links and image copying.
 * State outlives each test, namely the files beside the binaries, language.json,
 * LanguageManager.Instance, the user given to LogService.SetUser, and the database, which the
 * database tests reset with TestDatabase.Fresh.
 */
using JallaRel.Data;
using JallaRel.Models;
using JallaRel.Services;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace JallaRel.Tests
{
    public class JobTests
    {
        [Fact]
        public void RememberMe_KeepsAnEncryptedPasswordUntilCleared()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "saved_accounts.json");
            // File.Delete does nothing when the file is absent, so the test always starts with no
            // saved accounts, whatever an earlier run left.
            File.Delete(file);

            SecureStorage.SaveAccount("ana", "parola-secreta");
            Assert.Equal("parola-secreta", SecureStorage.GetPassword("ana"));
            Assert.Contains("ana", SecureStorage.LoadAll().Keys);
            Assert.DoesNotContain("parola-secreta", File.ReadAllText(file));

            // Writing a value that is not Base64 checks that an unreadable entry reads back as an
            // empty string, while an account that has been removed reads as null below.
            File.WriteAllText(file, "{\"ana\":\"not base64\"}");
            Assert.Equal("", SecureStorage.GetPassword("ana"));

            SecureStorage.RemoveAccount("ana");
            Assert.Null(SecureStorage.GetPassword("ana"));
            Assert.Empty(SecureStorage.LoadAll());
        }

        [Fact]
        public void Accounts_KeepASaltedHashThatOnlyTheRightPasswordMatches()
        {
            var ana = new User { Username = "ana", PasswordHash = PasswordHasher.Hash("parola-secreta") };
            var ion = new User { Username = "ion", PasswordHash = PasswordHasher.Hash("parola-secreta") };

            Assert.DoesNotContain("parola-secreta", ana.PasswordHash);
            // The same password hashed twice must give different stored strings, which the random
            // salt drawn on each Hash call ensures.
            Assert.NotEqual(ana.PasswordHash, ion.PasswordHash);
            Assert.True(PasswordHasher.Verify("parola-secreta", ana.PasswordHash));
            Assert.False(PasswordHasher.Verify("Parola-secreta", ana.PasswordHash));
            // A plain password has no pbkdf2 prefix and no three colon-separated parts, so Verify
            // refuses it rather than matching it to itself.
            Assert.False(PasswordHasher.Verify("parola-secreta", "parola-secreta"));
        }

        [Fact]
        public void Language_IsSavedAndFollowedByTextsAndLogActions()
        {
            // The entry gets only Romanian and English actions, so the French case below is
            // expected to show the Romanian one.
            var log = new MovementLog { Action = "Produs Adăugat", ActionEn = "Product Added" };

            LanguageManager.Instance.ChangeLanguage("en");
            Assert.Contains("\"en\"", File.ReadAllText("language.json"));
            Assert.Equal("Save", Translator.Get("Salvează", "Save", "Enregistrer"));
            Assert.Equal("Product Added", log.DisplayAction);

            LanguageManager.Instance.ChangeLanguage("fr");
            Assert.Equal("Enregistrer", Translator.Get("Salvează", "Save", "Enregistrer"));
            Assert.Equal("Produs Adăugat", log.DisplayAction);

            // A code outside the three known languages falls back to the Romanian texts.
            LanguageManager.Instance.ChangeLanguage("de");
            Assert.Equal("Salvează", Translator.Get("Salvează", "Save", "Enregistrer"));
            Assert.Equal("Produs Adăugat", log.DisplayAction);
        }

        [Fact]
        public void ActivityLog_StoresEachEntryWithItsUser()
        {
            TestDatabase.Fresh();

            LogService.Log("Raft Adăugat", "Shelf Added", "Rayon Ajouté", "Raft A");
            LogService.SetUser(new User { Username = "maria", Role = "Admin" });
            // The first entry is written before any user is set and must be recorded as System.
            // After SetUser, entries carry that user's name, and the fifth argument becomes the
            // entry's Level.
            LogService.Log("Produs Șters", "Product Deleted", "Produit Supprimé", "Surub (PRD-1)", "Info");

            using var db = new AppDbContext();
            var logs = db.Logs.OrderBy(l => l.Id).ToList();
            Assert.Equal(2, logs.Count);
            Assert.Equal("System", logs[0].Username);
            Assert.Equal("maria", logs[1].Username);
            Assert.Equal(("Produs Șters", "Product Deleted", "Produit Supprimé"), (logs[1].Action, logs[1].ActionEn, logs[1].ActionFr));
            Assert.Equal("Surub (PRD-1)", logs[1].ProductInfo);
            Assert.Equal("Info", logs[1].Level);
        }

        [Fact]
        public void Inventory_ProductKeepsShelfAndLosesOnlyADeletedSupplier()
        {
            TestDatabase.Fresh();
            using (var db = new AppDbContext())
            {
                var shelf = new Shelf { Name = "Raft A", Location = "Depozit Principal", Capacity = 10 };
                var supplier = new Supplier { Name = "Furnizor SRL", Phone = "0700", Email = "f@x.ro" };
                // Adding only the product also inserts the new shelf and supplier it refers to,
                // since EF Core adds the untracked entities reachable from an added one.
                db.Products.Add(new Product { Code = "PRD-1", Name = "Surub", Quantity = 3, Price = 2.5m, Shelf = shelf, Supplier = supplier });
                db.SaveChanges();
            }

            using (var db = new AppDbContext())
            {
                var product = db.Products.Include(p => p.Shelf).Include(p => p.Supplier).Single();
                Assert.Equal("Raft A", product.Shelf!.Name);
                Assert.Equal("Furnizor SRL", product.Supplier!.Name);
                Assert.Equal(2.5m, product.Price);

                // Clearing the tracker forgets the loaded product, so EF Core cannot null its
                // SupplierId in memory. The change must then come from the set-null delete rule on
                // the foreign key.
                db.ChangeTracker.Clear();
                db.Suppliers.Remove(db.Suppliers.Find(product.SupplierId)!);
                db.SaveChanges();
            }

            using (var db = new AppDbContext())
            {
                var product = db.Products.Single();
                Assert.Null(product.SupplierId);
                Assert.Equal("Surub", product.Name);
            }
        }

        [Fact]
        public void Pictures_AreCopiedIntoImgOnce()
        {
            var source = Path.Combine(Path.GetTempPath(), "jallarel-photo.jpg");
            File.WriteAllBytes(source, new byte[] { 1, 2, 3 });

            var saved = ImageManager.SaveImageLocal(source);
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "img"), Path.GetDirectoryName(saved));
            Assert.Equal(".jpg", Path.GetExtension(saved));
            Assert.NotEqual("jallarel-photo.jpg", Path.GetFileName(saved));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(saved));

            // A path already inside img comes back unchanged rather than being copied a second
            // time.
            Assert.Equal(saved, ImageManager.SaveImageLocal(saved));
            Assert.Equal("", ImageManager.SaveImageLocal(Path.Combine(Path.GetTempPath(), "missing.jpg")));
        }
    }
}
