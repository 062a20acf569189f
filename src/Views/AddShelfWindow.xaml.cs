/*
 * A dialog that adds a shelf with a name, description, capacity and optional image copied by
 * ImageManager, then logs it. Only the name is checked, and the location is set in code rather
 * than entered. Save closes with DialogResult true and Cancel with false.
 */
using System.Windows;
using Microsoft.Win32;
using JallaRel.Data;
using JallaRel.Models;
using JallaRel.Services;

namespace JallaRel.Views
{
    public partial class AddShelfWindow : Window
    {
        public AddShelfWindow()
        {
            InitializeComponent();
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
            if (string.IsNullOrWhiteSpace(TxtName.Text))
            {
                Translator.Msg("Numele raftului este obligatoriu.", "Shelf name is required.", "Le nom du rayon est obligatoire.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The parse result is ignored: blank or non-numeric text such as "abc" leaves capacity
            // at 0, the same value older shelves got at migration.
            int.TryParse(TxtCapacity.Text, out int capacity);

            using (var context = new AppDbContext())
            {
                string savedImageName = ImageManager.SaveImageLocal(TxtImagePath.Text);
                var newShelf = new Shelf
                {
                    Name = TxtName.Text,
                    Description = TxtDescription.Text,
                    Location = "Depozit Principal", // Hardcodat, invizibil utilizatorului conform cerinței
                    ImagePath = savedImageName,
                    Capacity = capacity
                };
                context.Shelves.Add(newShelf);
                context.SaveChanges();
                // The log follows the save, so a SaveChanges that throws writes no entry.
                LogService.Log("Raft Adăugat", "Shelf Added", "Rayon Ajouté", newShelf.Name ?? "", "Info");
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
