/*
 * Shows one product, and for users whose Role is "Admin" lets them edit and save it. The
 * constructor fills the fields from the given product and loads the shelf and supplier lists into
 * the combo boxes. It also tries to show the product image and builds a QR code from the displayed
 * values. Save validates the name, price and quantity, asks for confirmation, writes the fields to
 * the product found by Id and closes with DialogResult true; Close returns false. With a null
 * product the form stays empty, and Save stores nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using JallaRel.Data;
using JallaRel.Models;
using QRCoder;

namespace JallaRel.Views
{
    public partial class ProductDetailsWindow : Window
    {
        /// <summary>
        /// Product passed in by the caller; saving uses only its Id.
        /// </summary>
        private Product? _product;
        private User? _currentUser;

        public ProductDetailsWindow(Product? product, User? currentUser)
        {
            InitializeComponent();
            _product = product;
            _currentUser = currentUser;

            if (_product != null)
            {
                // Whenever a product is given, the user must be non-null. Any role other than
                // "Admin" gets read-only fields, disabled combos, a hidden Save button and a
                // view-only title.
                if (_currentUser!.Role != "Admin")
                {
                    TxtName.IsReadOnly = true;
                    TxtPriceDisplay.IsReadOnly = true;
                    TxtDescription.IsReadOnly = true;
                    TxtQuantity.IsReadOnly = true;
                    TxtCode.IsReadOnly = true;
                    CmbShelves.IsEnabled = false;
                    CmbSuppliers.IsEnabled = false;
                    BtnSave.Visibility = Visibility.Collapsed;
                    this.Title = Services.Translator.Get("Vizualizare Produs", "View Product", "Voir le produit");
                    TxtHeader.Text = Services.Translator.Get("Detalii Produs", "Product Details", "Détails du produit");
                }

                TxtName.Text = _product.Name;
                string lblShelf = Services.Translator.Get("Raft:", "Shelf:", "Rayon:");
                string lblQty = Services.Translator.Get("Cantitate:", "Quantity:", "Quantité:");
                string lblPrice = Services.Translator.Get("Preț:", "Price:", "Prix:");
                string lblPcs = Services.Translator.Get("buc", "pcs", "pcs");
                string lblCode = Services.Translator.Get("Cod:", "Code:", "Code:");
                string lblSupp = Services.Translator.Get("Furnizor:", "Supplier:", "Fournisseur:");

                TxtName.Text = _product.Name;
                
                // The lists are materialised before the context is disposed. They are assigned
                // before SelectedValue so each combo has items to match the id against.
                using (var db = new AppDbContext())
                {
                    CmbShelves.ItemsSource = db.Shelves.ToList();
                    CmbSuppliers.ItemsSource = db.Suppliers.ToList();
                }

                CmbShelves.SelectedValue = _product.ShelfId;
                // A null SupplierId leaves no supplier selected.
                CmbSuppliers.SelectedValue = _product.SupplierId;
                TxtQuantity.Text = _product.Quantity.ToString();
                TxtCode.Text = _product.Code;
                // Price is formatted with the current culture, and Save parses it back with the
                // same culture, so the round trip stays consistent.
                TxtPriceDisplay.Text = (_product.Price).ToString();
                TxtDescription.Text = _product.Description;

                try
                {
                    // The path may be relative or absolute. With OnLoad, the file is read
                    // completely at EndInit, so it is not held open. Any failure, such as a
                    // missing file or a bad URI, is swallowed and leaves the image empty.
                    if (!string.IsNullOrEmpty(_product.ImagePath))
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri(_product.ImagePath, UriKind.RelativeOrAbsolute);
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.EndInit();
                        ImgProduct.Source = bitmap;
                    }
                }
                catch {}
                
                // The QR code is built from the values just placed in the fields and the shelf
                // selected above.
                UpdateQRCode();
            }
        }
        
        private void UpdateQRCode()
        {
            if (_product == null) return;
            try
            {
                // "N/A" stands in the text when no shelf is selected.
                string shelfName = "N/A";
                if (CmbShelves.SelectedItem is Shelf selShelf)
                    shelfName = selShelf.Name;

                // For example, code A1, name Pen, shelf S2, price 2.50 and quantity 10 give "A1 |
                // Pen | S2 | 2.50EUR | x10". The decimal separator follows the culture used to
                // format the price.
                string qrText = $"{TxtCode.Text} | {TxtName.Text} | {shelfName} | {TxtPriceDisplay.Text}EUR | x{TxtQuantity.Text}";
                
                using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
                using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(qrText, QRCodeGenerator.ECCLevel.M))
                using (BitmapByteQRCode qrCode = new BitmapByteQRCode(qrCodeData))
                {
                    // QRCoder draws 20 pixels per module and returns the image as bitmap bytes.
                    byte[] qrCodeAsBitmapByteArr = qrCode.GetGraphic(20);
                    using (var ms = new MemoryStream(qrCodeAsBitmapByteArr))
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.StreamSource = ms;
                        // OnLoad decodes the image during EndInit, which is required because the
                        // stream is disposed right after.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.EndInit();
                        
                        ImgQrCode.Source = bitmap;
                    }
                }
            }
            catch {}
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtName.Text))
            {
                Services.Translator.Msg("Numele produsului este obligatoriu.", "Product name is required.", "Le nom du produit est obligatoire.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Parsing uses the current culture, so whether "12.5" or "12,5" is accepted depends on
            // it.
            if (!decimal.TryParse(TxtPriceDisplay.Text, out decimal newPrice))
            {
                Services.Translator.Msg("Prețul trebuie să fie un număr valid.", "Price must be a valid number.", "Le prix doit être un nombre valide.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (!int.TryParse(TxtQuantity.Text, out int newQty))
            {
                Services.Translator.Msg("Cantitatea trebuie să fie un număr valid.", "Quantity must be a valid number.", "La quantité doit être un nombre valide.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string promptSave = Services.Translator.Get("Ești sigur că dorești să salvezi aceste modificări?", "Are you sure you want to save these changes?", "Êtes-vous sûr de vouloir enregistrer ces modifications ?");
            string titlePromptSave = Services.Translator.Get("Confirmare", "Confirmation", "Confirmation");

            // Any answer but Yes cancels, and the window stays open with the edits intact.
            if (MessageBox.Show(promptSave, titlePromptSave, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            using (var db = new AppDbContext())
            {
                // With no product, nothing is saved and DialogResult is not set, so the window
                // stays open.
                if (_product == null)
                {
                    return;
                }
                var entity = db.Products.Find(_product.Id);
                if (entity != null)
                {
                    entity.Name = TxtName.Text;
                    entity.Price = newPrice;
                    entity.Description = TxtDescription.Text;
                    entity.Code = TxtCode.Text;
                    entity.Quantity = newQty;
                    
                    // The shelf changes only when an int value is selected, otherwise the old
                    // ShelfId stays; the supplier, by contrast, is cleared to null when none is
                    // selected.
                    if (CmbShelves.SelectedValue is int shId) entity.ShelfId = shId;
                    if (CmbSuppliers.SelectedValue is int sId) entity.SupplierId = sId;
                    else entity.SupplierId = null;

                    db.SaveChanges();
                    // Logging happens only after a successful SaveChanges, with the name and code
                    // of the saved entity.
                    Services.LogService.Log("Produs Modificat (Detalii)", "Product Edited (Details)", "Produit Modifié (Détails)", entity.Name + " (" + entity.Code + ")", "Info");
                }
            }

            // DialogResult true tells the caller of ShowDialog that changes were saved.
            this.DialogResult = true;
            this.Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
