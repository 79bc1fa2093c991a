// Stand-in for the MahApps.Metro package (not served): MetroWindow, the base of MainWindow
// (src/App/Shell/MainWindow.xaml.cs), which uses only Window members. A plain Window without the library's look.
namespace MahApps.Metro.Controls
{
    public class MetroWindow : System.Windows.Window
    {
    }
}
