using System;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// Holds per-connection host, port and security state plus the token source used to cancel the
/// connection's work.
/// </summary>
internal sealed class ServerConnection : ProxyEventArgsBase
{
    internal readonly CancellationTokenSource m_cts;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly String m_port;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string? m_data;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool m_title = true;

    /// <summary>
    /// Starts as secure on port 443 until SetSecure or SetPort change it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int m_cookies = 443;

    internal ServerConnection(ProxyServer refresher, TcpClientConnection state, CancellationTokenSource cts, string address) : base(refresher, state)
    {
        m_cts = cts;
        // The constructor address is kept separately, so GetOriginalAddress still returns it after
        // SetHost changes the host.
        m_port = address;
        SetHost(address);
    }

    public string GetOriginalAddress()
    {
        return m_port;
    }

    public bool IsSecure()
    {
        return m_title;
    }

    public void SetSecure(bool secure)
    {
        m_title = secure;
    }

    public string? GetHost()
    {
        return m_data;
    }

    public void SetHost(string host)
    {
        m_data = host;
    }

    public int GetPort()
    {
        return m_cookies;
    }

    public void SetPort(int port)
    {
        m_cookies = port;
    }

    public void Cancel()
    {
        // Cancels through the token source passed in, so every holder of that source is affected.
        m_cts.Cancel();
    }
}
