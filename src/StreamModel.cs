using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>
/// One RTMP push stream in StreamManagerViewModel's list: the ffmpeg process that pushes it and the
/// status shown for it, which changes when the process ends.
/// </summary>
public sealed partial class StreamModel : ObservableObject
{
    [ObservableProperty]
    private int _id;

    [ObservableProperty]
    private int _pid;

    [ObservableProperty]
    private string _pullStreamUrl = string.Empty;

    [ObservableProperty]
    private string _statusText = string.Empty;
}
