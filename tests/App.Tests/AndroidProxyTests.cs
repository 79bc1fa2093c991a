using Xunit;

namespace App.Tests;

/// <summary>
/// AndroidProxy against a fake adb in the working folder (where ADBPath points) that logs its calls:
/// one ready and one unauthorized phone; adb fails for "reverse" when FAIL is in the script.
/// </summary>
public sealed class AndroidProxyTests : IDisposable
{
    private readonly string calls = Path.GetFullPath("adb-calls.txt");

    private AndroidProxy WriteAdb(bool failReverse = false)
    {
        File.Delete(calls);
        FakeProgram.Write(AndroidProxy.ADBPath,
            $"echo \"$@\" >> '{calls}'\n" +
            "[ \"$1\" = devices ] && printf 'List of devices attached\\nphone-1\\tdevice\\nphone-2\\tunauthorized\\n\\n'\n" +
            (failReverse ? "[ \"$3\" = reverse ] && { echo 'error: closed' >&2; exit 1; }\n" : "") +
            "exit 0");
        return new AndroidProxy(new ProxyServiceHost());
    }

    public void Dispose()
    {
        File.Delete(calls);
        if (File.Exists(AndroidProxy.ADBPath))
            File.Delete(AndroidProxy.ADBPath);
    }

    [Fact]
    public async Task ReadyPhonesArePointedAtTheProxyAndBack()
    {
        AndroidProxy proxy = WriteAdb();

        Assert.True(await proxy.IsADBAvailableAsync());
        Assert.Equal(new[] { "phone-1" }, await proxy.ListDevicesAsync());
        string started = await proxy.StartAsync(8080);
        Assert.Equal(string.Empty, await proxy.UpdatePortAsync(8080));
        await proxy.StopAsync();

        Assert.False(started.StartsWith(StringTable.Get(928535566)));
        Assert.Equal(new[]
        {
            "version", "devices", "devices",
            "-s phone-1 reverse tcp:8080 tcp:8080",
            "-s phone-1 shell settings put global http_proxy 127.0.0.1:8080",
            "devices",
            "-s phone-1 shell settings put global http_proxy :0",
            "-s phone-1 reverse --remove-all",
        }, File.ReadAllLines(calls));
    }

    [Fact]
    public void RootCertificateIsThereBeforeTheProxyHasStarted()
    {
        AndroidProxy proxy = new AndroidProxy(new ProxyServiceHost());

        var root = proxy.GetInstalledCertificate();

        Assert.Equal(root.RawData, Convert.FromBase64String(proxy.GetCertificateBase64(root)));
    }

    [Fact]
    public async Task AdbFailureOrNoPhoneGivesTheErrorCaption()
    {
        AndroidProxy proxy = WriteAdb(failReverse: true);

        string failed = await proxy.StartAsync(8080);

        Assert.StartsWith(StringTable.Get(928535566), failed);
        Assert.Contains("error: closed", failed);
        Assert.DoesNotContain(File.ReadAllLines(calls), call => call.Contains("http_proxy"));
        File.Delete(AndroidProxy.ADBPath);
        Assert.StartsWith(StringTable.Get(928535566), await proxy.StartAsync(8080));
        Assert.False(await proxy.IsADBAvailableAsync());
    }
}
