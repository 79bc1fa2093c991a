/*
 * Handles the capture view's commands and helpers. It starts Android proxy mode, serves the
 * proxy's root certificate to matching requests, copies selected URLs to the clipboard, trims the
 * captured list and saves auto-download setting changes. StartAndroidProxyAsync needs the service
 * host running before it starts androidProxy on ListenPort, and it resets IsAndroidProxyRunning on
 * each failure path. TrimNetworkDatas keeps the recordedUrls duplicate set in step with
 * NetworkDatas, using collectionLock when it re-adds an item.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using App.Shell;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;

public sealed partial class CaptureViewModel : ObservableObject
{
    /// <summary>
    /// Command backing fields stay null until their property is first read, then ??= creates the
    /// command once and reuses it after that.
    /// </summary>
    private AsyncRelayCommand<NetworkData>? convertToRtmpCommand;
    private AsyncRelayCommand? startAndroidProxyModeCommand;
    private AsyncRelayCommand? stopAndroidProxyModeCommand;
    private RelayCommand? toggleAutoDownloadCommand;
    private RelayCommand? toggleAutoDownloadModeCommand;
    private RelayCommand<string>? togglePolicyGroupEnabledCommand;
    private RelayCommand? openAutoDownloadSettingsCommand;
    private RelayCommand<string>? addHostToPolicyGroupCommand;

    public IAsyncRelayCommand<NetworkData> ConvertToRtmpCommand => convertToRtmpCommand ??= new AsyncRelayCommand<NetworkData>(RestreamEntryAsync);

    /// <summary>
    /// AsyncRelayCommand blocks concurrent runs by default, so the command cannot execute again
    /// while a start is still being awaited.
    /// </summary>
    public IAsyncRelayCommand StartAndroidProxyModeCommand => startAndroidProxyModeCommand ??= new AsyncRelayCommand(StartAndroidProxyAsync);

    public IAsyncRelayCommand StopAndroidProxyModeCommand => stopAndroidProxyModeCommand ??= new AsyncRelayCommand(StopAndroidProxyAsync);

    public IRelayCommand ToggleAutoDownloadCommand => toggleAutoDownloadCommand ??= new RelayCommand(ToggleAutoDownload);

    public IRelayCommand ToggleAutoDownloadModeCommand => toggleAutoDownloadModeCommand ??= new RelayCommand(ToggleAutoDownloadMode);

    public IRelayCommand<string> TogglePolicyGroupEnabledCommand => togglePolicyGroupEnabledCommand ??= new RelayCommand<string>(ToggleGroupStatus);

    public IRelayCommand OpenAutoDownloadSettingsCommand => openAutoDownloadSettingsCommand ??= new RelayCommand(OpenNotificationFilterWindow);

    public IRelayCommand<string> AddHostToPolicyGroupCommand => addHostToPolicyGroupCommand ??= new RelayCommand<string>(DomainLevelFilter);

    private async Task StartAndroidProxyAsync()
    {
        try
        {
            // This is set before the awaits so the UI shows the running state while starting, and
            // each failure branch below clears it again.
            IsAndroidProxyRunning = true;
            if (!GetServiceHost().IsRunning())
            {
                // The phone is pointed at the capture proxy, so the proxy is started (not the packet
                // capture) and awaited before the host is checked again.
                await StartProxy();
                if (!GetServiceHost().IsRunning())
                {
                    // The proxy did not come up, so the method aborts here; IsAndroidButtonEnabled
                    // is left alone because it has not been disabled yet.
                    MessageBox.Show(StringTable.Get(928547613), StringTable.Get(928535566), MessageBoxButton.OK, MessageBoxImage.Error);
                    IsAndroidProxyRunning = false;
                    return;
                }
            }

            IsAndroidButtonEnabled = false;
            StatusText = "Android 프록시 시작 중...";
            var result = await androidProxy.StartAsync(ListenPort);

            // A result counts as a failure only when it starts with the same table text used as
            // the error dialog caption; any other text counts as success.
            if (result.StartsWith(StringTable.Get(928535566)))
            {
                MessageBox.Show(result, StringTable.Get(928547819), MessageBoxButton.OK, MessageBoxImage.Error);
                IsAndroidButtonEnabled = true;
                IsAndroidProxyRunning = false;
            }
            else
            {
                // On success the button stays disabled and IsAndroidProxyRunning stays true.
                MessageBox.Show(result, StringTable.Get(928547836), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            // Both flags are restored whichever step threw, even one that ran before the button
            // was disabled.
            IsAndroidButtonEnabled = true;
            IsAndroidProxyRunning = false;
            Log.Error(ex, StringTable.Get(928547715));
            MessageBox.Show($"Android 프록시 시작 실패: {ex.Message}", StringTable.Get(928535566), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// This does nothing unless appSettings exists and ShowSnackbarMessages is true. If calls
    /// overlap, an earlier call's delay can hide a later message early.
    /// </summary>
    private async Task ShowSnackbarMessage(string message, int delayMs = 1500)
    {
        if (appSettings?.ShowSnackbarMessages == true)
        {
            MessageText = message;
            IsSnackbarActive = true;
            await Task.Delay(delayMs);
            IsSnackbarActive = false;
        }
    }

    private Task OnRequestReceivedAsync(object sender, SessionEventArgs e) => ExportCertificateAsync(e);

    private async Task ExportCertificateAsync(SessionEventArgs session)
    {
        try
        {
            // Yielding makes the check below run after the event handler has already returned its
            // Task.
            await Task.Yield();
            // Only requests whose path ends with this table string get a certificate response; all
            // other requests are left untouched.
            if (session.GetExchange().GetRequest().GetUri().AbsolutePath.EndsWith(StringTable.Get(928555268)))
            {
                // The null-conditional chain gives null if any link is missing, and that null ends
                // in a throw that the catch below only logs.
                var certBytes = GetServiceHost()?.GetProxy()?.GetCertificateManager()?.RootCertificate?.Export(X509ContentType.Cert);

                if (certBytes == null)
                    throw new ArgumentNullException(StringTable.Get(928547999));

                if (certBytes == null || certBytes.Length == 0)
                {
                    throw new Exception("Android 프록시가 실행 중이지 않습니다.");
                }

                // Content-Length matches the exported certificate bytes exactly, and the
                // connection is closed after the response.
                var extraHeaders = new NamedItemCollection();
                extraHeaders.Add(new HttpHeader("Connection", "close"));
                extraHeaders.Add(new HttpHeader("Content-Length", certBytes.Length.ToString()));

                session.SendResponse(certBytes, extraHeaders, false);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and not rethrown, so a failed export never escapes the request
            // event.
            Log.Error(ex, StringTable.Get(928547687));
        }
    }

    private async Task CopyUrlsAsync(IList items)
    {
        try
        {
            if (licenseManager.LicenseStatus != LicenseStatus.Valid)
            {
                MessageBox.Show(StringTable.Get(928547948), StringTable.Get(928558155), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (items == null || items.Count <= 0)
            {
                MessageBox.Show(StringTable.Get(928547851));
                return;
            }

            var copier = new ClipboardCopier();
            copier.Buffer = new StringBuilder();
            // For example, URLs a, b and c become "a", newline, "b", newline, "c" with no trailing
            // newline. A null item or URL adds an empty line, and an item that is not NetworkData
            // throws into the outer catch.
            for (int i = 0; i < items.Count; i++)
            {
                var data = (NetworkData)items[i];
                copier.Buffer.Append(data?.Url);
                if (i < items.Count - 1)
                {
                    copier.Buffer.AppendLine();
                }
            }

            bool copied = false;
            // Copying is tried up to 8 times, 100 ms apart, and only this one COM error code is
            // retried. Any other exception goes to the outer error dialog, while running out of
            // retries only logs a warning.
            int retries = 8;
            while (!copied && retries > 0)
            {
                try
                {
                    // The clipboard is accessed through the UI dispatcher rather than the calling
                    // thread.
                    await Application.Current.Dispatcher.InvokeAsync(copier.CopyToClipboard);
                    copied = true;
                }
                catch (COMException ex) when (ex.ErrorCode == -2147221040)
                {
                    retries--;
                    await Task.Delay(100);
                }
            }

            if (!copied)
            {
                Log.Warning(StringTable.Get(928548858));
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, StringTable.Get(928548761));
            MessageBox.Show(StringTable.Get(928547856) + ex.Message, StringTable.Get(928535566), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// The task argument is ignored, which gives this the shape of a continuation. Invoke blocks
    /// until the UI thread has hidden the snackbar.
    /// </summary>
    private void ClearSnackbarOnUiThread(Task task)
    {
        Application.Current.Dispatcher.Invoke<bool>(HideSnackbar);
    }

    private bool HideSnackbar()
    {
        // The assignment evaluates to false, which gives Dispatcher.Invoke<bool> its result.
        return IsSnackbarActive = false;
    }

    private void NotifyStateChanged()
    {
        OnPropertyChanged(StringTable.Get(928549566));
    }

    private void RefreshNetworkDatas()
    {
        RefreshOnDispatcher();
    }

    private void SaveNetworkDatas()
    {
        SaveSnapshot();
    }

    /// <summary>
    /// There are two trimming modes, and auto-clear is checked first. With a limit of 0 the method
    /// returns early and skips renumbering.
    /// </summary>
    private void TrimNetworkDatas()
    {
        if (appSettings.IsClearResults && NetworkDatas.Count > appSettings.AutoClearCount)
        {
            if (appSettings.AutoClearCount == 0)
            {
                return;
            }

            try
            {
                // For example, with AutoClearCount 100 and 101 items, all items are dropped except
                // the newest, which is re-added and its URL recorded again.
                var last = NetworkDatas.LastOrDefault();
                NetworkDatas.Clear();
                if (isUrlDuplicateFilterEnabled)
                {
                    recordedUrls.Clear();
                }

                if (last != null)
                {
                    // The re-add and its URL record happen together under collectionLock.
                    lock (collectionLock)
                    {
                        NetworkDatas.Add(last);
                        RecordUrl(last.Url);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, StringTable.Get(928549196));
            }
        }
        else if (appSettings.IsShowLatestResults && NetworkDatas.Count > appSettings.LastResulstCount)
        {
            if (appSettings.LastResulstCount == 0)
            {
                return;
            }

            // Items are removed from the front, oldest first. For example, a limit of 50 with 53
            // items removes index 0 three times.
            while (NetworkDatas.Count > appSettings.LastResulstCount)
            {
                NetworkDatas.RemoveAt(0);
            }

            if (isUrlDuplicateFilterEnabled)
            {
                // The set is rebuilt from the items that remain, so URLs that were removed can be
                // captured again.
                RebuildUrlFilterSet();
            }
        }

        // Renumbering runs after either branch and also when neither limit applies.
        RenumberNetworkData();
    }

    private bool MatchesFilter(object item)
    {
        var data = (NetworkData)item;
        // A null item fails both checks and is filtered out. Contains is case-sensitive, and an
        // empty FilterText matches any non-null ContentType or Url.
        if (data != null && (data.ContentType?.Contains(FilterText) ?? false))
        {
            return true;
        }

        return data?.Url?.Contains(FilterText) ?? false;
    }

    private void OnSettingChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Property names are matched against table entries. The first branch returns, so a change
        // is handled by at most one branch.
        if (e.PropertyName == StringTable.Get(928720562))
        {
            // Each change is copied into the config and saved right away, so the stored setting
            // follows the view model.
            AutoDownloadConfig.IsAutoDownloadEnabled = IsAutoDownloadEnabled;
            AutoDownloadConfig.Save();
            Log.Information(StringTable.Get(928549936) + (IsAutoDownloadEnabled ? StringTable.Get(928550100) : StringTable.Get(928550111)));
            return;
        }

        if (e.PropertyName == StringTable.Get(928719499))
        {
            AutoDownloadConfig.AutoDownloadMode = AutoDownloadMode;
            AutoDownloadConfig.Save();
            Log.Information($"{StringTable.Get(928549229)}{AutoDownloadMode}");
        }
    }
}
