/*
 * Hosts a browser view whose view model comes from the application's service container, and
 * forwards UI events to it. The view model is given the WebView control and initializes it only in
 * Loaded, so code that uses the control must not run before then. The control is disposed when the
 * window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;

namespace App.Shell
{
    public sealed partial class BrowserWindow : Window
    {
        public BrowserViewModel ViewModel;

        public BrowserWindow()
        {
            InitializeComponent();
            // GetRequiredService throws if no BrowserViewModel is registered, so the window cannot
            // be constructed without that registration.
            ViewModel = HostedApplication.GetServiceProvider().GetRequiredService<BrowserViewModel>();
            DataContext = ViewModel;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.WebView = WebView;
            ViewModel.InitializeWebView();
        }

        private void OnItemsListContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (ItemsList.SelectedItem == null)
            {
                // Marking the event handled suppresses the context menu when nothing is selected,
                // so menu commands never act on a null selection.
                e.Handled = true;
            }
        }

        private void OnItemsListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The cast assumes every list item is NetworkData; any other item type throws
            // InvalidCastException.
            NetworkData item = (NetworkData)ItemsList.SelectedItem;
            if (item == null)
            {
                return;
            }
            ViewModel.HandleDoubleClick(item);
        }

        private void OnInputBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ViewModel.Navigate();
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            WebView.Dispose();
        }
    }
}
