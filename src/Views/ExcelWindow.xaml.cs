/*
 * Moves the product inventory to and from .xlsx files with MiniExcel. Export loads every product
 * with its shelf and supplier and writes one row per product, with column headers in the current
 * interface language. Import reads a sheet whose header row may be in Romanian, English or French,
 * finds columns through GetVal, and adds each row as a new product, creating missing shelves and
 * suppliers by name. Both file operations run inside Task.Run while a status panel and progress
 * bar show what is happening, and a finished import closes the window with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace JallaRel.Views
{
    public partial class ExcelWindow : Window
    {
        public ExcelWindow()
        {
            InitializeComponent();
        }

        private async void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sfd = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Excel Files (*.xlsx)|*.xlsx",
                    FileName = $"Inventar_{DateTime.Now:yyyyMMdd_HHmm}.xlsx"
                };

                if (sfd.ShowDialog() == true)
                {
                    StatusPanel.Visibility = Visibility.Visible;
                    TxtStatus.Text = Services.Translator.Get("Pregătire date...", "Preparing data...", "Préparation des données...");
                    ImportProgress.IsIndeterminate = true;

                    // Header texts are resolved here on the UI thread and captured by the
                    // background lambda; they are the same three-language names GetVal looks for
                    // on import, so an exported file can be imported again.
                    string sCod = Services.Translator.Get("Cod", "Code", "Code");
                    string sNume = Services.Translator.Get("Nume", "Name", "Nom");
                    string sPret = Services.Translator.Get("Preț", "Price", "Prix");
                    string sCant = Services.Translator.Get("Cantitate", "Quantity", "Quantité");
                    string sRaft = Services.Translator.Get("Raft", "Shelf", "Rayon");
                    string sFurnizor = Services.Translator.Get("Furnizor", "Supplier", "Fournisseur");
                    string sDesc = Services.Translator.Get("Descriere", "Description", "Description");

                    await Task.Run(() =>
                    {
                        using (var db = new Data.AppDbContext())
                        {
                            // AsEnumerable switches to in-memory evaluation before the
                            // dictionaries are built, so the null checks and the "Default"
                            // fallback run in C# rather than in SQL. A product without a shelf is
                            // written as shelf "Default", which import maps back to the shelf of
                            // that name.
                            var data = db.Products
                                .Include(p => p.Shelf)
                                .Include(p => p.Supplier)
                                .AsEnumerable()
                                .Select(p => new Dictionary<string, object>
                                {
                                    { sCod, p.Code },
                                    { sNume, p.Name },
                                    { sPret, p.Price },
                                    { sCant, p.Quantity },
                                    { sRaft, p.Shelf != null ? p.Shelf.Name : "Default" },
                                    { sFurnizor, p.Supplier != null ? p.Supplier.Name : "" },
                                    { sDesc, p.Description }
                                }).ToList();
                            MiniExcelLibs.MiniExcel.SaveAs(sfd.FileName, data, printHeader: true, sheetName: "Sheet1");
                        }
                    });

                    // The panel is hidden only after the await, so it stays visible for the whole
                    // write; an exception from the dialog, the query or the file write goes to the
                    // catch below instead.
                    StatusPanel.Visibility = Visibility.Collapsed;
                    Services.Translator.Msg("Export finalizat cu succes!", "Export successfully finished!", "Exportation terminée avec succès!", "Succes", "Success", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                StatusPanel.Visibility = Visibility.Collapsed;
                MessageBox.Show("Eroare la export: " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// Returns, as text, the value of the first column whose header equals any of the three
        /// names ignoring case; a missing column or a null cell gives an empty string, so callers
        /// never get null. For example a header "PRICE" matches the English name "Price".
        /// </summary>
        private string GetVal(IDictionary<string, object?> dict, string ro, string en, string fr)
        {
            foreach (var kvp in dict)
            {
                if (string.Equals(kvp.Key, ro, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(kvp.Key, en, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(kvp.Key, fr, StringComparison.OrdinalIgnoreCase))
                {
                    return kvp.Value?.ToString() ?? "";
                }
            }
            return "";
        }

        private async void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ofd = new Microsoft.Win32.OpenFileDialog { Filter = "Excel Files (*.xlsx)|*.xlsx" };
                if (ofd.ShowDialog() == true)
                {
                    StatusPanel.Visibility = Visibility.Visible;
                    TxtStatus.Text = Services.Translator.Get("Citire fișier...", "Reading file...", "Lecture du fichier...");
                    ImportProgress.IsIndeterminate = true;

                    // With useHeaderRow the first sheet row supplies the column names, so each row
                    // is keyed by header text rather than by column letter.
                    List<object> rows = await Task.Run(() =>
                    {
                        return MiniExcelLibs.MiniExcel.Query(ofd.FileName, useHeaderRow: true).ToList();
                    });

                    var rowsRaw = rows;
                    if (rowsRaw == null || rowsRaw.Count == 0)
                    {
                        StatusPanel.Visibility = Visibility.Collapsed;
                        Services.Translator.Msg("Fișierul este gol!", "The file is empty!", "Le fichier est vide!", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // Nothing has been written yet, so declining the confirmation leaves the
                    // database unchanged.
                    int totalRows = rowsRaw.Count;
                    var confirm = MessageBox.Show(Services.Translator.Get($"Am găsit {totalRows} rânduri în fișier. Continuăm importul?", $"Found {totalRows} rows in the file. Continue import?", $"Trouvé {totalRows} lignes dans le fichier. Continuer l'importation ?"), "Confirmare / Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (confirm != MessageBoxResult.Yes)
                    {
                        StatusPanel.Visibility = Visibility.Collapsed;
                        return;
                    }

                    // The bar switches from indeterminate to a range of 0 to totalRows; with 250
                    // rows, processing row 100 shows 100/250.
                    ImportProgress.IsIndeterminate = false;
                    ImportProgress.Maximum = totalRows;
                    ImportProgress.Value = 0;

                    int addedCount = 0;
                    int errorCount = 0;

                    // All rows share one context. Shelves and suppliers are loaded once into lists
                    // and new ones are appended to them, so later rows with the same name,
                    // compared ignoring case, reuse them instead of creating duplicates.
                    await Task.Run(() =>
                    {
                        using (var db = new Data.AppDbContext())
                        {
                            var shelves = db.Shelves.ToList();
                            var suppliers = db.Suppliers.ToList();

                            int current = 0;
                            foreach (var rowAny in rowsRaw)
                            {
                                current++;
                                // This code runs on a pool thread and WPF controls may only be
                                // touched from the UI thread, so each row's progress update is
                                // marshalled with Invoke, which waits for it.
                                this.Dispatcher.Invoke(() =>
                                {
                                    ImportProgress.Value = current;
                                    TxtStatus.Text = $"{Services.Translator.Get("Procesare:", "Processing:", "Traitement:")} {current}/{totalRows}";
                                });

                                try
                                {
                                    var dict = rowAny as IDictionary<string, object?>;
                                    // Rows that are not dictionaries or have a blank name are
                                    // skipped with continue and count neither as added nor as
                                    // errors, so the two totals need not add up to the row count.
                                    if (dict == null) continue;

                                    string nume = GetVal(dict, "Nume", "Name", "Nom");
                                    if (string.IsNullOrWhiteSpace(nume)) continue;

                                    string cod = GetVal(dict, "Cod", "Code", "Code");
                                    string pretText = GetVal(dict, "Preț", "Price", "Prix");
                                    string cantText = GetVal(dict, "Cantitate", "Quantity", "Quantité");
                                    string raftName = GetVal(dict, "Raft", "Shelf", "Rayon");
                                    string furnizorName = GetVal(dict, "Furnizor", "Supplier", "Fournisseur");
                                    string desc = GetVal(dict, "Descriere", "Description", "Description");

                                    decimal pret = 0m;
                                    // A price or quantity that fails to parse becomes 0 instead of
                                    // rejecting the row; parsing follows the current culture.
                                    decimal.TryParse(pretText, out pret);
                                    int cant = 0;
                                    int.TryParse(cantText, out cant);

                                    // A blank shelf cell maps to a shelf named "Default", matching
                                    // what export writes for products without a shelf.
                                    string shelfName = string.IsNullOrWhiteSpace(raftName) ? "Default" : raftName.Trim();
                                    var shelf = shelves.FirstOrDefault(s => s.Name.Equals(shelfName, StringComparison.OrdinalIgnoreCase));
                                    if (shelf == null)
                                    {
                                        shelf = new Models.Shelf { Name = shelfName, Location = "Excel Import" };
                                        db.Shelves.Add(shelf);
                                        // The new shelf is saved at once so the database assigns
                                        // its Id before shelf.Id is used as the product's foreign
                                        // key below; suppliers are handled the same way.
                                        db.SaveChanges();
                                        shelves.Add(shelf);
                                    }

                                    Models.Supplier? supplier = null;
                                    string supplierName = furnizorName.Trim();
                                    // A blank supplier cell leaves supplier null, and the product
                                    // is stored with a null SupplierId.
                                    if (!string.IsNullOrWhiteSpace(supplierName))
                                    {
                                        supplier = suppliers.FirstOrDefault(s => s.Name.Equals(supplierName, StringComparison.OrdinalIgnoreCase));
                                        if (supplier == null)
                                        {
                                            supplier = new Models.Supplier { Name = supplierName, Phone = "-", Email = "-" };
                                            db.Suppliers.Add(supplier);
                                            db.SaveChanges();
                                            suppliers.Add(supplier);
                                        }
                                    }

                                    string code = cod;
                                    // A code is generated only when the cell is blank: the loop
                                    // runs at least once because code starts blank, and repeats
                                    // while the candidate exists among products added in this
                                    // batch (Local, not yet saved) or in the database. A candidate
                                    // is "PRD-EX-" plus the first 8 characters of a new Guid
                                    // string. A non-blank code from the file is used as given.
                                    while (string.IsNullOrWhiteSpace(cod) && (string.IsNullOrWhiteSpace(code) || db.Products.Local.Any(p => p.Code == code) || db.Products.Any(p => p.Code == code)))
                                        code = "PRD-EX-" + Guid.NewGuid().ToString().Substring(0, 8);
                                    var product = new Models.Product
                                    {
                                        Code = code,
                                        Name = nume,
                                        Price = pret,
                                        Quantity = cant,
                                        Description = desc,
                                        ImagePath = "",
                                        ShelfId = shelf.Id,
                                        SupplierId = supplier?.Id
                                    };

                                    db.Products.Add(product);
                                    // Products are only tracked here and saved together after the
                                    // loop.
                                    addedCount++;
                                }
                                catch
                                {
                                    // An exception in one row, such as from saving a new shelf or
                                    // supplier, is counted and the loop goes on with the next row.
                                    errorCount++;
                                }
                            }
                            // This single save writes every tracked product; if it throws, the
                            // outer catch shows the error and the counts are not reported.
                            db.SaveChanges();
                        }
                    });

                    var msg = Services.Translator.Get($"Adăugate {addedCount} produse, {errorCount} erori.", $"Added {addedCount} products, {errorCount} errors.", $"Ajouté {addedCount} produits, {errorCount} erreurs.");
                    Services.LogService.Log("Import Excel", "Excel Import", "Importation Excel", msg, "Info");

                    StatusPanel.Visibility = Visibility.Collapsed;
                    MessageBox.Show(Services.Translator.Get(
                        $"Import finalizat! {addedCount} produse adăugate" + (errorCount > 0 ? $", {errorCount} rânduri ignorate." : "."),
                        $"Import finished! {addedCount} products added" + (errorCount > 0 ? $", {errorCount} rows skipped." : "."),
                        $"Importation terminée ! {addedCount} produits ajoutés" + (errorCount > 0 ? $", {errorCount} lignes ignorées." : ".")
                    ), Services.Translator.Get("Status", "Status", "Status"), MessageBoxButton.OK, MessageBoxImage.Information);

                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                StatusPanel.Visibility = Visibility.Collapsed;
                MessageBox.Show("Eroare la import: " + ex.Message + ". Verificați documentul Excel.", "Eroare / Error");
            }
        }
    }
}
