using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using CrazyURL.Helpers;
using CrazyURL.Services;
using Serilog;

/// <summary>
/// Points an Android phone at the capture proxy through adb: adb reverse makes the phone's
/// 127.0.0.1:port reach this computer's proxy port, and the phone's global HTTP proxy is set to it.
/// Also copies the proxy's root certificate to the phone and builds the links its QR codes show.
/// </summary>
public sealed class AndroidProxy
{
    private const string PlatformToolsUrl = "https://dl.google.com/android/repository/platform-tools-latest-windows.zip";
    private const string CertificateDevicePath = "/sdcard/Download/proxy-root-ca.crt";

    private readonly ProxyServiceHost _host;

    /// <summary>
    /// The port the phones were pointed at by StartAsync; null while no phone proxy is set.
    /// </summary>
    private int? _port;

    public AndroidProxy(ProxyServiceHost host)
    {
        _host = host;
    }

    /// <summary>
    /// adb from the platform tools in the working folder (DownloadAdbAsync puts them there).
    /// </summary>
    public static string ADBPath => Path.Combine(Environment.CurrentDirectory, "platform-tools", "adb.exe");

    public async Task<bool> IsADBAvailableAsync()
    {
        try
        {
            return File.Exists(ADBPath) && (await RunAdbAsync("version")).ExitCode == 0;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "adb is not usable");
            return false;
        }
    }

    public async Task<bool> DownloadAdbAsync()
    {
        try
        {
            await FfmpegDownloader.DownloadAndExtract(PlatformToolsUrl, Environment.CurrentDirectory, new Progress<double>());
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "adb download failed");
            return false;
        }
    }

    /// <summary>
    /// The serial numbers of the devices adb can use (state "device"); null when adb fails.
    /// </summary>
    public async Task<List<string>?> ListDevicesAsync()
    {
        try
        {
            var (exitCode, output) = await RunAdbAsync("devices");
            if (exitCode != 0)
                return null;

            return output.Split('\n')
                .Select(line => line.Trim().Split('\t'))
                .Where(parts => parts.Length == 2 && parts[1] == "device")
                .Select(parts => parts[0])
                .ToList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Listing adb devices failed");
            return null;
        }
    }

    /// <summary>
    /// Points every connected phone at the proxy on the given port. The result is a message; it
    /// starts with the error caption CaptureViewModel tests for when no phone is connected or adb
    /// fails.
    /// </summary>
    public async Task<string> StartAsync(int port)
    {
        var devices = await ListDevicesAsync();
        if (devices is null || devices.Count == 0)
            return $"{StringTable.Get(928535566)} {MyLanguage.NotConnected}";

        foreach (var device in devices)
        {
            var (exitCode, output) = await RunAdbAsync("-s", device, "reverse", $"tcp:{port}", $"tcp:{port}");
            if (exitCode == 0)
                (exitCode, output) = await RunAdbAsync("-s", device, "shell", "settings", "put", "global", "http_proxy", $"{Constants.LocalHostAddress}:{port}");
            if (exitCode != 0)
                return $"{StringTable.Get(928535566)} {device}: {output}";
        }

        _port = port;
        return $"{string.Join(", ", devices)} {MyLanguage.ConnectedSuccessfuly}";
    }

    /// <summary>
    /// When the capture proxy starts on another port than the phones were pointed at, points them at
    /// the new one; otherwise does nothing and returns an empty message.
    /// </summary>
    public async Task<string> UpdatePortAsync(int port)
    {
        return _port is null || _port == port ? string.Empty : await StartAsync(port);
    }

    /// <summary>
    /// Clears the global HTTP proxy of every connected phone and removes the adb reverse ports; an
    /// adb failure throws.
    /// </summary>
    public async Task StopAsync()
    {
        _port = null;
        foreach (var device in await ListDevicesAsync() ?? [])
        {
            var (exitCode, output) = await RunAdbAsync("-s", device, "shell", "settings", "put", "global", "http_proxy", ":0");
            if (exitCode == 0)
                (exitCode, output) = await RunAdbAsync("-s", device, "reverse", "--remove-all");
            if (exitCode != 0)
                throw new InvalidOperationException($"{device}: {output}");
        }
    }

    /// <summary>
    /// The capture proxy's root certificate, made when first asked for if none is kept.
    /// </summary>
    public X509Certificate2? GetInstalledCertificate()
    {
        return _host.GetProxy().GetCertificateManager().RootCertificate;
    }

    public string GetCertificateBase64(X509Certificate2 certificate)
    {
        return Convert.ToBase64String(certificate.Export(X509ContentType.Cert));
    }

    /// <summary>
    /// The link a QR code carries to the phone: the proxy address, with the root certificate (DER,
    /// base64) as a query value.
    /// </summary>
    public string CreateProxyUrl(string host, int port, string certBase64)
    {
        return $"http://{host}:{port}/?cert={Uri.EscapeDataString(certBase64)}";
    }

    public Task<string?> GetLocalLanIpAddressAsync()
    {
        return Task.Run(() => NetworkHelper.GetPhysicalNetworkInterfaces()
            .Select(n => n.GetIpAddress())
            .FirstOrDefault(ip => ip.Length > 0));
    }

    /// <summary>
    /// Copies the root certificate to the phone's Download folder, from where the user installs it
    /// in the phone's security settings.
    /// </summary>
    public async Task<bool> CopyCertificate(string device)
    {
        var certificate = GetInstalledCertificate();
        if (certificate is null)
            return false;

        var localPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(CertificateDevicePath));
        try
        {
            await File.WriteAllBytesAsync(localPath, certificate.Export(X509ContentType.Cert));
            var (exitCode, output) = await RunAdbAsync("-s", device, "push", localPath, CertificateDevicePath);
            if (exitCode != 0)
                Log.Error("Copying the certificate to {Device} failed: {Output}", device, output);
            return exitCode == 0;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Copying the certificate failed");
            return false;
        }
        finally
        {
            File.Delete(localPath);
        }
    }

    /// <summary>
    /// Removes the copied certificate file from the phone. The result is the device's serial number,
    /// or the error text after MyLanguage.ErrorLoading.
    /// </summary>
    public async Task<string> UninstallCertificateAsync(string device)
    {
        try
        {
            var (exitCode, output) = await RunAdbAsync("-s", device, "shell", "rm", CertificateDevicePath);
            return exitCode == 0 ? device : $"{MyLanguage.ErrorLoading} {output.Trim()}";
        }
        catch (Exception ex)
        {
            return $"{MyLanguage.ErrorLoading} {ex.Message}";
        }
    }

    private static async Task<(int ExitCode, string Output)> RunAdbAsync(params string[] arguments)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = ADBPath,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        using var process = Process.Start(startInfo)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        return (process.ExitCode, await output + await error);
    }
}
