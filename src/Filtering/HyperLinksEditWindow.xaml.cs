/*
 * A dialog for editing a UrlEntry: the view model gets a save callback that copies the two text
 * boxes into the entry and a cancel callback, and each callback ends the dialog by setting
 * DialogResult.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;

namespace Filtering;

[SuppressMessage("ReSharper", "UnusedMember.Global")]
public sealed partial class EditEntryWindow : Window
{
    private readonly ICommand _saveAndCloseCommand;
    private readonly ICommand _closeCommand;
    public EditEntryWindow(UrlEntry custom)
    {
        InitializeComponent();
        // Setting DialogResult on a window opened with ShowDialog closes it and gives that value
        // back to the caller, true after saving and false after cancelling.
        EditEntryViewModel vm = new(custom, s =>
        {
            s.Name = nameTextBox.Text;
            s.Url = urlTextBox.Text;
            DialogResult = true;
        }, () => { DialogResult = false; });
        DataContext = vm;
    } 
    public ICommand SaveAndCloseCommand => _saveAndCloseCommand;
    public ICommand CloseCommand => _closeCommand;
}
