/*
 * Runs the main inventory page for a signed-in user. It greets the user, shows the admin panel
 * only for the "Admin" role, and lists products from the database in ListProducts. Every change to
 * the view (search text, the low-stock toggle, the shelf filter, or a closed dialog) goes through
 * LoadData, which rebuilds the query in a fresh AppDbContext and replaces the list's items. The
 * shelf selection is kept in _selectedShelfIds across reloads. Actions open modal dialogs owned by
 * the hosting window, and most of them reload the list afterwards.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JallaRel.Models;
using JallaRel.Services;
using JallaRel.Data;
using Microsoft.EntityFrameworkCore;

namespace JallaRel.Views
{
    public partial class DashboardPage : Page
    {
        private User _currentUser;
        /// <summary>
        /// Ids of the shelves chosen in the filter dialog; an empty list means no shelf filter is
        /// applied.
        /// </summary>
        private List<int> _selectedShelfIds = new List<int>();

        public DashboardPage(User user)
        {
            InitializeComponent();
            _currentUser = user;
            // Registers the signed-in user with LogService before any of this page's Log calls
            // run.
            LogService.SetUser(user);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            string welcomeWord = Translator.Get("Salut,", "Hello,", "Salut,");
            TxtWelcome.Text = $"{welcomeWord} {_currentUser.Username}!";

            // Shows the first letter of the username in upper case, so "maria" shows "M"; an empty
            // username falls back to "U".
            TxtAvatar.Text = _currentUser.Username.Length > 0 ? _currentUser.Username[0].ToString().ToUpper() : "U";

            string adminRole = Translator.Get("⚡ Administrator", "⚡ Administrator", "⚡ Administrateur");
            string userRole = Translator.Get("👤 Utilizator", "👤 User", "👤 Utilisateur");
            TxtRole.Text = _currentUser.Role == "Admin" ? adminRole : userRole;

            // Only the exact string "Admin" counts as an administrator, so "admin" gets the user
            // view.
            if (_currentUser.Role == "Admin")
            {
                AdminPanel.Visibility = Visibility.Visible;
            }
            else
            {
                AdminPanel.Visibility = Visibility.Collapsed;
            }

            LoadData();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Passes the current alert toggle along with the text so that searching keeps the
            // low-stock filter; a null IsChecked counts as off.
            LoadData(TxtSearch.Text, BtnToggleAlerts.IsChecked ?? false);
        }

        private void BtnToggleAlerts_Click(object sender, RoutedEventArgs e)
        {
            LoadData(TxtSearch.Text, BtnToggleAlerts.IsChecked ?? false);
        }

        private void BtnShelfFilter_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current selection so the dialog can open with it; the list is replaced
            // only when the dialog returns true.
            ShelfFilterWindow win = new ShelfFilterWindow(_selectedShelfIds);
            win.Owner = Window.GetWindow(this);
            if (win.ShowDialog() == true)
            {
                _selectedShelfIds = win.SelectedShelfIds;
                if (_selectedShelfIds.Any())
                {
                    BtnShelfFilter.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(34, 197, 94)); // Green
                } 
                else
                {
                    BtnShelfFilter.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 130, 246)); // Blue
                    // Sets the same brush that MenuRefresh_Click uses for the unfiltered state; if
                    // the conversion gives no Brush, the current background is kept.
                    BtnShelfFilter.Background = new System.Windows.Media.BrushConverter().ConvertFrom("#203b82f6") as System.Windows.Media.Brush ?? BtnShelfFilter.Background;
                }
                LoadData(TxtSearch.Text, BtnToggleAlerts.IsChecked ?? false);
            }
        }

        private void LoadData(string filter = "", bool alertsOnly = false)
        {
            using (var db = new AppDbContext())
            {
                // Loads Shelf and Supplier with each product so the cards and the delete prompt
                // can read them after this context is disposed.
                var query = db.Products.Include(p => p.Shelf).Include(p => p.Supplier).AsQueryable();

                if (!string.IsNullOrWhiteSpace(filter))
                {
                    // Both sides are lowercased, so the match ignores case: "ab" matches a product
                    // whose code is "AB12" and one whose name is "Cable".
                    filter = filter.ToLower();
                    query = query.Where(p => p.Name.ToLower().Contains(filter) || p.Code.ToLower().Contains(filter));
                }

                if (alertsOnly)
                {
                    // Low stock means below 5: a quantity of 4 is shown and a quantity of 5 is
                    // not.
                    query = query.Where(p => p.Quantity < 5);
                }

                if (_selectedShelfIds != null && _selectedShelfIds.Count > 0)
                {
                    // The captured id list becomes a membership test on ShelfId; this filter
                    // combines with the text and alert filters, so a product must pass all of
                    // them.
                    query = query.Where(p => _selectedShelfIds.Contains(p.ShelfId));
                }

                var products = query.ToList();
                // The List set here is what BtnExportPdf_Click reads back, so the export follows
                // the filters currently applied.
                ListProducts.ItemsSource = products;
            }
        }

        private void BtnAddShelf_Click(object sender, RoutedEventArgs e)
        {
            AddShelfWindow win = new AddShelfWindow();
            win.Owner = Window.GetWindow(this);
            if (win.ShowDialog() == true)
            {
                LoadData();
            }
        }

        private void BtnAddProduct_Click(object sender, RoutedEventArgs e)
        {
            using (var db = new AppDbContext())
            {
                // Stops before the dialog opens when the Shelves table has no rows, and tells the
                // user to add a shelf first.
                if (!db.Shelves.Any())
                {
                    Translator.Msg("Adaugă un raft prima dată!", "Add a shelf first!", "Ajoutez d'abord un rayon!", "Atenție", "Warning", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            AddProductWindow win = new AddProductWindow();
            win.Owner = Window.GetWindow(this);
            if (win.ShowDialog() == true)
            {
                LoadData();
            }
        }

        private void BtnManageShelves_Click(object sender, RoutedEventArgs e)
        {
            ManageShelvesWindow win = new ManageShelvesWindow();
            win.Owner = Window.GetWindow(this);
            // Reloads whenever the dialog closes with a result of true or false; only a null
            // result skips the reload.
            if (win.ShowDialog() == true || win.DialogResult == false)
            {
                LoadData();
            }
        }

        private void BtnManageSuppliers_Click(object sender, RoutedEventArgs e)
        {
            ManageSuppliersWindow win = new ManageSuppliersWindow();
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
            // Reloads after every close, whatever the dialog returned.
            LoadData();
        }

        private void BtnExcel_Click(object sender, RoutedEventArgs e)
        {
            ExcelWindow win = new ExcelWindow();
            win.Owner = Window.GetWindow(this);
            if (win.ShowDialog() == true || win.DialogResult == false)
            {
                LoadData();
            }
        }

        private void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            BackupWindow win = new BackupWindow();
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void MenuDeleteProduct_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            // The context menu item inherits the card's DataContext, which is the Product it was
            // opened on.
            var prod = mi?.DataContext as Product;
            if (prod != null)
            {
                string msgRo = $"Ești sigur că vrei să ștergi {prod.Name} (Raft: {prod.Shelf?.Name})?";
                string msgEn = $"Are you sure you want to delete {prod.Name} (Shelf: {prod.Shelf?.Name})?";
                string msgFr = $"Êtes-vous sûr de vouloir supprimer {prod.Name} (Rayon: {prod.Shelf?.Name})?";

                var res = Translator.Msg(msgRo, msgEn, msgFr, "Confirmare", "Confirm", "Confirmer", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (res == MessageBoxResult.Yes)
                {
                    using (var db = new AppDbContext())
                    {
                        // Looks the row up again by Id in a new context because prod came from a
                        // context that is already disposed; if the row no longer exists, nothing
                        // is removed but the list is still reloaded.
                        var p = db.Products.Find(prod.Id);
                        if (p != null)
                        {
                            // Logs before Remove and SaveChanges, while p's Name and Code are
                            // still loaded.
                            LogService.Log("Produs Șters", "Product Deleted", "Produit Supprimé", p.Name + " (" + p.Code + ")", "Info");
                            db.Products.Remove(p);
                            db.SaveChanges();
                        }
                    }
                    LoadData();
                }
            }
        }

        private void MenuEditProduct_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            var prod = mi?.DataContext as Product;
            if (prod != null)
            {
                EditProductWindow win = new EditProductWindow(prod);
                win.Owner = Window.GetWindow(this);
                if (win.ShowDialog() == true)
                {
                    LoadData();
                }
            }
        }

        private void ProductCard_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Acts only on double clicks; single clicks on a card do nothing here.
            if (e.ClickCount == 2)
            {
                var card = sender as System.Windows.Controls.Border;
                var prod = card?.DataContext as Product;
                if (prod != null)
                {
                    ProductDetailsWindow win = new ProductDetailsWindow(prod, _currentUser);
                    win.Owner = Window.GetWindow(this);
                    if (win.ShowDialog() == true)
                    {
                        LoadData();
                    }
                }
            }
        }

        private void BtnLogs_Click(object sender, RoutedEventArgs e)
        {
            LogsWindow win = new LogsWindow();
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void BtnManageUsers_Click(object sender, RoutedEventArgs e)
        {
            ManageUsersWindow win = new ManageUsersWindow();
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void BtnExportPdf_Click(object sender, RoutedEventArgs e)
        {
            // The cast yields null before any load has run, and in that case the message below is
            // shown instead of an export.
            var currentProducts = ListProducts.ItemsSource as System.Collections.Generic.List<Product>;

            if (currentProducts != null && currentProducts.Count > 0)
            {
                PdfService.ExportInventoryToPdf(currentProducts);
            }
            else
            {
                Translator.Msg("Nu există produse de exportat.", "There are no products to export.", "Il n'y a aucun produit à exporter.", "Sistem", "System", "Système", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void MenuRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text fires TextChanged, which may reload once on its own; the final
            // LoadData runs after every filter has been reset.
            TxtSearch.Text = string.Empty;
            _selectedShelfIds.Clear();
            BtnShelfFilter.Background = new System.Windows.Media.BrushConverter().ConvertFrom("#203b82f6") as System.Windows.Media.Brush ?? BtnShelfFilter.Background;
            BtnToggleAlerts.IsChecked = false;
            LoadData();
        }

        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            // Navigates to a fresh login page; the current user is not carried over.
            this.NavigationService.Navigate(new LoginPage());
        }
    }
}
