/*
 * Dialog code-behind that edits a page item's name and URL through a BookmarkEditContext given two
 * callbacks. The save callback copies the text boxes into the item and sets DialogResult to true,
 * and Cancel sets it to false.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace App.Shell
{
    public sealed partial class EditPageWindow : Window
    {
        private readonly ICommand saveAndCloseCommand;
        private readonly ICommand closeCommand;

        public EditPageWindow(PageItem page)
        {
            InitializeComponent();
            // For a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return that value. The item is changed only on save.
            DataContext = new BookmarkEditContext(page, item =>
            {
                item.Name = NameTextBox.Text;
                item.Url = UrlTextBox.Text;
                DialogResult = true;
            }, Cancel);
        }

        public ICommand SaveAndCloseCommand
        {
            get { return saveAndCloseCommand; }
        }

        public ICommand CloseCommand
        {
            get { return closeCommand; }
        }

        private void Cancel()
        {
            DialogResult = false;
        }
    }
}
