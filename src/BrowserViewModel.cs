/*
 * Runs a WPF browser pane around an embedded WebView2 control: it navigates, keeps a bookmark list
 * saved as JSON, and lists network resources that the page loads. Once the view assigns WebView
 * and calls InitializeWebView, the request and response events add entries to BrowserItems. The
 * listedUrls set keeps each address to one entry, and CleanList resets the list and both address
 * sets together. Filters set on BrowserItemsView narrow what the grid shows. The per-item commands
 * (QR code, copy, open, player, download, RTMP) each check the license status first. The
 * double-click and player options are written back to settings as soon as they change.
 */
using App.Shell;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using QRCoder;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

public sealed partial class BrowserViewModel : ObservableObject
{
    /// <summary>
    /// The address bar text; the CommunityToolkit source generator makes the public Url property
    /// and its change notification from this field. Navigate reads it, and NavigationStarting
    /// overwrites it with the address actually loading.
    /// </summary>
    [ObservableProperty]
    private string _url;

    [ObservableProperty]
    private string _status;

    [ObservableProperty]
    private string _webViewSource;

    [ObservableProperty] private bool _canGoBack;
    [ObservableProperty]private bool _canGoForward;
    [ObservableProperty]private bool _isLoading;
    [ObservableProperty] private string? _title = string.Empty;
    [ObservableProperty] private int _switchDoubleClickOption;
    [ObservableProperty] private int _switchPlayerOption;
    [ObservableProperty] private bool _isSnackbarActive;
    [ObservableProperty] private bool _isSaveBookMarkActive;
    [ObservableProperty] private string? _messageText = string.Empty;

    [ObservableProperty] private int _filterOption;
    [ObservableProperty] private string? _filterText = string.Empty;
    /// <summary>
    /// When true, the capture list is emptied by Navigate and again in NavigationStarting, so it
    /// only holds resources of the current page.
    /// </summary>
    [ObservableProperty] private bool _isAutoClearBeforeNavigation = true;

    [ObservableProperty] private bool _isFilterDuplicateItems;
    /// <summary>
    /// Mirrors WebView.ZoomFactor through the ZoomFactorChanged handler, and is pushed back onto
    /// the control at each navigation start so the zoom level carries across pages.
    /// </summary>
    [ObservableProperty] private double _zoomFactor = 1;

    private LicenseViewModel _licenseViewModel;

    /// <summary>
    /// Assigned from outside; every WebView member below checks this and CoreWebView2 for null,
    /// because both stay null until InitializeWebView has run.
    /// </summary>
    public WebView2? WebView { get; set; }

    public ObservableCollection<NetworkData> BrowserItems { get; set; }

    public ObservableCollection<PageItem> Bookmarks { get; set; }
    /// <summary>
    /// Default collection views over the two collections; filters and Refresh act on these views,
    /// not on the collections themselves.
    /// </summary>
    public ICollectionView? BrowserItemsView { get; private set; }
    public ICollectionView? BookmarksView { get; private set; }

    /// <summary>
    /// Used only by ConvertToRtmp, and is null until the constructor's last line.
    /// </summary>
    public StreamManagerViewModel StreamManager;

    private AppSettings _settings;

    /// <summary>
    /// Bookmarks are loaded before the options, and the options before InitProperty. The license
    /// and stream manager fields are assigned last, so the command handlers must not run during
    /// construction.
    /// </summary>
    public BrowserViewModel(LicenseViewModel licenseViewModel,
        StreamManagerViewModel streamManager)
    {
        Url = "https://www.google.com/"; // 默认首页
        WebViewSource = Url;

        Bookmarks = new ObservableCollection<PageItem>();
      
        BrowserItems = new ObservableCollection<NetworkData>();

        BrowserItemsView = CollectionViewSource.GetDefaultView(BrowserItems);
        BookmarksView = CollectionViewSource.GetDefaultView(Bookmarks);
        LoadBookmarks();

        _settings = SettingsProvider.Load();

        InitProperty();

        _licenseViewModel = licenseViewModel;
        StreamManager = streamManager;
    }


    /// <summary>
    /// async void, so callers can't await it and the WebView2 core becomes ready at some later
    /// point. The InitializationCompleted handler is attached before EnsureCoreWebView2Async so
    /// that it sees the completion. The CoreWebView2 events are attached after the await because
    /// CoreWebView2 is null before then.
    /// </summary>
    public async void InitializeWebView()
    {
        if (WebView is null) return;

        WebView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
        await WebView.EnsureCoreWebView2Async();

        WebView.CoreWebView2.NewWindowRequested += WebView_CoreWebView2_NewWindowRequested;
        WebView.NavigationCompleted += WebView_NavigationCompleted;
        WebView.CoreWebView2.NavigationStarting += WebView_CoreWebView2_NavigationStarting;
        WebView.CoreWebView2.DocumentTitleChanged += CoreWebView2OnDocumentTitleChanged;
        WebView.ZoomFactorChanged += (_, _) =>
        {
            // Keeps the bound ZoomFactor in step when the user zooms with keys or the wheel.
            ZoomFactor = WebView.ZoomFactor;
        };
    }

    private void WebView_CoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        if (e.IsSuccess)
        {
            // The "*" pattern with context All routes every request of every kind through
            // WebResourceRequested. Without it that event never fires and no .m3u8 or .mpd entry
            // is captured at request time.
            WebView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            WebView.CoreWebView2.WebResourceRequested += WebView_CoreWebView2_WebResourceRequested;
            WebView.CoreWebView2.WebResourceResponseReceived += WebView_CoreWebView2_WebResourceResponseReceived;
        }
    }

    private void CoreWebView2OnDocumentTitleChanged(object? sender, object e)
    {
        Title = WebView.CoreWebView2.DocumentTitle;
    }

    private void WebView_CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        // Marking the request handled stops WebView2 from opening a separate popup window; the
        // target is loaded in this same view instead.
        e.Handled = true;
        WebView.Source = new Uri(e.Uri);
    }

    private HashSet<string> listedUrls = new HashSet<string>();
    private void WebView_CoreWebView2_WebResourceResponseReceived(object? sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
    {
        var request = e.Request;
        var response = e.Response;

        // Header names can repeat, so their values are grouped per name and later joined with ";
        // ". For example, two Accept entries "a" and "b" become "a; b".
        var requestHeaders = new Dictionary<string, List<string>>();
        foreach (var header in request.Headers)
        {
            if (!requestHeaders.ContainsKey(header.Key))
                requestHeaders[header.Key] = [];
            requestHeaders[header.Key].AddRange(new List<string> { header.Value });
        }

        // Host and Cookie are null when the header is absent, because FirstOrDefault on a
        // key/value pair yields a pair whose Value is null. ContentType falls back to "" when
        // there is no response or no Content-Type header.
        var resourceItem = new ResourceItem
        {
            Url = request.Uri.ToString(),
            RequestHeaders = requestHeaders.ToDictionary(header => header.Key,
                _ => string.Join("; ", _.Value) ),
            Host = request.Headers.FirstOrDefault(_ => _.Key.Equals("Host", StringComparison.OrdinalIgnoreCase))
                .Value,
            ContentType =
                response?.Headers.FirstOrDefault(_ => _.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    .Value ?? "",
            Size = response?.Headers
                .FirstOrDefault(_ => _.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                .Value is not null
                ? long.Parse(response.Headers.FirstOrDefault(_ => _.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)).Value)
                : 0,
            Cookie = request.Headers.FirstOrDefault(_ => _.Key.Equals("Cookie", StringComparison.OrdinalIgnoreCase))
                .Value,
        };

        // listedUrls holds every address already listed, so a resource reported both here and in
        // WebResourceRequested shows up only once, whichever event arrives first.
        if (!listedUrls.Contains(request.Uri.ToString()))
        {
            // Ids are one past the current count, so after a list clear they restart at 1. Every
            // clear goes through CleanList, which empties listedUrls too, so addresses seen before
            // the clear are listed again.
            resourceItem.Id = BrowserItems.Count + 1;
            listedUrls.Add(request.Uri.ToString());
            BrowserItems.Add(resourceItem);
        }
    }

    private void WebView_CoreWebView2_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        var request = e.Request;
        // Only addresses containing ".m3u8" or ".mpd" are listed at request time, matched anywhere
        // in the string, so "x/index.m3u8?t=1" counts. The content type is fixed from the
        // extension because no response exists yet.
        string url = request.Uri;
        {
            try
            {
                var requestHeaders = new Dictionary<string, List<string>>();
                foreach (var header in request.Headers)
                {
                    if (!requestHeaders.ContainsKey(header.Key))
                        requestHeaders[header.Key] = [];
                    requestHeaders[header.Key].AddRange(new List<string> { header.Value });
                }

                if (url.Contains(".m3u8"))
                {
                    ResourceItem resourceItem =  new ResourceItem
                    {
                        HeaderText = string.Join("\r\n", requestHeaders.Select(_ => $"{_.Key}: {string.Join("; ", _.Value)}")),
                        Url = url,
                        ContentType = "application/x-mpegURL",
                        RequestHeaders =  requestHeaders.ToDictionary(_ => _.Key,
                            _ => string.Join("; ", _.Value)),
                    };

                    if (!listedUrls.Contains(request.Uri.ToString()))
                    {
                        resourceItem.Id = BrowserItems.Count + 1;
                        listedUrls.Add(request.Uri.ToString());
                        BrowserItems.Add(resourceItem);
                    }
                }
                else if (url.Contains(".mpd"))
                {
                    var resourceItem =  new ResourceItem
                    {
                        RequestHeaders = requestHeaders.ToDictionary(_ => _.Key,
                            _ => string.Join("; ", _.Value)),
                        HeaderText = string.Join("\r\n", requestHeaders.Select(_ => $"{_.Key}: {string.Join("; ", _.Value)}")),
                        Url = url,
                        ContentType = "application/dash+xml",
                    };

                    if (!listedUrls.Contains(request.Uri.ToString()))
                    {
                        resourceItem.Id = BrowserItems.Count + 1;
                        listedUrls.Add(request.Uri.ToString());
                        BrowserItems.Add(resourceItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the entry is logged and dropped, so one bad request
                // can't stop later ones from being captured.
                Log.Error(ex, "M3U8AnalyzerEngine > XnbkReqEng_CoreWebView2_WebResourceRequested");
            }
        }
    }

    [RelayCommand]
    public void Navigate()
    {
        // Like the other navigation commands, this does nothing until the core is ready.
        if (WebView is null || WebView.CoreWebView2 is null) return;

        // Returns without doing anything when the core isn't ready. When auto-clear is on, the
        // list is cleared here before Navigate and again in NavigationStarting.
        Uri uri = null;
        // Input is handled in order: a complete absolute URI is used as is; text with a dot that
        // parses as a host is prefixed with http; anything else becomes a search query. Escaped
        // spaces are turned into "+", and empty parts are dropped, so "a  b" becomes "q=a+b".
        if (System.Uri.IsWellFormedUriString(this.Url, UriKind.Absolute))
        {
            // If the input is a complete URI
            uri = new Uri(this.Url);
        }
        else if (!this.Url.Contains(StringTable.las(928700857)) && this.Url.Contains(".")
                 && Uri.TryCreate("http://" + this.Url, UriKind.Absolute, out _))
        {
            // If the input is a domain or IP address with a port number; dotted text that cannot
            // be a host (".net", "hello.world!") is searched below instead of throwing.
            uri = new Uri("http://" + this.Url);
        }
        else
        {
            // If the input is a search term
            uri = new Uri("https://cn.bing.com/search?q=" +
                          String.Join("+", System.Uri.EscapeDataString(this.Url).Split(new[] { "%20" },
                              StringSplitOptions.RemoveEmptyEntries)));
        }


        if (IsAutoClearBeforeNavigation)
        {
            CleanList();
        }

        this.WebView.CoreWebView2.Navigate(uri.ToString());
       
    }

    [RelayCommand]
    private void SaveBookmark()
    {
        // A bookmark is skipped when an existing one has exactly the same Url string; the match is
        // case-sensitive, and the name may differ. The name is the page title, which can be null.
        var newName = this.Title;
        var newUrl = this.Url;
        foreach (var item in Bookmarks)
        {
            if (item.Url == newUrl) return;  // 如果收藏的地址已存在,则这里不处理
        }
        Bookmarks.Add(new PageItem { Name = newName, Url = newUrl });
        // 持久保存收藏的地址
        SaveBookmarks();

        IsSaveBookMarkActive = true;

        // Shows the saved indicator for two seconds and then resets it from a continuation; the
        // command doesn't wait for this.
        _ = Task.Delay(2000).ContinueWith(_ => IsSaveBookMarkActive = false);
    }

    private void SaveBookmarks()
    {
        // Rewrites the whole file on each call. The relative path is resolved against the
        // process's current directory, not the executable's folder.
        string json = JsonSerializer.Serialize(Bookmarks);
        File.WriteAllText("bookmarks.json", json);
    }

    private void LoadBookmarks()
    {
        // A missing file, or JSON that deserializes to null, leaves Bookmarks empty. Malformed
        // JSON makes JsonSerializer throw, and this runs inside the constructor.
        if (File.Exists("bookmarks.json"))
        {
            string json = File.ReadAllText("bookmarks.json");
            var allMarks = JsonSerializer.Deserialize<ObservableCollection<PageItem>>(json);
            if (allMarks is not null)
            {
                Bookmarks.Clear();
                foreach (PageItem bookmark in allMarks)
                {
                    Bookmarks.Add(bookmark);
                }
            }
        }
    }

    [RelayCommand]
    private void NavigateToBookmark(string url)
    {
        // Url is set first so the address bar shows the bookmark even when the core isn't ready
        // and no navigation happens.
        Url = url;
        if (WebView is not null && WebView.CoreWebView2 is not null)
            WebView.CoreWebView2.Navigate(url);
    }

    [RelayCommand]
    private void ShowAllBookmarks()
    {
        
    }

    [RelayCommand]
    public void GoBack()
    {
        if (WebView is not null 
            && WebView.CoreWebView2 is not null 
            && WebView.CoreWebView2.CanGoBack)
            WebView.CoreWebView2.GoBack();
    }

    [RelayCommand]
    public void GoForward()
    {
        if (WebView is not null
            && WebView.CoreWebView2 is not null
            && WebView.CoreWebView2.CanGoForward)
            WebView.CoreWebView2.GoForward();
    }

    [RelayCommand]
    public void StopLoading()
    {
        if (WebView is not null
            && WebView.CoreWebView2 is not null)
            WebView.CoreWebView2.Stop();
    }

    [RelayCommand]
    private void Reload()
    {
        if (WebView is not null
            && WebView.CoreWebView2 is not null)
        {
            WebView.CoreWebView2.Reload();
        }
    }

    [RelayCommand]
    private void EditBookmark(PageItem? bookmark)
    {
        // Changes are copied back only when the dialog returns true and its DataContext is a
        // BookmarkEditContext. The file is rewritten and the view refreshed on any true result, so
        // the list shows the edited name and URL.
        var editContext = default(BookmarkEditContext);
        if (bookmark is not null)
        {
            EditPageWindow bookMarkEditWindow =
                new EditPageWindow(bookmark);
            if (bookMarkEditWindow.ShowDialog() is true)
            {
                editContext = bookMarkEditWindow.DataContext as BookmarkEditContext;
                if (editContext is not null)
                {
                    bookmark.Name = editContext.Bookmark.Name;
                    bookmark.Url = editContext.Bookmark.Url;
                }

                SaveBookmarks();
                this.BookmarksView.Refresh();
            }
        }
    }

    [RelayCommand]
    private async Task ClearCache()
    {
        if (WebView is not null  && WebView.CoreWebView2 is not null)
        {
            // Clears the browsing data of the whole WebView2 profile, not just the current page;
            // the message box appears only after the clear has finished.
            await WebView.CoreWebView2.Profile.ClearBrowsingDataAsync();
            MessageBox.Show("缓存已清除", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    [RelayCommand]
    private void CopyBookmarkUrl(string url)
    {
        try
        {
            // Clipboard errors are only logged, so a failed copy shows no message to the user.
            Clipboard.SetDataObject(url);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "导致异常的函数:EmvBillData!");
        }
    }

    [RelayCommand]
    private void DeleteBookmark(PageItem bookmark)
    {
        // The file is rewritten only when an item was actually removed; an item that isn't in the
        // list changes nothing.
        if (Bookmarks.Remove(bookmark))
        {
            SaveBookmarks();
        }
    }

    private void WebView_CoreWebView2_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // This runs for every navigation, including link clicks inside the page. That makes it the
        // place where Url, the loading flag, auto-clear and the zoom level are applied, rather
        // than Navigate.
        this.IsLoading = true;
        this.Url = e.Uri;
        if (IsAutoClearBeforeNavigation)
        {
            CleanList();
        }

        this.WebView.ZoomFactor = ZoomFactor;
    }

    private void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        this.IsLoading = false;
        // Back and forward availability is read again after each completed navigation, and the
        // bound CanGoBack and CanGoForward properties follow from it.
        this.CanGoBack = WebView.CoreWebView2.CanGoBack;
        this.CanGoForward = WebView.CoreWebView2.CanGoForward;
    }

    private void InitProperty()
    {
        try
        {
            // Setting these generated properties runs their change hooks, which save settings when
            // the value differs. For example, a stored DoubleClickOption of 2 changes the property
            // from 0 and causes one save.
            SwitchDoubleClickOption = _settings.DoubleClickOption;
            SwitchPlayerOption = _settings.SwitchPlayerOption;
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message, "导致异常的函数:InitProperty！");
        }
    }

    public void SetSettings(AppSettings settings)
    {
        // Replaces the settings object that all later reads and saves use, then applies its
        // options again.
        _settings = settings;
        InitProperty();
    }

    #region 扫描功能

    partial void OnFilterOptionChanged(int value)
    {
        // Reapplies the filter with the new option; the current FilterText is kept.
        FilterBrowserItems();
    }

    partial void OnFilterTextChanged(string? value)
    {
        if (this.BrowserItemsView is not null)
        {
            FilterBrowserItems();
        }
    }

    private void FilterBrowserItems()
    {
        if (BrowserItems == null) return;

        try
        {
            // The search text is lowercased once, and the URL and content type are lowercased per
            // item. For example, "M3U8" matches ".../index.m3u8".
            string searchText = this.FilterText?.ToLower() ?? string.Empty;
            // Assigning Filter replaces any earlier predicate, including the duplicate filter, and
            // the view re-evaluates every item at once. An option outside 0–4 leaves the current
            // filter in place.
            switch (this.FilterOption)
            {
                case 0:
                    this.BrowserItemsView.Filter = item =>
                    {
                        // Each item is cast to ResourceItem, which is the only type either capture
                        // handler adds.
                        var record = (ResourceItem)item;
                        return record.Url.ToLower().Contains(searchText) || record.ContentType.ToLower().Contains(searchText);
                    };
                    break;

                case 1:
                    this.BrowserItemsView.Filter = item =>
                    {
                        var record = (ResourceItem)item;
                        // Media option: the type tests on ContentType are case-sensitive, a ".mpd"
                        // address counts even without a media type, and the search text must also
                        // match.
                        return (record.ContentType.Contains("video") ||
                               record.ContentType.Contains(StringTable.las(928553209)) ||
                               record.ContentType.Contains("mpegURL") ||
                               record.ContentType.Contains("dash+xml") ||
                               record.ContentType.Contains("audio/mpeg") ||
                               record.ContentType.Contains("video/mp4") || record.Url.Contains(".mpd")) &&
                               (record.Url.ToLower().Contains(searchText)
                                || record.ContentType.ToLower().Contains(searchText));
                    };
                    break;

                case 2:
                    this.BrowserItemsView.Filter = item =>
                    {
                        var record = (ResourceItem)item;
                        // Image option: only content types starting with "image/", which leaves
                        // out entries with an empty type.
                        return record.ContentType.StartsWith("image/") &&
                               (record.Url.ToLower().Contains(searchText)
                                || record.ContentType.ToLower().Contains(searchText));
                    };
                    break;

                case 3:
                    this.BrowserItemsView.Filter = item =>
                    {
                        var record = (ResourceItem)item;
                        // Option 3 keeps any content type whose lowercase form contains "stream".
                        return record.ContentType.ToLower().Contains("stream") &&
                               (record.Url.ToLower().Contains(searchText)
                                || record.ContentType.ToLower().Contains(searchText));
                    };
                    break;

                case 4:
                    this.BrowserItemsView.Filter =
                        item =>
                        {
                            var record = (ResourceItem)item;
                            // "Other" option: keeps what none of the media, image or stream tests
                            // above accept, so every entry with an empty content type appears
                            // here.
                            return !(record.ContentType.Contains("mpegURL") ||
                                   record.ContentType.Contains("dash+xml") ||
                                   record.ContentType.Contains("audio/mpeg") ||
                                   record.ContentType.Contains("video/mp4") ||
                                   record.ContentType.Contains(StringTable.las(928553140)) ||
                                   record.ContentType.StartsWith("image/") ||
                                   record.ContentType.Contains("stream")) &&
                                   (record.Url.ToLower().Contains(searchText)
                                    || record.ContentType.ToLower().Contains(searchText));
                        };
                    break;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "FilterBrowserItems > Error");
        }
    }
    #endregion

    #region 过滤重复的项目

    // Addresses the duplicate filter has let through; CleanList empties it with the list.
    private readonly HashSet<string> seenUrls = new HashSet<string>();

    private void FilterDuplicateBrowserItems()
    {
        if (this.IsFilterDuplicateItems)
        {
            // The set is emptied once per toggle and when the list is cleaned, and is shared
            // across filter calls. Only the first item the view evaluates for each address is kept.
            seenUrls.Clear();

            this.BrowserItemsView.Filter = item =>
            {
                // The predicate changes seenUrls as it runs, so the result depends on the order in
                // which the view evaluates items and on how often.
                var record = (NetworkData)item;

                if (seenUrls.Contains(record.Url))
                {
                    return false;
                }

                seenUrls.Add(record.Url);
                return true;
            };
        }
        else
        {
            // Switching duplicate filtering off removes every filter, including the type and text
            // filter set by FilterBrowserItems.
            this.BrowserItemsView.Filter = null; // 移除过滤器
        }
    }

    partial void OnIsFilterDuplicateItemsChanged(bool value)
    {
        FilterDuplicateBrowserItems();
    }

    #endregion

    [RelayCommand]
    private void CleanList()
    {
        BrowserItems.Clear();
        // Clearing listedUrls as well lets addresses that were seen before be listed again.
        listedUrls.Clear();
        // The duplicate filter forgets the cleared addresses too, so re-captured items show.
        seenUrls.Clear();
    }

    partial void OnSwitchDoubleClickOptionChanged(int value)
    {
        if (_settings != null)
        {
            _settings.DoubleClickOption = value;
            // Saved at once on each change, so the choice survives a restart. Nothing is saved
            // while _settings is null.
            SettingsProvider.Save(_settings);
        }
    }

    partial void OnSwitchPlayerOptionChanged(int value)
    {
        if (_settings != null)
        {
            _settings.SwitchPlayerOption = value;
            SettingsProvider.Save(_settings);
        }
    }

    partial void OnZoomFactorChanged(double value)
    {
    }

    [RelayCommand]
    public void GenerateQRCode(NetworkData? browserItem)
    {
        // Every item command checks the license first and does nothing else when it isn't valid; a
        // null item is only checked after that.
        if (_licenseViewModel.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show("Invalid license!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (browserItem is null) return;
        
        try
        {
            using QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // Uses error correction level Q. The whole address is encoded as the text of the code;
            // an address longer than it holds (1663 bytes) throws, and the message is shown below.
            using QRCodeData qrCodeData = qrGenerator.CreateQrCode(browserItem.Url, QRCodeGenerator.ECCLevel.Q);

            using var artQrCode = new ArtQRCode(qrCodeData);
            // 20 is the pixel size of each QR module, followed by the dark, light and background
            // colors. The window is opened without blocking, so several can be open at once.
            var artCode = artQrCode.GetGraphic(20, System.Drawing.Color.DarkGreen, System.Drawing.Color.LimeGreen, System.Drawing.Color.DarkGray);

            ImagePreviewWindow qrCodeWindow = new ImagePreviewWindow();
            qrCodeWindow.ShowBitmap(artCode);
            qrCodeWindow.Show();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Generate QR code");
            MessageBox.Show(ex.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    [RelayCommand]
    public async Task CopyFullUrl(NetworkData? browserItem)
    {
        if (_licenseViewModel.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show("Invalid license!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (browserItem is null) return;

        try
        {
            if (browserItem is ResourceItem record)
            {
                var text = record.Url;
                var copied = false;
                // Up to eight attempts with 100 ms between busy failures, so at most about 800 ms
                // of waiting.
                var attempts = 8;

                while (!copied && attempts > 0)
                {
                    var clipboardBusy = false;
                    try
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() => Clipboard.SetDataObject(text));
                        copied = true;
                        this.MessageText = "复制成功";
                    }
                    catch (COMException ex) when (ex.ErrorCode == unchecked((int)0x800401D0))
                    {
                        clipboardBusy = true;
                    }

                    if (clipboardBusy)
                    {
                        attempts--;
                        await Task.Delay(100);
                    }

                    if (!copied)
                    {
                        // Shown after each failed attempt; if all attempts fail, it is the text
                        // the snackbar shows.
                        this.MessageText = StringTable.las(928548858);
                    }
                }

                // The snackbar stays visible for one second and is hidden from the continuation,
                // which this method awaits.
                this.IsSnackbarActive = true;
                await Task.Delay(1000).ContinueWith(_ => this.IsSnackbarActive = false);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Copy full url");
        }
    }

    [RelayCommand]
    public void OpenInBrowser(NetworkData? browserItem)
    {
        if (_licenseViewModel.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show("Invalid license!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (browserItem is null) return;

        try
        {
            if (browserItem is ResourceItem record)
            {
                // 打开默认浏览器
                Process.Start(new ProcessStartInfo(record.Url) { UseShellExecute = true });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "导致异常的函数:OpenInBrowser!");
        }
    }

    [RelayCommand]
    public  void OpenInPlayer(NetworkData? browserItem)
    {
        if (_licenseViewModel.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show("Invalid license!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (browserItem is null) return;

        try
        {
            if (browserItem is ResourceItem record)
            {
                // Option 0 hands the entry to PlayerLauncher.OpenInBrowser and option 1 to the
                // configured external player. Any other value does nothing.
                if (this.SwitchPlayerOption == 0)
                {
                    PlayerLauncher.OpenInBrowser(record);
                }
                else if (SwitchPlayerOption == 1)
                {
                    // An empty player path stops here with a prompt, so the launcher is never
                    // called without a path.
                    if (string.IsNullOrEmpty(_settings.PlayerPath))
                    {
                        MessageBox.Show("请选择播放器!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    PlayerLauncher.ExecuteMediaPlayer(_settings.PlayerPath, record.Url);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Open in player");
        }
    }

    [RelayCommand]
    private async Task InvokeDownloaderCurrentFullUrl(NetworkData? browserItem)
    {
        if (_licenseViewModel.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show("Invalid license!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (browserItem is null) return;

        if(string.IsNullOrEmpty(browserItem.Url)) return;

        try
        {
            // The download service is looked up from the host's service provider on each call. A
            // missing registration throws and takes the catch path, which shows the error text.
            if (HostedApplication.GetServiceProvider().GetRequiredService<DownloadService>().AddDownloadTask(browserItem))
            {
                this.MessageText = "添加成功";
                this.IsSnackbarActive = true;
            }
            else
            {
                this.MessageText = "添加失败或者存在";
                this.IsSnackbarActive = true;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, StringTable.las(928548448));
            this.MessageText = $"添加失败:{ex.Message}";
            this.IsSnackbarActive = true;
        }

        // In all three outcomes the snackbar is hidden after 1.5 seconds.
        await Task.Delay(1500).ContinueWith(_ => this.IsSnackbarActive = false);
    }

    public void HandleDoubleClick(NetworkData? browserItem)
    {
        if (_licenseViewModel.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show("Invalid license!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (browserItem is null) return;

        try
        {
            // Reads the option from _settings rather than the bound property. The two stay equal
            // because OnSwitchDoubleClickOptionChanged writes each change into _settings.
            if (_settings.DoubleClickOption == 0)
            {
                OpenInPlayer(browserItem);
            }
            else if (_settings.DoubleClickOption == 1)
            {
                OpenInBrowser(browserItem);
            }
            else if (_settings.DoubleClickOption == 2)
            {
                // Started without waiting; the download method catches its own errors and hides
                // its snackbar itself.
                _ = InvokeDownloaderCurrentFullUrl(browserItem);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, StringTable.las(928548313));
        }
    }

    [RelayCommand]
    public async Task ConvertToRtmp(NetworkData? browserItem)
    {
        if (_licenseViewModel.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show("Invalid license!", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if(browserItem is null) return;

        try
        {
            // Only content types containing "video", matched case-sensitively, are converted.
            // StartNginx is called before every AddStreamAsync, and the snackbar appears only on
            // success.
            if (browserItem.ContentType.Contains("video"))
            {
                this.StreamManager.StartNginx();

                if (await this.StreamManager.AddStreamAsync(browserItem.Url))
                {
                    this.MessageText = "打开成功,意味着流地址已被转换!";
                    this.IsSnackbarActive = true;

                    await Task.Delay(1500).ContinueWith(_ => this.IsSnackbarActive = false);
                }
                else
                {
                    MessageBox.Show("打开失败,意味着因未知原因无法转换!", StringTable.las(928552090),
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MessageBox.Show("请选择视频地址," +
                                "例如：.mp4,.mpeg,.avi,.mov,.mkv,.flv,.wmv,.mpeg,.m4v,.m3u8,.ts,.mp3.mp2", "提示",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed hls to rtsp");
        }
    }

}
