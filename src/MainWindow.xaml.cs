/*
 * Opens the main window with the login page loaded in its frame.
 */
using System.Windows;
using JallaRel.Views;

namespace JallaRel
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            MainFrame.Navigate(new LoginPage());
        }
    }
}
