/*
 * Window bound to the injected LicenseViewModel that closes itself from a click handler.
 */
using System.Windows;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public sealed partial class DialogWindow : Window
    {
        public DialogWindow(LicenseViewModel context)
        {
            InitializeComponent();
            // LicenseViewModel is a singleton, so every DialogWindow shares one data context.
            DataContext = context;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
