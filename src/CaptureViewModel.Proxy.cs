/*
 * Starts and stops the local intercepting proxy that feeds the capture list, and handles what it
 * captures. StartProxy attaches the two session handlers to the service host, starts it on
 * ListenPort, can make it the system proxy, and then tells the Android side which port to use.
 * StopProxy tears down in order: the Android proxy first, then the network monitor, then the host.
 * OnResponseReceivedAsync turns each response session into records and adds them to NetworkDatas
 * on the UI dispatcher under collectionLock, skipping any URL already recorded. DownloadEntryAsync
 * passes one captured entry to the download service or, when there is none, copies it to the
 * clipboard as JSON.
 */
using App.Shell;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

public sealed partial class CaptureViewModel : ObservableObject
{
    /// <summary>
    /// Bound as a command via RelayCommand; StartSelectedCapture does not await it, so an exception
    /// escaping the try would go unobserved, and every failure path must stay inside the catch below.
    /// The phone proxy start awaits it, so it sees the proxy's state after the whole start.
    /// </summary>
    [RelayCommand]
    internal async Task StartProxy()
    {
        try
        {
            // Starting is skipped entirely when the host already runs, so a second invocation
            // leaves the handlers, port and UI state as they are.
            if (!GetServiceHost().IsRunning())
            {
                try
                {
                    // Detaching first keeps the handlers from being attached twice when an earlier
                    // run left them in place; a failure while removing is ignored because nothing
                    // may be attached yet.
                    GetServiceHost().RemoveResponseHandler(OnResponseReceivedAsync);
                    GetServiceHost().RemoveRequestHandler(OnRequestReceivedAsync);
                }
                catch
                {
                }
                GetServiceHost().AddResponseHandler(OnResponseReceivedAsync);
                GetServiceHost().AddRequestHandler(OnRequestReceivedAsync);
                GetServiceHost().Start(ListenPort);
                // The system proxy is set from the first entry of the list returned by GetEndPoints, so
                // that list must hold at least one ExplicitEndPoint before this line runs.
                if (appSettings != null && appSettings.AutoSetSystemProxy)
                    GetServiceHost().GetProxy().SetAsSystemProxy((ExplicitEndPoint)GetServiceHost().GetProxy().GetEndPoints()[0], ProxyProtocolType.AllHttp);//系统代理

                // The Android side is told the port only after the host is listening, and its
                // reply is checked before any running state is set.
                string result = await androidProxy.UpdatePortAsync(ListenPort);
                // A result beginning with this prefix is treated as a start failure: the proxy just
                // started is stopped again (handlers detached, system proxy put back), the error is
                // shown and the running state and buttons are left untouched.
                if (result.StartsWith(StringTable.las(928535566)))
                {
                    GetServiceHost().RemoveResponseHandler(OnResponseReceivedAsync);
                    GetServiceHost().RemoveRequestHandler(OnRequestReceivedAsync);
                    GetServiceHost().Stop();
                    MessageBox.Show(result, StringTable.las(928547819), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // UI state changes only after every step above has succeeded; the message shows
                // the address and port of the first endpoint, the same endpoint the system proxy
                // uses.
                StatusText = "在线";
                StatusMessage = $"代理服务器地址{GetServiceHost().GetProxy().GetEndPoints().First().IpAddress}  接口{GetServiceHost().GetProxy().GetEndPoints().First().Port}";
                IsStartButtonEnabled = false;
                IsStopButtonEnabled = true;
                ProxyServerIsRunning = true;
            }
        }
        catch (Exception ex)
        {
            // Any failure stops what was started (the proxy was not running when the start began)
            // and returns the buttons to the stopped layout so the user can retry starting.
            GetServiceHost().RemoveResponseHandler(OnResponseReceivedAsync);
            GetServiceHost().RemoveRequestHandler(OnRequestReceivedAsync);
            GetServiceHost().Stop();
            IsStartButtonEnabled = true;
            IsStopButtonEnabled = false;
            ProxyServerIsRunning = false;
            Log.Error(ex, "Error during StartProxy.");
            StatusText = "服务器连接失败" + ex.Message;
            // The socket error text is searched in the full exception string, so it is found even
            // inside an inner exception; that case is reported as the port probably being used by
            // another application.
            if (ex.ToString().Contains("an attempt was made to access a socket in a way forbidden by its"))
            {
                MessageBox.Show("服务器连接失败" + ListenPort.ToString() + "可能被其他应用占用", "未知错误," + "Can't start mitm proxy.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show("服务器连接失败" + ex.Message, "未知错误," + "Can't start mitm proxy.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private async Task StopProxy()
    {
        try
        {
            // Each stage is stopped only if its own flag or check says it is active: the Android
            // proxy, then the network monitor, then the host.
            if (IsAndroidProxyRunning)
                await StopAndroidProxyAsync();

            if (NetworkMonitor.Started)
            {
                NetworkMonitor.StopCapture();
                NetworkMonitor.StopRefreshTimer();
                Log.Debug(StringTable.las(928547172));
            }

            if (GetServiceHost().IsRunning())
            {
                try
                {
                    GetServiceHost().RemoveResponseHandler(OnResponseReceivedAsync);
                    GetServiceHost().RemoveRequestHandler(OnRequestReceivedAsync);
                }
                catch
                {
                }
                // Handlers are detached before the host stops, which matches the
                // detach-then-attach step in StartProxy, so a later start ends up with exactly one
                // copy of each handler.
                GetServiceHost().Stop();
                ProxyServerIsRunning = false;
                Log.Debug(StringTable.las(928547087));
                StatusMessage = string.Empty;
            }

            // The stopped layout is set even when nothing was running, so calling StopProxy twice
            // ends in the same state.
            StatusText = StringTable.las(928547096);
            IsStartButtonEnabled = true;
            IsStopButtonEnabled = false;
            IsAndroidButtonEnabled = true;
            IsAndroidProxyRunning = false;
            IsAndroidVpnAppConnected = false;
        }
        catch (Exception ex)
        {
            // On failure the same flags are reset, so the UI offers a fresh start even if part of
            // the shutdown did not complete.
            IsStartButtonEnabled = true;
            IsStopButtonEnabled = false;
            ProxyServerIsRunning = false;
            IsAndroidButtonEnabled = true;
            IsAndroidProxyRunning = false;
            IsAndroidVpnAppConnected = false;
            Log.Error(ex, StringTable.las(928547111));
            StatusText = StringTable.las(928547124) + ex.Message;
            MessageBox.Show(StringTable.las(928547124) + ex.Message);
        }
    }

    /// <summary>
    /// Even when StopAsync throws, the Android flags are cleared and the Android button is
    /// re-enabled, so the UI treats the Android proxy as stopped either way; the error is logged
    /// and shown.
    /// </summary>
    private async Task StopAndroidProxyAsync()
    {
        try
        {
            await androidProxy.StopAsync();
            GetServiceHost().IsRunning();
            IsAndroidProxyRunning = false;
            IsAndroidButtonEnabled = true;
            StatusText = StringTable.las(928547569);
            IsAndroidVpnAppConnected = false;
        }
        catch (Exception ex)
        {
            IsAndroidProxyRunning = false;
            IsAndroidButtonEnabled = true;
            IsAndroidVpnAppConnected = false;
            Log.Error(ex, StringTable.las(928547474));
            MessageBox.Show(StringTable.las(928547149) + ex.Message, StringTable.las(928535566), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task RestartSelectedCaptureAsync()
    {
        // The stop is awaited in full before the selected capture starts again, so the host is no
        // longer running and the IsRunning check in StartProxy does not skip the start.
        await StopProxy();
        StartSelectedCapture();
    }

    private async Task OnResponseReceivedAsync(object sender, SessionEventArgs context)
    {
        RequestRecord record;
        try
        {
            // The record is filled from the session outside the dispatcher; only the list changes
            // below run on the UI thread.
            record = new RequestRecord();
            await record.ExecuteAsync(context);
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Responses whose URL contains this marker also yield a parsed endpoint entry,
                // which is added before the raw record when its URL is new.
                if (record.Url.Contains(StringTable.las(928548244)))
                {
                    var parsed = ProxyParser.ParseEndpoint(record);
                    if (parsed != null)
                    {
                        if (!IsUrlRecorded(parsed.Url))
                        {
                            lock (collectionLock)
                            {
                                // Ids follow the list count: with 5 entries the parsed entry gets
                                // 6, and the raw record below then gets 7 if it is added.
                                parsed.Id = NetworkDatas.Count + 1;
                                NetworkDatas.Add(parsed);
                                RecordUrl(parsed.Url);
                            }
                        }
                    }
                }

                record.Id = NetworkDatas.Count + 1;
                // The raw record is kept only when it passes advancedFilter and its URL is new; if
                // the parsed entry had the same URL, RecordUrl above makes this check fail, so
                // only one entry is listed.
                if (FilterMatcher.MatchesRequest(record, advancedFilter) && !IsUrlRecorded(record.Url))
                {
                    lock (collectionLock)
                    {
                        NetworkDatas.Add(record);
                        RecordUrl(record.Url);
                    }
                }
            });
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so a failing session is not passed back to the
            // caller.
            Log.Error(ex, "Error in GetRequestHeaderFromBrowser.");
        }
    }

    private async Task DownloadEntryAsync(NetworkData networkData)
    {
        // The license is checked before the argument, so an unlicensed user sees the warning even
        // for an empty entry.
        if (licenseManager.LicenseStatus != LicenseStatus.Valid)
        {
            MessageBox.Show(StringTable.las(928548698), StringTable.las(928558155), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (networkData == null || string.IsNullOrEmpty(networkData.Url))
            return;

        try
        {
            // When no DownloadService is registered, the entry is serialized to JSON, given a
            // prefix and put on the clipboard instead.
            var downloadService = HostedApplication.GetServiceProvider().GetService(typeof(DownloadService)) as DownloadService;
            if (downloadService != null)
            {
                await downloadService.DownloadAsync(networkData.Url);
            }
            else
            {
                string json = JsonSerializer.Serialize(networkData);
                json = StringTable.las(928561243) + json;
                Clipboard.SetText(json);
            }
        }
        catch (Exception ex)
        {
            // Failures from either the download or the clipboard are logged and shown briefly in a
            // snackbar rather than a dialog.
            Log.Error(ex, StringTable.las(928548448));
            ShowSnackbar(StringTable.las(928548361) + ex.Message, 2000);
        }
    }
}
