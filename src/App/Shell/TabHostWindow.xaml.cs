/*
 * Window code-behind that only loads its markup-defined content, with no logic of its own.
 */
using System.Windows;

namespace App.Shell
{
    public sealed partial class TabHostWindow : Window
    {
        public TabHostWindow()
        {
            InitializeComponent();
        }
    }
}
