/*
 * Code-behind that binds the window to an auto-download view model wrapping the given capture
 * state.
 */
using System.Windows;

namespace App.Shell
{
    public sealed partial class AutoDownloadWindow : Window
    {
        public AutoDownloadWindow(CaptureViewModel capture)
        {
            InitializeComponent();
            DataContext = new AutoDownloadViewModel(capture);
        }
    }
}
