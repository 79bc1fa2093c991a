using System;
using System.Windows;
using App.Shell;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Opens the program's windows for the view models.
/// </summary>
public abstract class NavigationService
{
    public abstract void Restart();
}

/// <summary>
/// Resolves the windows from the host's services and shows them over the main window (DI
/// singleton for NavigationService).
/// </summary>
public sealed class WindowNavigationService : NavigationService
{
    private readonly IServiceProvider services;

    public WindowNavigationService(IServiceProvider services)
    {
        this.services = services;
    }

    /// <summary>
    /// The settings window, where the advanced filter is edited, as a dialog (OpenAdvancedFilter
    /// reaches it through OpenSettingsWindow).
    /// </summary>
    public override void Restart()
    {
        SetupWindow window = services.GetRequiredService<SetupWindow>();
        window.Owner = Application.Current.MainWindow;
        window.ShowDialog();
    }
}
