/*
 * Per-connection record of the upstream target: the address it was created with, a host, port and
 * secure flag that can be changed, and the token source used to cancel its work.
 */
using System;
using System.Diagnostics;
using System.Threading;

internal sealed class ServerConnection : ProxyEventArgsBase
{
    /// <summary>
    /// Supplied by the creator and shared with it; Cancel signals this source, which affects every
    /// token taken from it.
    /// </summary>
    internal readonly CancellationTokenSource m_cts;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly String m_originalAddress;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string? m_host;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool m_secure = true;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int m_port = 443;

    /// <summary>
    /// The host starts as the full address passed in, while the port stays 443 and secure stays
    /// true until a setter changes them; the original address never changes after this.
    /// </summary>
    internal ServerConnection(ProxyServer server, TcpClientConnection state, CancellationTokenSource cts, string address) : base(server, state)
    {
        m_cts = cts;
        m_originalAddress = address;
        SetHost(address);
    }

    public string GetOriginalAddress()
    {
        return m_originalAddress;
    }

    public bool IsSecure()
    {
        return m_secure;
    }

    public void SetSecure(bool secure)
    {
        m_secure = secure;
    }

    public string? GetHost()
    {
        return m_host;
    }

    public void SetHost(string host)
    {
        m_host = host;
    }

    public int GetPort()
    {
        return m_port;
    }

    public void SetPort(int port)
    {
        m_port = port;
    }

    public void Cancel()
    {
        m_cts.Cancel();
    }
}
