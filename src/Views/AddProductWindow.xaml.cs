/*
 * A dialog that collects a new product's fields, checks them and stores the product with its
 * shelf, optional supplier and copied image. Window_Loaded fills the shelf and supplier lists from
 * the database, and the save handler reads their selected values as the product's foreign keys.
 * Saving stops at the first failed check with a message in three languages; otherwise it writes
 * the product, logs it and closes with DialogResult true. Cancel closes with false.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using JallaRel.Data;
using JallaRel.Models;
using JallaRel.Services;

namespace JallaRel.Views
{
    public partial class AddProductWindow : Window
    {
        public AddProductWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (var context = new AppDbContext())
            {
                var shelves = context.Shelves.ToList();
                CmbShelves.ItemsSource = shelves;
                // Preselecting the first shelf lets a save pass the shelf check without the user
                // choosing one. With no shelves the selection stays null and every save is
                // refused.
                if (shelves.Any())
                {
                    CmbShelves.SelectedIndex = 0;
                }

                var suppliers = context.Suppliers.ToList();
                // No supplier is preselected, so an untouched list saves the product with a null
                // SupplierId.
                CmbSuppliers.ItemsSource = suppliers;
            }
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp|All files|*.*";
            if (dialog.ShowDialog() == true)
            {
                TxtImagePath.Text = dialog.FileName;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtName.Text) || CmbShelves.SelectedValue == null)
            {
                Translator.Msg("Numele produsului și raftul sunt obligatorii.", "Product name and shelf are required.", "Le nom du produit et le rayon sont obligatoires.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (!int.TryParse(TxtQuantity.Text, out int qty))
            {
                Translator.Msg("Cantitatea trebuie să fie un număr valid.", "Quantity must be a valid number.", "La quantité doit être un nombre valide.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Both parses follow the current culture, so the decimal separator accepted for the
            // price depends on the system settings.
            if (!decimal.TryParse(TxtPrice.Text, out decimal price))
            {
                Translator.Msg("Prețul trebuie să fie un număr valid.", "Price must be a valid number.", "Le prix doit être un nombre valide.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            using (var context = new AppDbContext())
            {
                // The image is stored before the product row, and the name returned here goes into
                // ImagePath.
                string savedImageName = ImageManager.SaveImageLocal(TxtImagePath.Text);

                // An empty code becomes "PRD-" plus the first eight hex digits of a new GUID, e.g.
                // "PRD-3F9A0C21", drawn again while another product already has it.
                string code = TxtCode.Text.Trim();
                // A typed code skips the loop and is stored trimmed. The empty-string test forces
                // at least one draw when the box is blank.
                while (string.IsNullOrWhiteSpace(TxtCode.Text) && (code == "" || context.Products.Any(p => p.Code == code)))
                    code = "PRD-" + Guid.NewGuid().ToString().Substring(0, 8).ToUpper();
                // The "as int?" cast turns a missing supplier selection into null instead of
                // throwing.
                var newProduct = new Product
                {
                    Code = code,
                    Name = TxtName.Text,
                    Description = TxtDescription.Text,
                    Quantity = qty,
                    Price = price,
                    ImagePath = savedImageName,
                    ShelfId = (int)CmbShelves.SelectedValue,
                    SupplierId = CmbSuppliers.SelectedValue as int? // Salvare automată SupplierId
                };
                context.Products.Add(newProduct);
                context.SaveChanges();
                // The log is written only after SaveChanges succeeds, with the action in Romanian,
                // English and French and "Name (Code)" as its detail.
                LogService.Log("Produs Adăugat", "Product Added", "Produit Ajouté", $"{newProduct.Name} ({newProduct.Code})", "Info");
            }

            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
