/*
 * Lists shelves with an occupancy figure built from product counts and lets the user edit or
 * delete a shelf. LoadData turns each shelf into an anonymous row, so the button handlers receive
 * that row as DataContext, and ResolveShelf reloads the real Shelf by its Id. Editing and deleting
 * both call LoadData afterwards to refresh the counts. Deleting a shelf that still holds products
 * removes those products in the same save and writes a log entry.
 */
using System.Windows;
using System.Windows.Controls;
using JallaRel.Models;
using JallaRel.Services;
using JallaRel.Data;
using System.Linq;

namespace JallaRel.Views
{
    /// <summary>
    /// ManageShelvesWindow.xaml behaviour
    /// </summary>
    public partial class ManageShelvesWindow : Window
    {
        public ManageShelvesWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void LoadData()
        {
            using (var db = new AppDbContext())
            {
                // Încărcăm rafturile și calculăm utilizarea
                var shelvesData = db.Shelves.ToList().Select(s =>
                {
                    // Numărăm produsele de pe acest raft
                    int used = db.Products.Count(p => p.ShelfId == s.Id);

                    // Calculăm procentul (evităm împărțirea la 0)
                    double percent = s.Capacity > 0 ? ((double)used / s.Capacity) * 100 : 0;
                    if (percent > 100) percent = 100; // Cap la 100%

                    return new
                    {
                        s.Id,
                        s.Name,
                        s.Description,
                        s.ImagePath,
                        s.Capacity,
                        CurrentCount = used,
                        Percentage = percent,
                        ShowBar = s.Capacity > 0,
                        UsageText = s.Capacity > 0 ? $"{used} / {s.Capacity}" : $"{used} items"
                    };
                }).ToList();

                ListShelves.ItemsSource = shelvesData;
            }
        }

        // Elementele listei sunt proiecții; găsim raftul după Id
        private static Shelf ResolveShelf(object context)
        {
            // Handles the case where the bound item is already a Shelf entity.
            if (context is Shelf shelf) return shelf;
            // Reads Id by reflection from the anonymous row. The method returns null if there is
            // no int Id, and Find returns null if that shelf no longer exists.
            if (context?.GetType().GetProperty("Id")?.GetValue(context) is int id)
            {
                using (var db = new AppDbContext())
                {
                    // The context is disposed on return, so the returned entity is not tracked by
                    // any context.
                    return db.Shelves.Find(id);
                }
            }
            return null;
        }

        private void BtnEditShelf_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && ResolveShelf(btn.DataContext) is Shelf s)
            {
                // Deschidem fereastra de editare (EditShelfWindow trebuie să existe deja!)
                var win = new EditShelfWindow(s) { Owner = this };
                // Refreshes only when the edit dialog reports success.
                if (win.ShowDialog() == true) LoadData();
            }
        }

        private void BtnDeleteShelf_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && ResolveShelf(btn.DataContext) is Shelf shelf)
            {
                using (var db = new AppDbContext())
                {
                    // This check chooses which warning to show and whether products are removed
                    // too.
                    bool hasProducts = db.Products.Any(p => p.ShelfId == shelf.Id);

                    MessageBoxResult result;

                    if (hasProducts)
                    {
                        result = Translator.Msg(
                            $"ATENȚIE! Raftul '{shelf.Name}' conține produse.\nȘtergerea acestui raft va șterge automat și absolut TOATE produsele aflate pe el.\nEști absolut sigur că vrei să ștergi raftul și produsele?",
                            $"WARNING! Shelf '{shelf.Name}' contains products.\nDeleting this shelf will automatically delete ALL products on it.\nAre you absolutely sure you want to delete the shelf and its products?",
                            $"ATTENTION! Le rayon '{shelf.Name}' contient des produits.\nLa suppression de ce rayon supprimera automatiquement TOUS les produits qu'il contient.\nÊtes-vous absolument sûr de vouloir supprimer le rayon et ses produits?",
                            "Avertizare Critică", "Critical Warning", "Avertissement Critique", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    }
                    else
                    {
                        result = Translator.Msg(
                            $"Ești sigur că vrei să ștergi raftul '{shelf.Name}'?",
                            $"Are you sure you want to delete shelf '{shelf.Name}'?",
                            $"Êtes-vous sûr de vouloir supprimer le rayon '{shelf.Name}'?",
                            "Confirmare", "Confirm", "Confirmer", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    }

                    if (result == MessageBoxResult.Yes)
                    {
                        // Ștergem mai întâi produsele (Cascade Delete manual)
                        if (hasProducts)
                        {
                            // Only marks the products for removal. They are deleted together with
                            // the shelf by the single SaveChanges below.
                            var productsOnShelf = db.Products.Where(p => p.ShelfId == shelf.Id).ToList();
                            db.Products.RemoveRange(productsOnShelf);
                        }

                        // Acum putem șterge raftul
                        var sInDb = db.Shelves.Find(shelf.Id);
                        if (sInDb != null)
                        {
                            db.Shelves.Remove(sInDb);
                            db.SaveChanges();
                            // Logăm ștergerea
                            string logDetails = hasProducts ? $"{shelf.Name} (+ products)" : shelf.Name;
                            JallaRel.Services.LogService.Log("Raft Șters", "Shelf Deleted", "Rayon Supprimé", logDetails);
                            LoadData();
                        }
                    }
                }
            }
        }
    }
}
