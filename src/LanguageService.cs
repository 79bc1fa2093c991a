using System.Collections.Generic;

namespace CrazyURL.Services;

/// <summary>
/// The program's texts by key (StreamManagerViewModel; MyLanguage for the Android proxy window). No
/// translations were left in the program, so there is one English set; an unknown key gives itself.
/// </summary>
public static class LanguageService
{
    private static readonly Dictionary<string, string> Texts = new()
    {
        ["Running"] = "Running",
        ["Stopped"] = "Stopped",
        ["Error"] = "Error",
        ["ErrorOccurredWhileOpeningTheLink"] = "An error occurred while opening the link",
        ["CopyUrlFailed"] = "Copying the URL failed: ",
        ["RtmpPushStreamHasBeenDeleted"] = "RTMP push stream {StreamUrl} has been deleted",
        ["NeedToStartTheForwardingServiceFirstToDeleteThePushStream"] = "Start the forwarding service first to delete the push stream.",
        ["PushStreamHasBeenStopped"] = "Push stream {StreamUrl} has been stopped",
        ["PushStreamMustBeThroughFFmpeg"] = "Pushing a stream needs FFmpeg, which is not installed. Download it now?",
        ["PullStreamNotCorrectlyRecognized"] = "FFmpeg is missing",
        ["DownloadingStart"] = "Downloading FFmpeg started",
        ["DownloadingFFmpeg"] = "Downloading FFmpeg...",
        ["YouCanRetryTheActionNow"] = "FFmpeg is installed; you can retry the action now.",
        ["FFmpegDownloadFailed"] = "FFmpeg download failed: ",
        ["DownloadFailed"] = "Download failed",
        ["RtmpPushStreamWithFFmpegFailed"] = "RTMP push stream with FFmpeg failed",
        ["AllPushStreamHaveBeenStopped"] = "All push streams have been stopped",

        ["QrCodeServerSmart"] = "Smart",
        ["QrCodeServerLocalHost"] = "Localhost (USB)",
        ["QrCodeServerLan"] = "LAN",
        ["QrCodeSmart"] = "The phone reaches the proxy through the smart address.",
        ["QrCodeLocalhost"] = "The phone reaches the proxy on its own localhost through adb (USB).",
        ["QrCodeLAN"] = "The phone reaches the proxy on this computer's LAN address.",
        ["QrCodeProxyNotRunning"] = "The proxy server is not running.",
        ["QrCodeNoRootCert"] = "There is no root certificate yet.",
        ["QrErrorLoadingNetworkInterfaces"] = "Error loading the network interfaces",
        ["WiFi"] = "[Wi-Fi]",
        ["LAN"] = "[LAN]",
        ["USB"] = "[USB]",
        ["Ready"] = "Ready",
        ["RefreshingDevices"] = "Refreshing devices...",
        ["ErrorRefreshingDevices"] = "No device found",
        ["RefreshedSuccessfuly"] = "Devices refreshed",
        ["InstallingCertificate"] = "Copying the certificate to the phone...",
        ["InstalledSuccessfuly"] = "Certificate copied to the phone's Download folder; install it there from the security settings.",
        ["InstallationError"] = "Copying the certificate failed",
        ["ConnectingToDevice"] = "Connecting to the device...",
        ["ConnectedSuccessfuly"] = "connected successfully",
        ["ConnectionFail"] = "connection failed",
        ["NotConnected"] = "No device connected",
        ["MessageCertExists"] = "The certificate is still on the device",
        ["ErrorLoading"] = "Error:",
        ["ExportErrorTitle"] = "Export error",
        ["ErrorSaving"] = "Error saving",
        ["FErrorLoadingADB"] = "adb is not available",
        ["FtLoadingADB"] = "Downloading adb...",
    };

    /// <summary>
    /// The status text of a stream that runs; RemovePushRtmp compares it with GetString("Running").
    /// </summary>
    public static string StreamStatusRunning => GetString("Running");

    public static string GetString(string key)
    {
        return Texts.TryGetValue(key, out var text) ? text : key;
    }
}
