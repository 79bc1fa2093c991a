/*
 * Relays source streams through a local Nginx RTMP server by running FFmpeg processes, and backs a
 * WPF view with their list and status. AddStreamAsync first makes sure ffmpeg.exe exists in the
 * working directory's FFmpeg folder, offering a download with progress and snackbar feedback. It
 * then asks the process runner to start a push and stores the returned process id in a new
 * StreamModels row. Stop and remove commands kill processes by that id, and completion events from
 * the runner update each row's status text on the UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CrazyURL.Services;
using Serilog;

public sealed partial class StreamManagerViewModel : ObservableObject
{
    private readonly RtmpServer _rtmpServer;
    private readonly ProcessRunner _processRunner;
    
    [ObservableProperty] private double _downloadProgress = 100;
    [ObservableProperty] private bool _isSnackbarActive;
    [ObservableProperty] private string _messageText = string.Empty;

    private ObservableCollection<StreamModel> _streamModels = new ObservableCollection<StreamModel>();
    
    public StreamManagerViewModel(RtmpServer rtmpServer, ProcessRunner processRunner)
    {
        _rtmpServer = rtmpServer;
        _processRunner = processRunner;
        
        // Registered once in the constructor, so completion events for any process the runner
        // reports reach this view model; nothing here removes the handler.
        _processRunner.AddCompletedHandler(OnStreamStateChanged);
    }
    
    public ObservableCollection<StreamModel> StreamModels
    {
        get => _streamModels;
        set => _streamModels = value;
    }
        
    private void OnStreamStateChanged(object? sender, StreamStateEventArgs e)
    { 
        // Invoke runs the lookup and update synchronously on the WPF dispatcher, where the bound
        // collection and rows are used.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Rows are matched by process id; an event whose id no row holds changes nothing.
            var streamModel = StreamModels.FirstOrDefault(s => s.Pid == e.GetProcessId());

            if (streamModel != null)
            {
                streamModel.StatusText = e.IsRunning() ? LanguageService.GetString("Running") : LanguageService.GetString("Stopped");
            }
        });
    }
    
    [RelayCommand]
    public void StartNginx()
    {
        try
        {
            _rtmpServer.StartNginx();
        }
        catch (Exception nginxEx)
        {
            Log.Error("Error starting Nginx: {Error}", nginxEx.Message);        
        }
    }
        
    [RelayCommand]
    public void StopNginx()
    {
        try
        {
            _rtmpServer.StopNginx();
        }
        catch (Exception nginxEx)
        {
            Log.Error("Error stopping Nginx: {Error}", nginxEx.Message);        
        }
    }
        
    [RelayCommand]
    public void CopyPushRtmp(StreamModel stream)
    {
        try
        {
            // The pattern rejects a null stream and a null or empty URL, so nothing is copied in
            // those cases.
            if (stream is { PullStreamUrl: not null and not "" })
            {
                // The copied value is the local push URL, because AddStreamAsync stores that in
                // PullStreamUrl.
                Clipboard.SetDataObject(stream.PullStreamUrl);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, LanguageService.GetString("ErrorOccurredWhileOpeningTheLink"));
            MessageBox.Show(LanguageService.GetString("CopyUrlFailed") + ex.Message, LanguageService.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
        
    [RelayCommand]
    public void RemovePushRtmp(StreamModel stream)
    {
        // The kill is requested before the status check, so even a row that is kept has already
        // had its process stopped.
        StopStreamById(stream.Pid.ToString());

        // Only a row whose text equals the localized Running or Stopped string is removed; any
        // other status keeps the row and shows a warning.
        if (stream.StatusText == LanguageService.GetString("Running") || stream.StatusText == LanguageService.GetString("Stopped"))
        {
            StreamModels.Remove(stream); 
            Serilog.Log.Information(LanguageService.GetString("RtmpPushStreamHasBeenDeleted"), stream.PullStreamUrl);
        }
        else
        {
            MessageBox.Show(LanguageService.GetString("NeedToStartTheForwardingServiceFirstToDeleteThePushStream"), LanguageService.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
        
    [RelayCommand]
    public void StopPushRtmp(StreamModel stream)
    {
        StopStreamById(stream.Pid.ToString());

        Serilog.Log.Information(LanguageService.GetString("PushStreamHasBeenStopped"), stream.PullStreamUrl);
    }
        
    public async Task<bool> AddStreamAsync(string pullStreamUrl)
    {
        try
        {
            // Check if ffmpeg.exe exist, if not, download it
            if (!File.Exists(Path.Combine(Environment.CurrentDirectory, "FFmpeg", "ffmpeg.exe")))
            {
                var downloadUrl = "https://downloads.example/ffmpeg.zip";
                // The folder is created before the user is asked, so it exists even when they
                // cancel.
                var ffmpegDirectory = Path.Combine(Environment.CurrentDirectory, "FFmpeg");
                Directory.CreateDirectory(ffmpegDirectory);
                
                var answer = MessageBox.Show(LanguageService.GetString("PushStreamMustBeThroughFFmpeg"), LanguageService.GetString("PullStreamNotCorrectlyRecognized"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (answer == MessageBoxResult.OK)
                {
                    Log.Information(LanguageService.GetString("DownloadingStart"));
                    MessageText = LanguageService.GetString("DownloadingFFmpeg");
                    IsSnackbarActive = true;

                    // Awaiting the delay holds back the download until the three-second notice has
                    // been hidden.
                    await Task.Delay(3000).ContinueWith(_ => IsSnackbarActive = false);

                    // Progress<double> raises its callback on the context it was created on, so
                    // DownloadProgress follows each reported value.
                    var progress = new Progress<double>(value => DownloadProgress = value);

                    try
                    {
                        await FfmpegDownloader.DownloadAndExtract(downloadUrl, ffmpegDirectory, progress);

                        // Complete
                        Log.Information(LanguageService.GetString("YouCanRetryTheActionNow"));
                        MessageText = LanguageService.GetString("YouCanRetryTheActionNow");
                        IsSnackbarActive = true;

                        // Wait for 1.5 second and close the snackbar
                        await Task.Delay(1500).ContinueWith(_ => IsSnackbarActive = false);
                    }
                    catch (Exception downloadEx)
                    {
                        DownloadProgress = 0;
                        Log.Error(LanguageService.GetString("FFmpegDownloadFailed") + downloadEx.Message);
                        MessageBox.Show(LanguageService.GetString("FFmpegDownloadFailed") + downloadEx.Message, LanguageService.GetString("DownloadFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
                        // A failed download ends the call with false and leaves DownloadProgress
                        // at 0; after a successful one, execution continues to start the push in
                        // the same call.
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            var pushStreamUrl = BuildPushStreamUrl(pullStreamUrl);
            // The returned process id is the key that later stop commands and completion events
            // use to find this row.
            var pid = await _processRunner.StartPushRtmpStream(pullStreamUrl, pushStreamUrl);
            
            // Id is the row count plus one at the moment of adding, and PullStreamUrl receives the
            // built push URL, not the source URL passed in.
            StreamModels.Add(new StreamModel
            {
                Id = StreamModels.Count + 1,
                Pid = pid,
                PullStreamUrl = pushStreamUrl,
                StatusText = LanguageService.StreamStatusRunning
            });
                    
            return true;
        }
        catch (Exception ex)
        {
            // Any other failure, including one from starting the process, is logged and reported
            // as false.
            Log.Error(ex, LanguageService.GetString("RtmpPushStreamWithFFmpegFailed"));
            return false;
        }
    }
        
    public void StopStreamById(string pid)
    {
        // A string that does not parse as an integer is ignored and nothing is killed.
        if (int.TryParse(pid, out var processId))
        {
            _processRunner.KillProcess(processId);

            StreamModels.FirstOrDefault(x => x.Pid == processId);
        }
    }

    private string BuildPushStreamUrl(string pullStreamUrl)
    {
        // For a port of 8080 the loopback push URL uses 8080; only -1 is replaced.
        var port = _rtmpServer.GetRtmpPort();
        // A port of -1 from the RTMP server (no Nginx:RtmpPort setting) falls back to 1935.
        if (port == -1)
        {
            port = 1935;
        }

        var streamName = PathHelper.GetShortName(pullStreamUrl);
        // For a short name of cam1, the stream path is live/cam1_ followed by a 14-digit local
        // timestamp, which keeps names distinct across seconds.
        return $"rtmp://127.0.0.1:{port}/live/{streamName}_{DateTime.Now.ToString("yyyyMMddHHmmss")}";
    }
        
    [RelayCommand]
    public void StopAllFFmpegConversions()
    {
        foreach (StreamModel model in StreamModels)
        {
            // Statuses are not changed here; they change only when the runner reports each
            // process's completion.
            StopStreamById(model.Pid.ToString());
        }

        Log.Information(LanguageService.GetString("AllPushStreamHaveBeenStopped"));
    }
    
    [RelayCommand]
    public void RemoveAllFFmpegConversions()
    {
        StopAllFFmpegConversions();
        // Rows are cleared right after the kill requests, without waiting for completion events,
        // so later events find no matching row.
        StreamModels.Clear();
    }

    public bool HasPendingStreams()
    {
        // Compares with LanguageService.StreamStatusRunning, the value new rows get, so this is
        // true while any row still shows it.
        return StreamModels.Any(x => x.StatusText == LanguageService.StreamStatusRunning);
    }
}
