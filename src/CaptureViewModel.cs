using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

/// <summary>
/// The main view model class that manages the application's user interface and network capture functionality.
/// Implements the MVVM pattern and handles network proxy server operations, user interface updates and data management.
/// </summary>
public sealed partial class CaptureViewModel : ObservableObject
{
    #region FIELDS
    private readonly object stateLock = new object();
    private readonly object collectionLock = new object();
    [ObservableProperty] private int listenPort = 8000;
    [ObservableProperty] private string proxyHost = StringTable.Get(928547267);
    private AndroidProxy androidProxy;
    private ProxyServiceHost serviceHost;
    private ObservableCollection<NetworkData> networkDatas;
    private ICollectionView unifiedView;
    private System.Action<NetworkData> networkDataListeners;
    [ObservableProperty] public NetworkMonitorViewModel networkMonitor;
    private readonly NavigationService navigationService;
    private LicenseViewModel licenseManager;
    private ProcessRunner processRunner;
    private RtmpServer rtmpServer;
    [ObservableProperty] private StreamManagerViewModel streamManager;
    [ObservableProperty] private int pendingCount = 0;
    private bool isProxyRunning = false;
    private System.Collections.IList selectedItems;
    [ObservableProperty] private string statusText;
    [ObservableProperty] private string requestSummary;
    [ObservableProperty] private string responseSummary;
    [ObservableProperty] private NetworkData selectedNetworkData;
    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isAutoScrollEnabled = true;
    [ObservableProperty] private bool isPaused;
    [ObservableProperty] private bool isSearchVisible = false;
    [ObservableProperty] private bool isListVisible = true;
    [ObservableProperty] private bool isLoading;
    private FilterExpression advancedFilter;
    [ObservableProperty] private string searchKeyword;
    [ObservableProperty] private string filterKeyword = string.Empty;
    [ObservableProperty] 
    private GridLength rightPanelWidth;
    [ObservableProperty] private int selectedTabIndex;
    private AppSettings appSettings;
    private bool isDataSourceApiEnabled = false;
    private string apiPath;
    private bool isHtml = false;
    private bool isJson = false;
    private bool includeAllResults = false;
    private int latestCount;
    [ObservableProperty]
    private int totalCount;
    [ObservableProperty]
    private int captureMode = 0;
    [ObservableProperty]
    private string statusMessage = string.Empty;
    [ObservableProperty]
    private bool isExporting = false;
    [ObservableProperty]
    private PolicyManager currentPolicy;
    private bool isUrlDuplicateFilterEnabled = false;
    private readonly HashSet<string> recordedUrls = new HashSet<string>();
    [ObservableProperty] 
    private string currentUrl;
    [ObservableProperty] private bool isStartButtonEnabled = true;
    [ObservableProperty] private bool isStopButtonEnabled;
    [ObservableProperty] private bool isAndroidButtonEnabled = true;
    [ObservableProperty] private bool isAndroidProxyRunning;
    [ObservableProperty] private bool isAndroidVpnAppConnected;
    [ObservableProperty] private string overviewText;
    [ObservableProperty] private string textJsonResponse;
    [ObservableProperty] private int switchDoubleClickOption;
    [ObservableProperty] private int switchPlayerOption;
    [ObservableProperty] private int filterOption;
    #endregion
    #region INTERFACE PROPERTIES
    public ObservableCollection<NetworkData> NetworkDatas
    {
        get { return networkDatas; }
        set { networkDatas = value; }
    }

    public ICollectionView UnifiedView
    {
        get => unifiedView;
        private set => unifiedView = value;
    }

    public bool IsDataEmpty => NetworkDatas == null || NetworkDatas.Count == 0;

    public void AddNetworkDataListener(Action<NetworkData> listener)
    {
        networkDataListeners += listener;
    }

    public void RemoveNetworkDataListener(Action<NetworkData> listener)
    {
        networkDataListeners -= listener;
    }

    public bool ProxyServerIsRunning
    {
        get => isProxyRunning;
        set => SetProperty(ref isProxyRunning, value);
    }
    
    public System.Collections.IList SelectedItems
    {
        get => selectedItems;
        set => SetProperty(ref selectedItems, value);
    }
    #endregion
    #region CONSTRUCTORS
    /// <summary>
    /// Initializes a new instance of the CaptureViewModel class and sets up the fundamental structure of the application.
    /// Creates default view models, configures data collections and establishes event handlers for network data monitoring.
    /// Prepares the application for UI rendering and proxy server operation.
    /// </summary>
    public CaptureViewModel(
        LicenseViewModel licenseViewModel, ProxyServiceHost host, NetworkMonitorViewModel networkMonitorViewModel, NavigationService navigation, RtmpServer rtmpServer, ProcessRunner processRunner, StreamManagerViewModel streamManagerViewModel, 
        AndroidProxy androidProxy)
    {
        NetworkDatas = new ObservableCollection<NetworkData>();
        UnifiedView = CollectionViewSource.GetDefaultView(NetworkDatas);

        navigationService = navigation;
        SetServiceHost(host);

        this.androidProxy = androidProxy;

        NetworkMonitor = networkMonitorViewModel;
        NetworkMonitor.SendNetworkDatas(NetworkDatas, collectionLock);
        NetworkMonitor.ApplyPacketFilter(IsUrlRecorded, RecordUrl);
        networkMonitorViewModel.AddStartedHandler((started) =>
        {
            IsStartButtonEnabled = !started;
            IsStopButtonEnabled = started;
        });

        NetworkDatas.CollectionChanged += OnNetworkDataChanged;

        licenseManager = licenseViewModel;
        this.processRunner = processRunner;
        this.rtmpServer = rtmpServer;
        streamManager = streamManagerViewModel;

        appSettings = SettingsProvider.Load();
        RightPanelWidth = new GridLength(appSettings.RightContentWidth);
        advancedFilter = appSettings.AdvFilterExpression ?? new FilterExpression();
        isUrlDuplicateFilterEnabled = appSettings.EnableUrlDuplicateFilter;
        if (isUrlDuplicateFilterEnabled)
        {
            RebuildUrlFilterSet();
        }
        
        LoadSettings();
        InitializeAutoDownloadConfig();
    }
    
    private ProxyServiceHost GetServiceHost()
    {
        return serviceHost;
    }

    private void SetServiceHost(ProxyServiceHost host)
    {
        serviceHost = host;
    }
    #endregion
    #region SNACKBAR
    /// <summary>
    /// Displays a snackbar message that auto-dismisses after the specified timeout.
    /// </summary>
    /// <param name="message">The message text to display</param>
    /// <param name="timeoutMs">Timeout in milliseconds</param>
    private void ShowSnackbar(string message, int timeoutMs)
    {
        // Messages are dropped when snackbar notices are disabled or no settings have been loaded.
        if (appSettings?.ShowSnackbarMessages == true)
        {
            this.MessageText = message;
            IsSnackbarActive = true;
            
            // The continuation runs on a thread-pool thread, and the clearing method has to
            // marshal back to the UI. A newer message can be cleared early by an older message's
            // timer.
            Task.Delay(timeoutMs).ContinueWith(ClearSnackbarOnUiThread);
        }
    }

    /// <summary>
    /// Displays a snackbar message for the specified time.
    /// </summary>
    /// <param name="message">The message text to display</param>
    /// <param name="timeoutMs">Timeout in milliseconds</param>
    private async Task ShowSnackbarAsync(string message, int timeoutMs)
    {
        ShowSnackbar(message, timeoutMs);
    }

    public void SaveRightPanelWidth()
    {
        appSettings.RightContentWidth = RightPanelWidth.Value;
        SettingsProvider.Save(appSettings);
    }

    #endregion
    
    #region EVENT HANDLERS
    /// <summary>
    /// Processes collection change events when new network sessions are captured and added to the collection.
    /// Handles each added session and triggers data source synchronization.
    /// </summary>
    private void OnNetworkDataChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // The handler runs synchronously on the UI thread, so it blocks the thread that changed
        // the collection until every added item is handled. Only Add actions are forwarded;
        // remove, replace, move and reset are ignored here.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (NetworkData item in e.NewItems)
                {
                    CheckAutoDownloadIfEnabled(item);
                }
            }
        });

        // The list refresh runs on every collection change, of any kind and whatever the
        // license state, because it comes before the license check.
        Task.Run(() => RefreshNetworkDatas());
        // Without a valid license the data source save is skipped, but added items have already
        // been handled above.
        if (licenseManager.LicenseStatus != App.Shell.LicenseStatus.Valid)
        {
            return;
        }
        if (isDataSourceApiEnabled == true)
        {
            // The save runs on a thread-pool task and is not awaited, so several changes in
            // quick succession can start overlapping saves.
            Task.Run(() => SaveNetworkDatas());
            Log.Debug("RecentReportsUpdated event was invoked.");
        }
    }

    private void RefreshOnDispatcher()
    {
        Application.Current.Dispatcher.Invoke(TrimNetworkDatas);
    }

    /// <summary>
    /// Ids are reassigned from 1 in current collection order. Any Id held elsewhere becomes stale
    /// after a removal.
    /// </summary>
    private void RenumberNetworkData()
    {
        int id = 1;
        foreach (var networkData in NetworkDatas)
        {
            networkData.Id = id++;
        }
    }

    private void LoadSettings()
    {
        try
        {
            isDataSourceApiEnabled = appSettings.IsDataSourceApiEnabled;
            apiPath = appSettings?.ApiPath ?? string.Empty;
            isHtml = appSettings?.IsHtml ?? false;
            isJson = appSettings?.IsJson ?? false;
            includeAllResults = appSettings?.IsIncludeAllResults ?? false;
            // If appSettings is null, these fallbacks supply defaults: 100 latest results and port
            // 8080. The first line reads appSettings without a null check, though, so a null
            // settings object throws there and lands in the catch, leaving every field unchanged.
            latestCount = appSettings?.LatestResultsCount ?? 100;
            ListenPort = appSettings?.DefaultPort ?? 8080;
            CaptureMode = appSettings?.DefaultModel ?? 0;
            SwitchDoubleClickOption = appSettings?.DoubleClickOption ?? 0;
            SwitchPlayerOption = appSettings?.SwitchPlayerOption ?? 0;
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message, "The method CaptureViewModel.LoadSettings caused an exception. "
                                       + "The message was shown to the user.");
        }
    }

    // Helper method to determine if content type is text-based
    private bool IsTextContent(string contentType)
    {
        // A missing or empty Content-Type counts as text. Such responses skip decompression and
        // image detection and get no Information line.
        if (string.IsNullOrEmpty(contentType))
            return true; // Default to text if no content type
            
        // The header is lowercased once, so every marker below is matched as a lowercase substring
        // anywhere in the value, parameters included.
        var lowerContentType = contentType.ToLower();
        return lowerContentType.Contains(StringTable.Get(928780258)) ||
               lowerContentType.Contains(StringTable.Get(928352066)) ||
               lowerContentType.Contains(StringTable.Get(928569360)) ||
               lowerContentType.Contains(StringTable.Get(928747282)) ||
               lowerContentType.Contains(StringTable.Get(928747257)) ||
               lowerContentType.Contains(StringTable.Get(928745242)) ||
               lowerContentType.Contains(StringTable.Get(928126123)) ||
               lowerContentType.Contains(StringTable.Get(928780272)) ||
               lowerContentType.Contains(StringTable.Get(928126877)) ||
               lowerContentType.Contains(StringTable.Get(928747289));
    }

    [RelayCommand]
    public void StartSelectedCapture()
    {
        try
        {
            switch (CaptureMode)
            {
                case 0:
                    StartProxy();
                    break;
                case 1:
                    StartPacketCaptureAsync();
                    break;
                // Mode 2 runs both start paths: the proxy and the packet capture. The status text
                // is then overwritten only when both are running.
                case 2:
                    StartProxy();
                    StartPacketCaptureAsync();
                    if (NetworkMonitor.Started && GetServiceHost().IsRunning())
                    {
                        StatusText = StringTable.Get(928547220);
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, StringTable.Get(928547261));
        }
    }

    /// <summary>
    /// async void means callers cannot await this method or see its exceptions. The catch below is
    /// the only place failures are handled.
    /// </summary>
    private async void StartPacketCaptureAsync()
    {
        try
        {
            if (NetworkMonitor.Started) return;

            NetworkMonitor.StartCapture();
            // StartCapture can return without starting capture and without throwing. In that case
            // the buttons and status are left as they were, and no error is shown.
            if (NetworkMonitor.Started == false) return;
            NetworkMonitor.StartRefreshTimer();

            IsStartButtonEnabled = false;
            IsStopButtonEnabled = true;
            StatusText = StringTable.Get(92835202);
        }
        catch (Exception ex)
        {
            IsStartButtonEnabled = true;
            IsStopButtonEnabled = false;
            Log.Error(ex, StringTable.Get(92842970));
            StatusText = StringTable.Get(931888513) + ex.Message;
            System.Windows.MessageBox.Show(StringTable.Get(931886450) + ex.Message, StringTable.Get(931891854), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void StartInterfaceCapture()
    {
        try
        {
            if (NetworkMonitor.Started) return;

            NetworkMonitor.StartCapture();
            if (NetworkMonitor.Started == false) return;
            NetworkMonitor.StartRefreshTimer();

            IsStartButtonEnabled = false;
            IsStopButtonEnabled = true;
            StatusText = StringTable.Get(928546886);
        }
        catch (Exception ex)
        {
            IsStartButtonEnabled = true;
            IsStopButtonEnabled = false;
            Log.Error(ex, StringTable.Get(928546897));
            StatusText = StringTable.Get(928547350) + ex.Message;
            System.Windows.MessageBox.Show(StringTable.Get(928546934) + ex.Message, StringTable.Get(928547552), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Updates the application settings with new values from the user interface.
    /// Refreshes the current settings object and reloads all application configuration parameters.
    /// Ensures the application operates according to the updated user preferences.
    /// </summary>
    public void ApplySettings(AppSettings settings)
    {
        appSettings = settings;
        if (appSettings.AdvFilterExpression != null)
        {
            SetAdvancedFilter(appSettings.AdvFilterExpression);
        }
        LoadSettings();
        // The previous flag is kept so that the URL set is rebuilt only when de-duplication is
        // switched on, and emptied only when it is switched off. While it stays on, known URLs are
        // kept.
        var wasEnabled = isUrlDuplicateFilterEnabled;
        isUrlDuplicateFilterEnabled = appSettings.EnableUrlDuplicateFilter;
        if (!wasEnabled && isUrlDuplicateFilterEnabled)
        {
            RebuildUrlFilterSet();
        }
        else if (wasEnabled && !isUrlDuplicateFilterEnabled)
        {
            recordedUrls.Clear();
        }
    }

    /// <summary>
    /// The set is seeded from every URL already captured, so that after de-duplication is enabled,
    /// repeats of already listed URLs are caught. Empty or null URLs are skipped, and duplicates
    /// collapse in the set.
    /// </summary>
    private void RebuildUrlFilterSet()
    {
        recordedUrls.Clear();
        foreach (var networkData in NetworkDatas)
        {
            if (string.IsNullOrEmpty(networkData.Url))
            {
                continue;
            }

            recordedUrls.Add(networkData.Url);
        }
    }
    /// <summary>
    /// With de-duplication off, or for an empty URL, this always returns false, so nothing is
    /// filtered out.
    /// </summary>
    private bool IsUrlRecorded(string url)
    {
        if (isUrlDuplicateFilterEnabled == false || string.IsNullOrEmpty(url))
        {
            return false;
        }

        return recordedUrls.Contains(url);
    }

    /// <summary>
    /// These two methods are handed to the network monitor as its packet filter, which calls them
    /// through the UI dispatcher, as the proxy handler, the list trimming and the settings do, so
    /// recordedUrls, a plain HashSet with no lock here, is only used on the UI thread.
    /// </summary>
    private void RecordUrl(string url)
    {
        if (isUrlDuplicateFilterEnabled == false || string.IsNullOrEmpty(url))
        {
            return;
        }

        recordedUrls.Add(url);
    }

    private void SetAdvancedFilter(FilterExpression filter)
    {
        advancedFilter = filter ?? new FilterExpression();
        ApplyFilter();
    }

    private void ApplyUnifiedFilter()
    {
        try
        {
            UnifiedView.Filter = MatchesFilter;
        }
        catch (Exception ex)
        {
            Log.Error(ex, StringTable.Get(928546841));
            return;
        }
    }

    private bool MatchesAnyPattern(string url, IEnumerable<string> patterns)
    {
        // Each pattern is matched case-insensitively as a regular expression. An invalid pattern
        // throws out of Any, and an empty pattern list returns false.
        return patterns.Any(pattern => 
           Regex.IsMatch(url, pattern, RegexOptions.IgnoreCase));
    }

    private string ToRegexPattern(string text)
    {
        string pattern = default;

        try
        {
            // Escaped spaces become ".*" and commas start a new lookahead. For example, "a b,c"
            // becomes ^(?=.*\ba.*b\b)(?=.*c\b).*$, which requires "a" followed by "b", and
            // separately "c", anywhere in the text.
            pattern = $@"^(?=.*\b{Regex.Escape(text).Replace(@"\ ", @".*").Replace(@",", @")(?=.*")}\b).*$";
        }
        catch (Exception ex)
        {
            Log.Error(StringTable.Get(928546874) + ex);
            return string.Empty;
        }

        return pattern;
    }
    #endregion
    #region LIBCORE
    /// <summary>
    /// Updates the UI display to show the connection details of the selected session.
    /// Displays request headers and response content, including special formatting for JSON responses.
    /// Safely handles null session cases by clearing the display fields.
    /// </summary>
    private void UpdateSelectedSessionView()
    {
        if (SelectedNetworkData == null)
        {
            RequestSummary = string.Empty;
            ResponseSummary = string.Empty;
            return;
        }

        try
        {
            // A record with no HttpClient has its header text and body cleared, so stale content
            // from an earlier state is never shown for it.
            if (SelectedNetworkData is RequestRecord record)
            {
                if (record.HttpClient == null)
                {
                    record.HeaderText = string.Empty;
                    record.ResponseBody = string.Empty;
                    RequestSummary = record?.HeaderText ?? string.Empty;
                    ResponseSummary = record?.HeaderText ?? string.Empty;
                }
                else
                {
                    RequestSummary = record?.HttpClient.GetRequest().Describe() ?? string.Empty;
                    ResponseSummary = record?.HttpClient.GetResponse()?.Describe() ?? string.Empty;
                    if (record?.ResponseBody != null)
                    {
                        try
                        {
                            TextJsonResponse = ContentFormatter.FormatJson(record.ResponseBody);
                        }
                        catch (Newtonsoft.Json.JsonException ex)
                        {
                            Log.Error(ex, StringTable.Get(928547031));
                            // If formatting fails, display the original content
                            TextJsonResponse = record.ResponseBody;
                        }

                    }
                }
            }
            else if (SelectedNetworkData is FullUrlItem urlItem)
            {
                RequestSummary = urlItem.HeaderText;
                ResponseSummary = string.Empty;
                TextJsonResponse = string.Empty;
            }

        }
        catch (Exception ex)
        {
            Log.Error(ex, StringTable.Get(928547070));
        }
    }
    #endregion
}
