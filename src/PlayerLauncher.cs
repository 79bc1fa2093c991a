using System.Diagnostics;

/// <summary>
/// Plays a captured URL: in the program the system opens it with (option 0) or in the player
/// chosen in the settings (option 1).
/// </summary>
public static class PlayerLauncher
{
    public static void OpenInBrowser(NetworkData item)
    {
        Process.Start(new ProcessStartInfo(item.Url) { UseShellExecute = true });
    }

    /// <summary>
    /// The URL is handed to the player as its one argument.
    /// </summary>
    public static void ExecuteMediaPlayer(string playerPath, string url)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo(playerPath);
        startInfo.ArgumentList.Add(url);
        Process.Start(startInfo);
    }
}
