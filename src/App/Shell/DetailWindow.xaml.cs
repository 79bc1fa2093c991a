using System.Windows;

namespace App.Shell
{
    public sealed partial class DetailWindow : Window
    {
        /// <summary>
        /// Binds a fresh AutoDownloadViewModel over the shared capture view model.
        /// </summary>
        public DetailWindow(CaptureViewModel capture)
        {
            InitializeComponent();
            DataContext = new AutoDownloadViewModel(capture);
        }
    }
}
