#nullable enable

using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// An outbound connection with its socket, stream and negotiated settings.
/// </summary>
internal sealed class TcpServerConnection : IDisposable
{
    private bool disposed;
    /// <summary>
    /// Counts this connection from when it is built until after disposal.
    /// </summary>
    private readonly ProxyServer server;
    private IExternalProxy? upstreamProxy;
    private string host;
    private int port;
    private bool secure;
    private SslApplicationProtocol alpnProtocol;
    private IPEndPoint? remoteEndPoint;
    private readonly Socket socket;
    private readonly HttpServerStream stream;
    private DateTime createdUtc;
    private string name;
    private bool closing;
    /// <summary>
    /// Fixed for the lifetime of the instance.
    /// </summary>
    private readonly Guid id = Guid.NewGuid();
    /// <summary>
    /// Replaced by the constructor argument.
    /// </summary>
    private Version protocolVersion = HttpHeader.GetVersion11();

    internal TcpServerConnection(ProxyServer server, Socket socket, HttpServerStream stream, string host, int port, bool secure, SslApplicationProtocol alpnProtocol, Version protocolVersion, IExternalProxy? upstreamProxy, IPEndPoint? remoteEndPoint, string name)
    {
        this.socket = socket;
        SetCreatedUtc(DateTime.UtcNow);
        this.server = server;
        // The server counts this connection until the delayed cleanup in DisposeCore runs.
        GetServer().UpdateServerConnectionCount(true);
        this.stream = stream;
        SetHost(host);
        SetPort(port);
        SetSecure(secure);
        SetAlpnProtocol(alpnProtocol);
        SetProtocolVersion(protocolVersion);
        UpstreamProxy = upstreamProxy;
        RemoteEndPoint = remoteEndPoint;
        SetName(name);
    }

    public Guid Id => id;

    private ProxyServer GetServer() => server;

    internal bool IsConnected() => GetStream().IsAlive();

    internal IExternalProxy? UpstreamProxy
    {
        get => upstreamProxy;
        set => upstreamProxy = value;
    }

    internal string GetHost() => host;

    internal void SetHost(string value)
    {
        host = value;
    }

    internal int GetPort() => port;

    internal void SetPort(int value)
    {
        port = value;
    }

    internal bool GetSecure() => secure;

    internal void SetSecure(bool value)
    {
        secure = value;
    }

    internal SslApplicationProtocol GetAlpnProtocol() => alpnProtocol;

    internal void SetAlpnProtocol(SslApplicationProtocol value)
    {
        alpnProtocol = value;
    }

    internal IPEndPoint? RemoteEndPoint
    {
        get => remoteEndPoint;
        set => remoteEndPoint = value;
    }

    internal Version GetProtocolVersion() => protocolVersion;

    internal void SetProtocolVersion(Version value)
    {
        protocolVersion = value;
    }

    internal Socket GetSocket() => socket;

    internal HttpServerStream GetStream() => stream;

    internal DateTime GetCreatedUtc() => createdUtc;

    internal void SetCreatedUtc(DateTime value)
    {
        createdUtc = value;
    }

    internal string GetName() => name;

    internal void SetName(string value)
    {
        name = value;
    }

    internal bool GetClosing() => closing;

    internal void SetClosing(bool value)
    {
        closing = value;
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeat calls return at once. The flag is set before the background cleanup runs, so a second
    /// call never schedules a second cleanup.
    /// </summary>
    protected void DisposeCore(bool disposing)
    {
        if (disposed)
            return;

        // Cleanup runs one second later on a thread-pool thread, so the stream and socket are
        // still open when Dispose returns.
        Task.Run(async () =>
        {
            await Task.Delay(1000);
            GetServer().UpdateServerConnectionCount(false);
            // When disposing is false, the server stops counting it but the stream and socket are
            // left untouched.
            if (disposing)
            {
                GetStream().Dispose();
                // Errors from closing the socket are ignored, so they cannot escape the background
                // task.
                try
                {
                    GetSocket().Close();
                }
                catch
                {
                }
            }
        });
        disposed = true;
    }
}
