/*
 * Code-behind for a window whose view binds to a proxy-setup view model built from the given proxy
 * and capture objects; a hyperlink click opens an external target and a button closes the window.
 */
using System.Diagnostics;
using System.Windows;

namespace App.Shell
{
    public sealed partial class AndroidProxyWindow : Window
    {
        public AndroidProxyWindow(AndroidProxy proxy, CaptureViewModel capture)
        {
            InitializeComponent();
            DataContext = new ProxySetupViewModel(proxy, capture);
        }

        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            // UseShellExecute hands the target to the operating system shell, which picks the
            // default handler instead of starting it as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName = StringTable.las(928576387),
                UseShellExecute = true
            });
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
