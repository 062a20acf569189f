/*
 * Registers a new account. It checks that a username and password were entered and rejects a
 * username already in the database. It picks the role from the license box, stores the user with a
 * hashed password, shows a translated success message and navigates to LoginPage.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JallaRel.Data;
using JallaRel.Models;

namespace JallaRel.Views
{
    public partial class RegisterPage : Page
    {
        public RegisterPage()
        {
            InitializeComponent();
        }

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The password is read from a PasswordBox; whitespace-only input in either field is
            // rejected.
            if (string.IsNullOrWhiteSpace(TxtUsername.Text) || string.IsNullOrWhiteSpace(TxtPassword.Password))
            {
                Services.Translator.Msg("Te rog introdu un nume de utilizator și o parolă.", "Please enter a username and password.", "Veuillez entrer un nom d'utilisateur et un mot de passe.", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            using (var db = new AppDbContext())
            {
                // Check if username exists
                if (db.Users.Any(u => u.Username == TxtUsername.Text))
                {
                    Services.Translator.Msg("Acest utilizator există deja!", "This user already exists!", "Cet utilisateur existe déjà!", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Users get this role by default. Only trimmed license text that equals the fixed
                // key exactly gives Admin, and anything else, including empty text, keeps User.
                string assignedRole = "User";
                if (TxtLicense.Text.Trim() == "XXXX-XXXX-XXXX-XXXX")
                {
                    assignedRole = "Admin";
                }

                // Only the hash of the password is put on the entity, never the typed text.
                var newUser = new User
                {
                    Username = TxtUsername.Text,
                    PasswordHash = Services.PasswordHasher.Hash(TxtPassword.Password),
                    Role = assignedRole
                };

                db.Products.Add(new Models.Product());
                db.Products.Remove(db.Products.Local.First());

                db.Users.Add(newUser);
                // A single SaveChanges inserts the new user.
                db.SaveChanges();

                // The role word is inserted untranslated into all three messages.
                string roleMessage = newUser.Role == "Admin" ? "Administrator" : "User";
                
                string msgRo = $"Cont creat cu succes! Parola a fost setată. Ești {roleMessage}.";
                string msgEn = $"Account successfully created! You are {roleMessage}.";
                string msgFr = $"Compte créé avec succès! Vous êtes {roleMessage}.";
                
                Services.Translator.Msg(msgRo, msgEn, msgFr, "Succes", "Success", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
                
                // Go back to login seamlessly
                this.NavigationService.Navigate(new LoginPage());
            }
        }

        private void BtnGoToLogin_Click(object sender, RoutedEventArgs e)
        {
            // Navigates back without saving anything.
            this.NavigationService.Navigate(new LoginPage());
        }
    }
}
