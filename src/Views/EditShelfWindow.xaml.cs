/*
 * Edits one existing shelf in a dialog: the constructor keeps the shelf passed in, Window_Loaded
 * copies its fields into the text boxes, and the save handler writes the edited values back to the
 * stored row with that shelf's Id. The window reports through DialogResult, true after a save
 * attempt and false on cancel, so the caller can decide whether to reload.
 */
using System.Windows;

namespace JallaRel.Views
{
    public partial class EditShelfWindow : Window
    {
        private Models.Shelf _shelfToEdit;

        public EditShelfWindow(Models.Shelf shelf)
        {
            InitializeComponent();
            _shelfToEdit = shelf;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_shelfToEdit != null)
            {
                TxtName.Text = _shelfToEdit.Name;
                TxtDescription.Text = _shelfToEdit.Description;
                TxtImagePath.Text = _shelfToEdit.ImagePath;
                TxtCapacity.Text = _shelfToEdit.Capacity.ToString();
            }
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog { Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp|All files|*.*" };
            if (openFileDialog.ShowDialog() == true)
            {
                TxtImagePath.Text = openFileDialog.FileName;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtName.Text))
            {
                Services.Translator.Msg("Numele raftului este obligatoriu.", "Shelf name is required.", "Le nom du rayon est obligatoire.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            int cap;
            // If the text is not a whole number, TryParse leaves cap at 0, so for example "abc" or
            // "12.5" saves a capacity of 0.
            int.TryParse(TxtCapacity.Text, out cap);

            using (var db = new Data.AppDbContext())
            {
                // The row is reloaded by Id in a fresh context instead of saving the passed
                // object, so only the fields assigned below are changed.
                var s = db.Shelves.Find(_shelfToEdit.Id);
                if (s != null)
                {
                    string savedImgPath = Services.ImageManager.SaveImageLocal(TxtImagePath.Text);
                    s.Name = TxtName.Text;
                    s.Description = TxtDescription.Text;
                    // An empty result from SaveImageLocal keeps the previous image path instead of
                    // clearing it.
                    s.ImagePath = string.IsNullOrEmpty(savedImgPath) ? s.ImagePath : savedImgPath;
                    s.Capacity = cap;
                    db.SaveChanges();

                    Services.LogService.Log("Raft Modificat", "Shelf Edited", "Rayon Modifié", s.Name ?? "", "Info");
                }
            }

            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
