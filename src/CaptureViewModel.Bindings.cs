/*
 * Connects the view model's bindable state and commands to its capture logic. Toolkit-generated
 * change hooks call small handlers: they check the listen port, stop the proxy when the port
 * changes, restart capture when the mode changes, refresh the overview and the filtered list, and
 * save player and double-click options. Each command passes its call, and any parameter, to a
 * single instance method.
 */
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using App.Shell;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

public sealed partial class CaptureViewModel : ObservableObject
{
    #region Snackbar 제어
    /// <summary>
    /// The toolkit generates a public IsSnackbarActive property from this field, along with
    /// On…Changed partial hooks like the ones implemented below.
    /// </summary>
    [ObservableProperty]
    private bool isSnackbarActive;

    [ObservableProperty]
    private string messageText;
    #endregion

    #region 자동 다운로드 제어
    private bool isAutoDownloadEnabled;
    /// <summary>
    /// Written by hand instead of generated. SetProperty raises PropertyChanged only when the new
    /// value differs from the stored one.
    /// </summary>
    public bool IsAutoDownloadEnabled
    {
        get => isAutoDownloadEnabled;
        set => SetProperty(ref isAutoDownloadEnabled, value);
    }

    private ProxyMode autoDownloadMode;
    public ProxyMode AutoDownloadMode
    {
        get => autoDownloadMode;
        set => SetProperty(ref autoDownloadMode, value);
    }
    #endregion

    #region 우측 컨텐츠 제어
    [ObservableProperty]
    private string filterText;
    #endregion

    /// <summary>
    /// The accepted range is 8000 to 65535 inclusive. For example, 7999 is reset to 8000 and shows
    /// an error box, while 65535 is kept silently.
    /// </summary>
    private void ResetInvalidPort(int value)
    {
        if (value < 8000 || value > 65535)
        {
            // Setting ListenPort here re-enters any ListenPort change handling with 8000, which lies in range,
            // so the reset does not loop.
            ListenPort = 8000;
            MessageBox.Show(StringTable.las(928549627), StringTable.las(928535566), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Both values are ignored. The stop task is discarded, so the handler returns without waiting
    /// for the proxy to stop.
    /// </summary>
    private void StopCaptureOnChange(int oldValue, int newValue)
    {
        _ = StopProxy();
    }

    /// <summary>
    /// Capture restarts only when the start button is disabled. While the button is enabled, a mode
    /// change does nothing.
    /// </summary>
    private void StartSelectedCaptureIfRunning(int value)
    {
        if (IsStartButtonEnabled)
        {
            return;
        }
        StartSelectedCapture();
    }

    /// <summary>
    /// Nothing happens unless the license is valid. Null clears the text. A non-null value of
    /// another type leaves the old text, but the session view is still refreshed.
    /// </summary>
    private void UpdateOverviewText(NetworkData value)
    {
        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            return;
        }
        if (value != null)
        {
            if (value is RequestRecord || value is FullUrlItem)
            {
                OverviewText = value.ToString();
            }
        }
        else
        {
            OverviewText = string.Empty;
        }
        UpdateSelectedSessionView();
    }

    private void RefreshFilteredList(int value) => ApplyFilter();

    private void OnDoubleClickOptionChanged(int value)
    {
        // The setting is written only when appSettings exists; otherwise the new value is dropped and
        // nothing is saved.
        if (appSettings != null)
        {
            appSettings.DoubleClickOption = value;
            SettingsProvider.Save(appSettings);
        }
    }

    /// <summary>
    /// Follows the same pattern as the double-click option: the value is saved only when
    /// appSettings exists.
    /// </summary>
    partial void OnSwitchPlayerOptionChanged(int value)
    {
        if (appSettings != null)
        {
            appSettings.SwitchPlayerOption = value;
            SettingsProvider.Save(appSettings);
        }
    }

    partial void OnFilterTextChanged(string value) => ApplyFilter();

    /// <summary>
    /// Both ListenPort hooks run on each change, this one first. An out-of-range port is therefore
    /// reset and then also stops the proxy.
    /// </summary>
    partial void OnListenPortChanged(int value) => ResetInvalidPort(value);

    partial void OnListenPortChanged(int oldValue, int newValue) => StopCaptureOnChange(oldValue, newValue);

    partial void OnCaptureModeChanged(int value) => StartSelectedCaptureIfRunning(value);

    partial void OnSelectedNetworkDataChanged(NetworkData value) => UpdateOverviewText(value);

    partial void OnFilterOptionChanged(int value) => RefreshFilteredList(value);

    partial void OnSwitchDoubleClickOptionChanged(int value) => OnDoubleClickOptionChanged(value);

    #region 제어
     

    /// <summary>
    /// Returning Task lets the toolkit generate an async command that can await the stop.
    /// </summary>
    [RelayCommand]
    private Task StopCapture() => StopProxy();

    [RelayCommand]
    private void StartCapture() => StartSelectedCapture();

    [RelayCommand]
    private async Task RestartCapture() => await RestartSelectedCaptureAsync();

    [RelayCommand]
    private void ClearDataList() => ClearEntries();

    [RelayCommand]
    private void FilterDataList() => ApplyContentTypeFilter();

    /// <summary>
    /// The selected items come from the command parameter as any IList and are passed on unchanged.
    /// </summary>
    [RelayCommand]
    private async Task CopyFullUrl(IList selectedItems) => await CopyReportAsync(selectedItems);

    private RelayCommand<NetworkData>? openInBrowserCommand;
    /// <summary>
    /// Created on first access and then reused, so the same command instance is returned every
    /// time.
    /// </summary>
    public IRelayCommand<NetworkData> OpenInBrowserCommand => openInBrowserCommand ??= new RelayCommand<NetworkData>(OpenInBrowser);

    [RelayCommand]
    private void OpenInPlayer(NetworkData entry) => PlayEntry(entry);

    [RelayCommand]
    private void GenerateQRCode(NetworkData entry) => ShowQrCode(entry);

    [RelayCommand]
    private void URLDetails(NetworkData entry) => OnEntrySelected(entry);

    [RelayCommand]
    private void OpenAdvancedFilter() => OpenSettingsWindow();

    [RelayCommand]
    private void ExcludeCurrentHost(NetworkData entry) => RemoveHostFilter(entry);

    [RelayCommand]
    private void OnlyIncludCurrentHost(NetworkData entry) => SetHostFilter(entry);

    [RelayCommand]
    private void AppendCurrentHost(NetworkData entry) => AddHostFilter(entry);

    [RelayCommand]
    private void OnlyludCurrentOnlyFullUrl(NetworkData entry) => AddUrlFilter(entry);

    [RelayCommand]
    private async Task InvokeDownloaderCurrentFullUrl(NetworkData entry) => await DownloadEntryAsync(entry);

    [RelayCommand]
    private void OpenPcapFile() => OpenCaptureFile();

    private RelayCommand? exportToExcelCommand;
    /// <summary>
    /// Built lazily and cached in the field, like OpenInBrowserCommand.
    /// </summary>
    public IRelayCommand ExportToExcelCommand => exportToExcelCommand ??= new RelayCommand(ExportToExcel);

    [RelayCommand]
    private void ExportToTxt() => ExportToCsv();

    private RelayCommand? exportToJsonCommand;
    public IRelayCommand ExportToJsonCommand => exportToJsonCommand ??= new RelayCommand(ExportToJson);


    [RelayCommand]
    private void StreamlinkToFacebookFullUrl(NetworkData entry) => OpenPlayerLink(entry);

    #endregion
}
