// Stand-in for the proxy library's Windows system-proxy types, which the build lacks: the protocol
// flags, one "protocol=host:port" entry of the WinINet proxy list, the saved settings, and the
// WinINet/user32 calls. Written from the callers in src/SystemProxyManager.cs; only what it uses.
#nullable enable
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[Flags]
public enum ProxyProtocolType
{
    None = 0,
    Http = 1,
    Https = 2,
    AllHttp = Http | Https,
}

internal sealed class HttpSystemProxyValue
{
    private readonly string host;
    private readonly int port;
    private readonly ProxyProtocolType protocol;

    internal HttpSystemProxyValue(string host, int port, ProxyProtocolType protocol)
    {
        this.host = host;
        this.port = port;
        this.protocol = protocol;
    }

    internal ProxyProtocolType GetProtocol() => protocol;

    /// <summary>As WinINet writes it: "http=host:port", "https=host:port", or "host:port" for every protocol.</summary>
    public override string ToString()
    {
        string address = host + ":" + port;
        return protocol switch
        {
            ProxyProtocolType.Http => "http=" + address,
            ProxyProtocolType.Https => "https=" + address,
            _ => address,
        };
    }
}

/// <summary>The user's proxy settings as read before the first change.</summary>
internal sealed class ProxyConfig
{
    private readonly string? pacUrl;
    private readonly int? enabled;
    private readonly string? proxyServers;
    private readonly string? bypassList;

    internal ProxyConfig(bool? autoDetect, string? pacUrl, int? enabled, string? proxyServers, string? bypassList)
    {
        this.pacUrl = pacUrl;
        this.enabled = enabled;
        this.proxyServers = proxyServers;
        this.bypassList = bypassList;
    }

    internal string? GetPacUrl() => pacUrl;

    /// <summary>The proxy-enabled flag as stored.</summary>
    internal int? GetProxyEnabled() => enabled;

    internal string? GetProxyServers() => proxyServers;

    internal string? GetBypassList() => bypassList;

    /// <summary>Splits a WinINet proxy list ("http=a:80;https=b:443" or "a:80"); entries it cannot read are left out.</summary>
    internal static List<HttpSystemProxyValue> ParseServers(string? value)
    {
        List<HttpSystemProxyValue> entries = new List<HttpSystemProxyValue>();
        foreach (string item in (value ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            ProxyProtocolType protocol = ProxyProtocolType.AllHttp;
            string address = item;
            int equals = item.IndexOf('=');
            if (equals >= 0)
            {
                string name = item.Substring(0, equals);
                protocol = name.Equals("http", StringComparison.OrdinalIgnoreCase) ? ProxyProtocolType.Http
                    : name.Equals("https", StringComparison.OrdinalIgnoreCase) ? ProxyProtocolType.Https
                    : ProxyProtocolType.None;
                address = item.Substring(equals + 1);
            }
            int colon = address.LastIndexOf(':');
            if (protocol != ProxyProtocolType.None && colon > 0 && int.TryParse(address.AsSpan(colon + 1), out int port))
            {
                entries.Add(new HttpSystemProxyValue(address.Substring(0, colon), port, protocol));
            }
        }
        return entries;
    }
}

internal static class NativeMethods
{
    [DllImport("wininet.dll", SetLastError = true)]
    internal static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

    [DllImport("user32.dll")]
    internal static extern int GetSystemMetrics(int nIndex);
}
