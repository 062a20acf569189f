/*
 * Gives a list of users with per-row buttons to promote to Admin, demote to User, or delete. Each
 * handler takes the User from the clicked button's DataContext and loads the matching entity by Id
 * in a fresh AppDbContext. It then changes the entity, saves and logs. Finally it reloads the
 * whole list so the rows reflect the database. The list is first filled in the constructor.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JallaRel.Data;
using JallaRel.Models;

namespace JallaRel.Views
{
    public partial class ManageUsersWindow : Window
    {
        public ManageUsersWindow()
        {
            InitializeComponent();
            // Loading runs inside the constructor, so a database error surfaces while the window
            // is being created.
            LoadUsers();
        }

        private void LoadUsers()
        {
            using (var db = new AppDbContext())
            {
                // ToList materialises the users before db is disposed, so the bound rows are
                // detached objects.
                var list = db.Users.ToList();
                ListUsers.ItemsSource = list;
            }
        }

        private void BtnMakeAdmin_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var userToMod = btn?.DataContext as User;

            if (userToMod != null)
            {
                using (var db = new AppDbContext())
                {
                    // The entity is re-fetched by Id because the row object is not tracked by this
                    // context.
                    var entity = db.Users.Find(userToMod.Id);
                    if (entity != null)
                    {
                        // The literal "Admin" is the same string RegisterPage assigns and
                        // ProductDetailsWindow checks, so the spelling must match exactly.
                        entity.Role = "Admin";
                        db.SaveChanges();
                        Services.LogService.Log("Rol Schimbat", "Role Changed", "Rôle Modifié", $"User: {entity.Username} -> Admin", "Info");
                    }
                }
                // The reload runs even when Find returned null, which drops a row whose user no
                // longer exists.
                LoadUsers();
            }
        }

        private void BtnMakeUser_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var userToMod = btn?.DataContext as User;

            if (userToMod != null)
            {
                using (var db = new AppDbContext())
                {
                    var entity = db.Users.Find(userToMod.Id);
                    if (entity != null)
                    {
                        // Sets the plain "User" role, the same default RegisterPage assigns.
                        entity.Role = "User";
                        db.SaveChanges();
                        Services.LogService.Log("Rol Schimbat", "Role Changed", "Rôle Modifié", $"User: {entity.Username} -> User", "Info");
                    }
                }
                LoadUsers();
            }
        }

        private void BtnDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var userToDelete = btn?.DataContext as User;
            
            if (userToDelete != null)
            {
                // Translator.Msg returns the dialog result, and only Yes deletes.
                if (Services.Translator.Msg($"Ești sigur că vrei să ștergi utilizatorul {userToDelete.Username}?", $"Are you sure you want to delete user {userToDelete.Username}?", $"Êtes-vous sûr de vouloir supprimer l'utilisateur {userToDelete.Username}?", "Confirmare", "Confirm", "Confirmer", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    using (var db = new AppDbContext())
                    {
                        var entity = db.Users.Find(userToDelete.Id);
                        if (entity != null)
                        {
                            // The log is written before Remove, reading the username from the
                            // loaded entity.
                            Services.LogService.Log("Utilizator Șters", "User Deleted", "Utilisateur Supprimé", entity.Username, "Info");
                            db.Users.Remove(entity);
                            db.SaveChanges();
                        }
                    }
                    LoadUsers();
                }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
