/*
 * Edits one existing product in a modal dialog. On load it fills the shelf and supplier lists and
 * copies the product's current values into the inputs. On save it validates the inputs, asks for
 * confirmation, and then writes the changes to the database row with the same Id. The Product
 * passed in supplies only the starting values and the Id, because the row is read again in a new
 * AppDbContext. A DialogResult of true tells the caller to reload.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using JallaRel.Models;
using JallaRel.Data;
using JallaRel.Services;

namespace JallaRel.Views
{
    public partial class EditProductWindow : Window
    {
        private Product _productToEdit;

        public EditProductWindow(Product product)
        {
            InitializeComponent();
            _productToEdit = product;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (var db = new AppDbContext())
            {
                // Incarca rafturile
                var shelves = db.Shelves.ToList();
                CmbShelves.ItemsSource = shelves;

                // Incarca Furnizorii
                var suppliers = db.Suppliers.ToList();
                CmbSuppliers.ItemsSource = suppliers;

                // Pune vechile date in casute
                if (_productToEdit != null)
                {
                    // Set after ItemsSource so that items exist to match; the value is the id, and
                    // BtnSave_Click casts it back with (int).
                    CmbShelves.SelectedValue = _productToEdit.ShelfId;
                    CmbSuppliers.SelectedValue = _productToEdit.SupplierId;
                    TxtCode.Text = _productToEdit.Code;
                    TxtName.Text = _productToEdit.Name;
                    // Uses the current culture, which matches the decimal.TryParse in
                    // BtnSave_Click, so an unchanged price parses back to the same value.
                    TxtPrice.Text = _productToEdit.Price.ToString();
                    TxtDescription.Text = _productToEdit.Description;
                    TxtQuantity.Text = _productToEdit.Quantity.ToString();
                    TxtImagePath.Text = _productToEdit.ImagePath;
                }
            }
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp|All files|*.*";

            if (openFileDialog.ShowDialog() == true)
            {
                TxtImagePath.Text = openFileDialog.FileName;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // A shelf is required, but a supplier is not; an empty supplier selection is saved as
            // null.
            if (string.IsNullOrWhiteSpace(TxtName.Text) || CmbShelves.SelectedValue == null)
            {
                Translator.Msg("Numele produsului și raftul sunt obligatorii.", "Product name and shelf are required.", "Le nom du produit et le rayon sont obligatoires.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Any integer is accepted, including negative and zero quantities; text such as "5.5"
            // is rejected.
            if (!int.TryParse(TxtQuantity.Text, out int qty))
            {
                Translator.Msg("Cantitatea trebuie să fie un număr valid.", "Quantity must be a valid number.", "La quantité doit être un nombre valide.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (!decimal.TryParse(TxtPrice.Text, out decimal price))
            {
                Translator.Msg("Prețul trebuie să fie un număr valid.", "Price must be a valid number.", "Le prix doit être un nombre valide.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string confirmMessage = Translator.Get("Ești sigur că dorești să salvezi aceste modificări?", "Are you sure you want to save these changes?", "Êtes-vous sûr de vouloir enregistrer ces modifications ?");
            string confirmTitle = Translator.Get("Confirmare", "Confirmation", "Confirmation");
            // Answering anything but Yes returns and leaves the window open with the edits intact.
            if (System.Windows.MessageBox.Show(confirmMessage, confirmTitle, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            using (var db = new AppDbContext())
            {
                // If the row has been removed in the meantime, nothing is saved, yet the dialog
                // still closes with true.
                var p = db.Products.Find(_productToEdit.Id);
                if (p != null)
                {
                    // The result replaces the stored image path only when it is non-empty;
                    // otherwise the old path stays.
                    string savedImagePath = ImageManager.SaveImageLocal(TxtImagePath.Text);

                    // A blank code keeps the existing one, and a given code is trimmed; the name
                    // is stored exactly as typed.
                    p.Code = string.IsNullOrWhiteSpace(TxtCode.Text) ? p.Code : TxtCode.Text.Trim();
                    p.Name = TxtName.Text;
                    p.Price = price;
                    p.Description = TxtDescription.Text;
                    p.Quantity = qty;
                    p.ImagePath = string.IsNullOrEmpty(savedImagePath) ? p.ImagePath : savedImagePath;
                    p.ShelfId = (int)CmbShelves.SelectedValue;
                    // "as int?" gives null when no supplier is selected, which clears the
                    // product's supplier.
                    p.SupplierId = CmbSuppliers.SelectedValue as int?;
                    
                    db.SaveChanges();
                    // Logged after SaveChanges, so an exception thrown by the save skips the log
                    // entry.
                    LogService.Log("Produs Modificat", "Product Edited", "Produit Modifié", p.Name + " (" + p.Code + ")", "Info");
                }
            }

            // True makes the dashboard's edit and details handlers reload the product list.
            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False tells the dashboard's edit handler to skip its reload.
            this.DialogResult = false;
            this.Close();
        }
    }
}
