/*
 * Code-behind for an about dialog: the constructor builds its layout and binds an AboutViewModel
 * made from the given info and config, and the click handlers close it or start a shell process.
 */
using System.Diagnostics;
using System.Windows;

namespace Filtering {
public sealed partial class AboutWindow : Window {
    public AboutWindow(AboutInfo info, ConfigSource config){
        InitializeComponent();
        DataContext = new AboutViewModel(info, config);
    }

    private void CloseButton_Click(object sender,
        RoutedEventArgs e){
        Close();
    }

    private void Hyperlink_Click(object sender,
        RoutedEventArgs e){
        // UseShellExecute = true hands FileName to the operating shell, which chooses the program
        // that opens it, instead of starting it as an executable directly.
        Process.Start(new ProcessStartInfo { FileName = "", UseShellExecute = true });
    }
}
}
