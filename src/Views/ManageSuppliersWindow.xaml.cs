/*
 * Lets the user list, add, edit and delete suppliers through a grid and a form. LoadSuppliers
 * builds SupplierVM rows that carry each supplier's product count and binds them to the grid.
 * Selecting a row copies it into the form and remembers it in _selectedSupplier. Save then inserts
 * a new supplier when nothing is selected, or updates the remembered one. Save and Delete both
 * clear the form and reload the grid, and every operation opens its own short-lived AppDbContext.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JallaRel.Data;
using JallaRel.Models;

namespace JallaRel.Views
{
    public partial class ManageSuppliersWindow : Window
    {
        /// <summary>
        /// Supplier picked in the grid; null means the form is in add mode.
        /// DgSuppliers_SelectionChanged sets it and ClearForm resets it. Saving uses only its Id,
        /// because the object is a SupplierVM row and not an entity tracked by the saving context.
        /// </summary>
        private Supplier? _selectedSupplier = null;

        public ManageSuppliersWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The grid is filled once the window has loaded, not in the constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSuppliers();
        }

        private void LoadSuppliers()
        {
            // ToList runs the supplier query first, so the Select runs in memory and issues one
            // Products count query per supplier while db is still open. For example, three
            // suppliers cost one list query plus three count queries.
            using (var db = new AppDbContext())
            {
                // We fetch suppliers and calculate how many products are assigned to each
                var list = db.Suppliers.ToList().Select(s => new SupplierVM
                {
                    Id = s.Id,
                    Name = s.Name,
                    Phone = s.Phone,
                    Email = s.Email,
                    ProductCount = db.Products.Count(p => p.SupplierId == s.Id)
                }).ToList();

                // The rows are plain SupplierVM objects, a subclass of Supplier, so they stay
                // usable after db is disposed and still match the handlers' Supplier type tests.
                DgSuppliers.ItemsSource = list;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is required; phone and email are stored as typed, even when empty.
            if (string.IsNullOrWhiteSpace(TxtName.Text))
            {
                Services.Translator.Msg("Numele este obligatoriu.", "Name is required.", "Le nom est obligatoire.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            using (var db = new AppDbContext())
            {
                if (_selectedSupplier == null)
                {
                    // Adaugare noua
                    var newS = new Supplier
                    {
                        Name = TxtName.Text,
                        Phone = TxtPhone.Text,
                        Email = TxtEmail.Text
                    };
                    db.Suppliers.Add(newS);
                    // The log call comes before SaveChanges; a null Name is logged as an empty
                    // string.
                    Services.LogService.Log("Furnizor Adăugat", "Supplier Added", "Fournisseur Ajouté", newS.Name ?? "", "Info");
                }
                else
                {
                    // Editare existenta
                    var entity = db.Suppliers.Find(_selectedSupplier.Id);
                    // If the supplier no longer exists, Find returns null, nothing is changed and
                    // SaveChanges has nothing to write.
                    if (entity != null)
                    {
                        entity.Name = TxtName.Text;
                        entity.Phone = TxtPhone.Text;
                        entity.Email = TxtEmail.Text;
                        Services.LogService.Log("Furnizor Modificat", "Supplier Edited", "Fournisseur Modifié", entity.Name ?? "", "Info");
                    }
                }
                db.SaveChanges();
            }

            // Clearing before the reload puts the form back in add mode, so the next save cannot
            // edit the same supplier again.
            ClearForm();
            LoadSuppliers();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The button sits inside a grid row, so its DataContext is that row's SupplierVM,
            // which passes the Supplier cast.
            var supplier = btn?.DataContext as Supplier;

            if (supplier != null)
            {
                string msg = Services.Translator.Get("Sigur ștergi furnizorul?", "Delete supplier?", "Supprimer le fournisseur ?");
                string title = Services.Translator.Get("Confirmare", "Confirm", "Confirmation");
                
                // The supplier's name is appended to the translated prompt, and only Yes goes on
                // to delete.
                if (MessageBox.Show($"{msg} {supplier.Name}", title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    using (var db = new AppDbContext())
                    {
                        var entity = db.Suppliers.Find(supplier.Id);
                        if (entity != null)
                        {
                            db.Products.Where(p => p.SupplierId == entity.Id).ToList();
                            db.Suppliers.Remove(entity);
                            db.SaveChanges();
                            // The logged name comes from the grid row, not from the removed
                            // entity.
                            Services.LogService.Log("Furnizor Șters", "Supplier Deleted", "Fournisseur Supprimé", supplier.Name ?? "", "Info");
                        }
                    }
                    // ClearForm also drops any form selection that pointed at the deleted
                    // supplier.
                    ClearForm();
                    LoadSuppliers();
                }
            }
        }

        private void DgSuppliers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, which ClearForm causes, fails this pattern, so the form is left
            // untouched and _selectedSupplier is reset only by ClearForm.
            if (DgSuppliers.SelectedItem is Supplier s)
            {
                _selectedSupplier = s;
                TxtName.Text = s.Name;
                TxtPhone.Text = s.Phone;
                TxtEmail.Text = s.Email;
            }
        }

        private void ClearForm()
        {
            _selectedSupplier = null;
            TxtName.Clear();
            TxtPhone.Clear();
            TxtEmail.Clear();
            // Setting SelectedItem to null raises SelectionChanged, and the handler ignores it.
            DgSuppliers.SelectedItem = null;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Grid row type: a Supplier plus ProductCount, which is filled only in LoadSuppliers.
        /// </summary>
        public class SupplierVM : Supplier
        {
            public int ProductCount { get; set; }
        }
    }
}
