/*
 * Runs the sign-in page: it syncs the language picker with LanguageManager, lists accounts kept by
 * SecureStorage, plays an optional looping background video, and checks typed credentials against
 * the Users table. On a match it can store the credentials, then navigates to DashboardPage with
 * the loaded user; RegisterPage is reached through its own button.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using JallaRel.Data;
using JallaRel.Services;

namespace JallaRel.Views
{
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            string currentLang = LanguageManager.Instance.CurrentLanguage;
            // Selects the combo item whose text equals the current language code; setting
            // SelectedItem here can raise CmbLanguage_SelectionChanged, which passes that same
            // value to ChangeLanguage.
            foreach (var item in CmbLanguage.Items)
            {
                if (item is ComboBoxItem cbi && cbi.Content.ToString() == currentLang)
                {
                    CmbLanguage.SelectedItem = cbi;
                    break;
                }
            }
            LoadSavedUsers();

            try
            {
                // The video is looked up next to the executable; errors while setting or starting
                // it are swallowed so the page still loads.
                string videoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jallaRel-bg-video.mp4");
                if (File.Exists(videoPath))
                {
                    BgVideo.Source = new Uri(videoPath);
                    BgVideo.Play();
                }
            }
            catch { }

            // Fallback if no video file was found
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jallaRel-bg-video.mp4")))
            {
                // Without the video MediaOpened never fires, so the loading layer is hidden and
                // the form shown here instead of through the fade.
                LoadingLayer.Visibility = Visibility.Collapsed;
                LoginForm.Opacity = 1;
            }
        }

        private void BgVideo_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding to zero and playing again makes the background loop.
            BgVideo.Position = TimeSpan.Zero;
            BgVideo.Play();
        }

        private void BgVideo_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Runs once the video is ready: the loading layer fades out over 1 s and is then
            // collapsed so it stops covering the form, while the form fades in over 1.2 s.
            var fadeOut = new DoubleAnimation { From = 1, To = 0, Duration = TimeSpan.FromSeconds(1) };
            fadeOut.Completed += (s, ev) => LoadingLayer.Visibility = Visibility.Collapsed;
            LoadingLayer.BeginAnimation(UIElement.OpacityProperty, fadeOut);

            var fadeIn = new DoubleAnimation { From = 0, To = 1, Duration = TimeSpan.FromSeconds(1.2) };
            LoginForm.BeginAnimation(UIElement.OpacityProperty, fadeIn);
        }

        private void LoadSavedUsers()
        {
            var allAccounts = SecureStorage.LoadAll();
            CmbUsers.ItemsSource = allAccounts.Keys;
        }

        private void CmbUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CmbUsers.SelectedItem is string uname)
            {
                // The password is filled in only when one is stored for that name; ticking
                // Remember keeps it saved on the next successful login.
                string savedPass = SecureStorage.GetPassword(uname);
                if (!string.IsNullOrEmpty(savedPass))
                {
                    TxtPassword.Password = savedPass;
                    ChkRemember.IsChecked = true;
                }
            }
        }

        private void CmbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CmbLanguage.SelectedItem is ComboBoxItem item)
            {
                // Falls back to "ro" if the item's content gives null text.
                string selected = item.Content.ToString() ?? "ro";
                LanguageManager.Instance.ChangeLanguage(selected);
            }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // The account removed is the one named by the combo's text, which may be typed rather
            // than picked; reloading the list drops it from the drop-down.
            string uname = CmbUsers.Text;
            if (!string.IsNullOrWhiteSpace(uname))
            {
                SecureStorage.RemoveAccount(uname);
                LoadSavedUsers();
            }
            CmbUsers.Text = "";
            TxtPassword.Password = "";
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            string rawUsername = CmbUsers.Text;
            if (string.IsNullOrWhiteSpace(rawUsername) || string.IsNullOrWhiteSpace(TxtPassword.Password))
            {
                Translator.Msg("Completați toate câmpurile!", "Fill in all fields!", "Remplissez tous les champs!", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            using (var db = new AppDbContext())
            {
                // The username is matched exactly as typed and the password is checked through
                // PasswordHasher against the stored hash; an unknown user and a wrong password
                // both lead to the same message below.
                var user = db.Users.FirstOrDefault(u => u.Username == rawUsername);
                if (user != null && PasswordHasher.Verify(TxtPassword.Password, user.PasswordHash))
                {
                    // Credentials are stored only after they have been verified.
                    if (ChkRemember.IsChecked == true) SecureStorage.SaveAccount(rawUsername, TxtPassword.Password);
                    NavigationService!.Navigate(new DashboardPage(user));
                    return;
                }
            }
            Translator.Msg("Nume de utilizator sau parolă incorectă!", "Incorrect username or password!", "Nom d'utilisateur ou mot de passe incorrect!", "Eroare", "Error", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void BtnGoToRegister_Click(object sender, RoutedEventArgs e)
        {
            NavigationService!.Navigate(new RegisterPage());
        }
    }
}
