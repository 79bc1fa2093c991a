using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public sealed partial class SetupWindow : Window
    {
        private SettingsViewModel _viewModel;

        /// <summary>
        /// The view model comes from the DI container, so SettingsViewModel must be registered before
        /// this window is created.
        /// </summary>
        public SetupWindow()
        {
            InitializeComponent();
            _viewModel = HostedApplication.GetServiceProvider().GetRequiredService<SettingsViewModel>();
            DataContext = _viewModel;
        }

        /// <summary>
        /// This method does nothing on purpose: any preview bitmap passed in is dropped.
        /// </summary>
        public void ReceivePreview(System.Drawing.Bitmap bitmap)
        {
        }

        /// <summary>
        /// Selects the first item each time the combo box loads, replacing any bound selection.
        /// </summary>
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ((ComboBox)sender).SelectedIndex = 0;
        }
    }
}
