using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Serilog;

/// <summary>
/// Installs the capture driver (Npcap) that SharpPcap needs on Windows: the installer is downloaded
/// to the temp folder and run elevated; the call ends when the installer exits.
/// </summary>
public static class DriverInstaller
{
    private const string InstallerUrl = "https://npcap.com/dist/npcap-1.80.exe";

    private static readonly HttpClient Client = new HttpClient();

    public static async Task InstallAsync()
    {
        try
        {
            string installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(InstallerUrl));
            await File.WriteAllBytesAsync(installerPath, await Client.GetByteArrayAsync(InstallerUrl));
            using Process installer = Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true, Verb = "runas" });
            await installer.WaitForExitAsync();
        }
        catch (Exception ex)
        {
            // The caller awaits this from an async void method, so a failure is logged here.
            Log.Error(ex, "Npcap install failed");
        }
    }
}
