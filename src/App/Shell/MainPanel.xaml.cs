/*
 * Code-behind for a user control that takes its capture view model from the application's service
 * provider and passes list and splitter interactions to it. A double click hands the selected
 * entry to the view model. The context menu stays closed while nothing is selected. Finishing a
 * splitter drag stores the right column's width and persists it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;

namespace App.Shell;

/// <summary>
/// Main panel showing the captured entries with a resizable side panel.
/// </summary>
public sealed partial class MainPanel : UserControl
{
    #region Fields

    private CaptureViewModel viewModel;

    #endregion

    #region Constructor

    public MainPanel()
    {
        InitializeComponent();
        // GetRequiredService throws if the view model type is not registered; the XAML bindings
        // resolve against it once DataContext is set on the next line.
        viewModel = HostedApplication.GetServiceProvider().GetRequiredService<CaptureViewModel>();
        DataContext = viewModel;
    }

    #endregion

    #region Event Handlers

    private void OnFirstMenuItemClick(object sender, RoutedEventArgs e)
    {
    }

    private void OnSecondMenuItemClick(object sender, RoutedEventArgs e)
    {
    }

    private void OnThirdMenuItemClick(object sender, RoutedEventArgs e)
    {
    }

    private void OnFourthMenuItemClick(object sender, RoutedEventArgs e)
    {
    }

    private void OnListViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        NetworkData item = (NetworkData)listView.SelectedItem;
        // With no selected entry the double click is ignored.
        if (item == null)
        {
            return;
        }
        viewModel.HandleDoubleClick(item);
    }

    private void OnListViewContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        if (listView.SelectedItem == null)
        {
            // Marking the event handled keeps the menu from opening, so its items never act
            // without a selected entry.
            e.Handled = true;
        }
    }

    private void OnLeftSplitterDragCompleted(object sender, DragCompletedEventArgs e)
    {
        // Expects the splitter's parent to be a Grid with at least three columns, and takes index
        // 2 as the right panel's column.
        ColumnDefinition rightColumn = ((Grid)((GridSplitter)sender).Parent).ColumnDefinitions[2];
        viewModel.RightPanelWidth = rightColumn.Width;
        // The width is assigned first so the save call persists the value just dragged to.
        viewModel.SaveRightPanelWidth();
    }

    #endregion
}
