/*
 * Code-behind for the main window. The constructor binds the view model and starts a mandatory
 * update, and once the window has loaded the view model checks for WebView2. Most handlers open
 * fixed web pages through the shell, show a context menu or the Android proxy dialog, or keep
 * non-digits out of numeric fields. The Exit menu item and window closing share one shutdown path:
 * refuse while the proxy runs, offer to stop pending FFmpeg streams, then stop nginx and shut the
 * application down. Closing may instead hide the window to the tray, and _isExiting stops the
 * Closing raised by Shutdown from repeating the checks.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Serilog;

namespace App.Shell
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Assigned only in the constructor, so handlers that run after it use the null-forgiving
        /// operator.
        /// </summary>
        MainViewModel? _viewModel;
        // Set once the program is ending, so the closing that Shutdown brings asks nothing again.
        bool _isExiting;

        public MainWindow(MainViewModel viewModel)
        {
            DataContext = viewModel;
            _viewModel = viewModel;

            // Called before InitializeComponent, so it starts before any XAML control exists.
            Updater.StartMandatoryUpdate();
            InitializeComponent();
            // The WebView2 check is awaited in the Loaded handler because a constructor cannot
            // await.
            Loaded += MainWindow_Loaded;
        }


        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await _viewModel!.CheckWebView2InstallAsync();
        }

        private void AndroidPopupButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns quietly when the sender is not a Button.
            Button? button = sender as Button;
            if (button == null)
            {
                return;
            }
            // Opening the button's ContextMenu by IsOpen on a left click needs PlacementTarget and
            // Placement set first, so the menu appears to the right of the button.
            button.ContextMenu!.PlacementTarget = button;

            button.ContextMenu!.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            button.ContextMenu!.IsOpen = true;

        }

        private void ShowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Show, Normal and Activate together bring back a window that was hidden to the tray
            // or minimized and give it focus.
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
        }

        private void TrayLinkMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://app.example/home",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure to start the browser is caught and shown in an error box rather than
                // escaping the click handler.
                Process.Start(new ProcessStartInfo()
                {
                    FileName = "https://app.example/donate.html",
                    Arguments = "started_from_exe",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to open link: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CheckUpdateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Updater.StartUpdateCheck();
        }

        private void AndroidProxyButton_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null && _viewModel.AndroidProxyService != null)
            {
                // ShowDialog blocks until the proxy dialog closes, with this window as owner; the
                // return then skips the error message.
                new AndroidProxyWindow(_viewModel.AndroidProxyService, _viewModel.DataListViewModel) { Owner = this }.ShowDialog();
                return;
            }
            MessageBox.Show("Android proxy service is not available.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void NumaricUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, so "1a" is rejected as a whole while "42"
            // passes; Handled = true keeps the text from reaching the control.
            Regex regex = new(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Downlod_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://www.microsoft.com/ja-jp/download/details.aspx?id=8328",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }

        private void LinkMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://app.example/guide",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://www.microsoft.com/ja-jp/download/details.aspx?id=8328",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }

        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://app.example/guide",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }

        private async void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A running proxy, signalled by an enabled stop button, blocks exit outright until the
            // user stops it.
            if (_viewModel!.DataListViewModel.IsStopButtonEnabled)
            {
                MessageBox.Show("Please close the proxy server.", "Important", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else if (_viewModel!.DataListViewModel.StreamManager.HasPendingStreams())
            {
                // With streams pending, OK stops all FFmpeg conversions and goes on to shut down;
                // Cancel abandons the exit.
                var confirmResult = MessageBox.Show(
                    "RTMP server is still running. Close after RTMP server is stopped?",
                    "Confirmation",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning);

                if (confirmResult == MessageBoxResult.OK)
                {
                    _viewModel.DataListViewModel.StreamManager.StopAllFFmpegConversions();
                }
                else
                {
                    return;
                }
            }

            // The RTMP server (nginx) ends with the program, after its push streams.
            _isExiting = true;
            _viewModel.DataListViewModel.StreamManager.StopNginx();
            Application.Current.Shutdown();
            Log.Information("CrazyURL - StartupUri=\"MainWindow.xaml\" - Exit");
        }

        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            // Set by ExitMenuItem_Click or by an earlier pass through this handler, so no prompt
            // is shown twice.
            if (_isExiting)
            {
                return;
            }

            // Closing with the proxy running is refused: the message names the proxy host and
            // e.Cancel keeps the window open.
            if (_viewModel!.DataListViewModel.IsStopButtonEnabled)
            {
                MessageBox.Show("Please close " + _viewModel!.DataListViewModel.ProxyHost, "Important", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
                return;
            }
            else if (_viewModel!.DataListViewModel.StreamManager.HasPendingStreams())
            {
                // This prompt offers Yes and No instead of the OK and Cancel the Exit menu uses;
                // No cancels the close.
                var confirmResult = MessageBox.Show(
                    "RTMP server is still running. Close after RTMP server is stopped?",
                    "Confirmation",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Stop);

                // Yes stops the push streams; closing goes on after that.
                if (confirmResult == MessageBoxResult.Yes)
                {
                    _viewModel.DataListViewModel.StreamManager.StopAllFFmpegConversions();
                }
                else
                {
                    e.Cancel = true;
                    return;
                }

            }
            // Load is called on every close. The check comes after the stream prompt, so a Yes
            // there stops the streams even when the window then only hides. Cancelling the close
            // and hiding keeps the process and nginx running.
            if (SettingsProvider.Load().MinimizeToTrayOnClose)
            {
                e.Cancel = true;
                this.Hide();
                return;
            }

            // The RTMP server (nginx) ends with the program, after its push streams.
            _isExiting = true;
            _viewModel.DataListViewModel.StreamManager.StopNginx();
            Application.Current.Shutdown();
            Log.Information("CrazyURL - StartupUri=\"MainWindow.xaml\" - Exit");

            return;

        }

        private void miTopmost_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null for a sender that is not a MenuItem, and the check below
            // then ignores it.
            var menuItem = sender as MenuItem;

            if (menuItem != null && menuItem.Name == "miTopmost")
            {
                // The name check keeps other menu items from changing Topmost.
                this.Topmost = menuItem.IsChecked;
            }
        }

    }
}
