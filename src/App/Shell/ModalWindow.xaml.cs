using System.Windows;

namespace App.Shell;

public sealed partial class ModalWindow : Window
{
    public ModalWindow(ConfigurationReader configurationReader, ConfigurationSettings settings)
    {
        InitializeComponent();
    }
}
