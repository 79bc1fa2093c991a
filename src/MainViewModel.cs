using System;
using System.Threading.Tasks;
using App.Shell;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Serilog;

/// <summary>
/// The main window's view model (DI singleton): the capture view model, the Android proxy, and the
/// built-in browser with the check for the WebView2 runtime it needs, and the restream window.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    private readonly IServiceProvider services;

    [ObservableProperty] private bool isWebView2Missing;

    public MainViewModel(CaptureViewModel dataListViewModel, AndroidProxy androidProxyService, IServiceProvider services)
    {
        DataListViewModel = dataListViewModel;
        AndroidProxyService = androidProxyService;
        this.services = services;
    }

    public CaptureViewModel DataListViewModel { get; }

    public AndroidProxy AndroidProxyService { get; }

    /// <summary>
    /// Without the runtime the window shows its download link for it.
    /// </summary>
    public async Task CheckWebView2InstallAsync()
    {
        try
        {
            string version = await Task.Run(() => CoreWebView2Environment.GetAvailableBrowserVersionString());
            IsWebView2Missing = string.IsNullOrEmpty(version);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "No WebView2 runtime found");
            IsWebView2Missing = true;
        }
    }

    [RelayCommand]
    private void OpenBrowser()
    {
        services.GetRequiredService<BrowserWindow>().Show();
    }

    /// <summary>
    /// The restream window (RestreamWindow), which lists the RTMP push streams.
    /// </summary>
    [RelayCommand]
    private void OpenRestreams()
    {
        services.GetRequiredService<RestreamWindow>().Show();
    }
}
