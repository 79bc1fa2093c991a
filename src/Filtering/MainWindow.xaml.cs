/*
 * The main window gets its MainViewModel from the app's service provider and binds it, then on
 * Loaded passes its web view to the model and sets up its subscriptions; its other handlers
 * forward list clicks, menu opening and Enter in the search box to the model.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;

using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using System.Windows.Interop;
namespace Filtering;

[SuppressMessage("ReSharper", "UnusedMember.Global")]
public sealed partial class MainWindow : Window
{
    public MainViewModel ViewModel;
    public MainWindow()
    {
        InitializeComponent();

        // GetRequiredService throws if MainViewModel was not registered, so the window cannot
        // start without it.
        ViewModel = AppServices.GetServiceProvider().GetRequiredService<MainViewModel>();


        DataContext = ViewModel;
    }
    private void WindowLoaded(object sender, RoutedEventArgs e)
    {
        // The web view is handed over only once the window has loaded and its controls exist, and
        // before EventSubscriptions is called.
        ViewModel.WebView = webView;
        ViewModel.EventSubscriptions();
    }
    private void CustomHyperLinkList_ContextMenuOpening(object sender, ContextMenuEventArgs e)// 当item不存在时禁用右键菜单
    {
        if(itemsList.SelectedItem ==null){
            // Marking the event handled stops the context menu from opening when nothing is
            // selected.
            e.Handled = true;
        }
    }
    private void CustomHyperLinkList_MouseDoubleClick(object sender, MouseButtonEventArgs e){
        // The cast needs the selected item to be a ListEntry; with no selection it is null and the
        // double-click is ignored.
        var selectedItem = (ListEntry)itemsList.SelectedItem;
        if (selectedItem == null)return;
        ViewModel.EditCustomLink(selectedItem);
    }
    private void SearchBox_KeyDown(object sender, KeyEventArgs e){
        if (e.Key == Key.Enter)
        {
            // Only the Enter key starts navigation; other keys type into the box as usual.
            ViewModel.GotoUrl();
        }
    }
    private void OnChildDisposed(object? sender,
        EventArgs e){
        // Disposes the web view when the child sends its disposed notice, releasing the browser
        // control's resources.
        webView.Dispose();
    }
}
