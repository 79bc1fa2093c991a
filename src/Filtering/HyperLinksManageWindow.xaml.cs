/*
 * A dialog that shows a ListViewModel and closes when its button is clicked.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Text.Json;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Filtering;
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public sealed partial class ListDialogWindow : Window{
    public ListDialogWindow(ListViewModel viewModel){
        // DataContext is assigned before InitializeComponent, so bindings have the view model from
        // the moment the XAML is loaded.
        DataContext = viewModel;
        InitializeComponent();
    }

    private void Button_Click(object sender,
        RoutedEventArgs e){
        Close();
    }
}
