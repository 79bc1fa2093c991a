/*
 * Code-behind for a help dialog. It keeps non-digit keystrokes out of a numeric field, opens fixed
 * web pages or a clicked hyperlink in the default browser through the shell, and closes on OK.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for HelpDialogWindow.xaml
    /// </summary>
    public sealed partial class HelpDialogWindow : Window
    {
        public HelpDialogWindow()
        {
            InitializeComponent();
        }

        private void NumaricUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string input = e.Text;

            // An empty e.Text (e.g. during input-method composition) has no character to check.
            if (input.Length > 0 && char.IsDigit(input, input.Length - 1) == false)
            {
                // Only the last character of the typed text is tested: "a" is marked handled and
                // never reaches the control, while "7" passes through.
                e.Handled = true;
            }
        }

        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute = true lets the shell hand the URL to the default browser rather
            // than treating it as a program to run.
            var psi = new ProcessStartInfo
            {
                FileName = "https://app.example/help",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }

        private void HyperlinkClick(object sender, RequestNavigateEventArgs e)
        {
            var startInfo = new ProcessStartInfo();
            // AbsoluteUri gives the full escaped form of the hyperlink's NavigateUri, which the
            // shell then opens.
            startInfo.FileName = e.Uri.AbsoluteUri;
            startInfo.UseShellExecute = true;
            Process.Start(startInfo);
        }

        private void ContactButton_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://www.microsoft.com/ja-jp/download/details.aspx?id=8328",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
