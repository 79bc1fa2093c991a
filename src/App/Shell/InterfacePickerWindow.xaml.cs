/*
 * Window that binds to the given network monitor view model before loading its XAML, and closes
 * itself from a click handler.
 */
using System.Windows;

namespace App.Shell;

public sealed partial class InterfacePickerWindow : Window
{
    public InterfacePickerWindow(NetworkMonitorViewModel viewModel)
    {
        DataContext = viewModel;
        InitializeComponent();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
