/*
 * Carries the per-session state of a proxy exchange: the client stream and its connection, the
 * HTTP exchange with its optional server connection, the endpoint the client came through,
 * upstream proxy choices, a timeline and the last error. The constructor takes the buffer pool and
 * error handler from the server and keeps the caller's cancellation source. Traffic notifications
 * arrive through OnDataReceived and OnDataSent and fire the public events, and handler exceptions
 * go to RaiseError. Dispose runs ReleaseResources once, which clears the events and the error, and
 * on the explicit path also clears the upstream proxy and resets the exchange.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;

#nullable enable

/// <summary>
/// Base for proxy sessions. It exposes client and server connection details, raises traffic events, and
/// routes handler failures to an optional error callback instead of throwing.
/// </summary>
public abstract class SessionEventArgsBase : ProxyEventArgsBase, IDisposable
{
        protected readonly IBufferPool bufferPool;

        internal readonly CancellationTokenSource cancellationSource;

        protected readonly ErrorCallback? errorCallback;

        private bool disposed;

        private bool winAuthEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly HttpClientStream clientStream;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, DateTime> timeLine;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly HttpClientHandle exchange;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IExternalProxy? customUpstreamProxy;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IExternalProxy? upstreamProxyUsed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ProxyEndPoint endPoint;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Exception? lastError;

    private protected SessionEventArgsBase(ProxyServer server, ProxyEndPoint endPoint, HttpClientStream clientStream, ConnectRequest? connectRequest, HttpRequest request, CancellationTokenSource cancellationSource) : base(server, clientStream.GetConnection())
    {
        bufferPool = server.GetBufferPool();
        errorCallback = server.ErrorHandler;
        // The source belongs to the caller; Cancel triggers it, and ReleaseResources leaves it
        // undisposed.
        this.cancellationSource = cancellationSource;
        this.clientStream = clientStream;
        // Starts empty; GetTimeLine hands out this same instance, so entries added by callers stay
        // on the session.
        timeLine = new Dictionary<string, DateTime>();
        // Nothing reads the client's process id, so it is not looked up.
        exchange = new HttpClientHandle(connectRequest, request, new Lazy<int>(() => -1));
        this.endPoint = endPoint;
    }

    private static bool IsSupportedPlatform()
    {
        return PlatformDetector.IsWindows();
    }

    internal TcpServerConnection GetServerConnection()
    {
        return GetExchange().GetConnection();
    }

    internal TcpClientConnection GetClientConnection()
    {
        return GetClientStream().GetConnection();
    }

    internal HttpClientStream GetClientStream()
    {
        return clientStream;
    }

    public Guid GetClientConnectionId()
    {
        return GetClientConnection().Id;
    }

    public Guid GetServerConnectionId()
    {
        // When the exchange has no server connection, Guid.Empty is returned rather than reading
        // one.
        if (GetExchange().HasConnection())
        {
            return GetServerConnection().Id;
        }

        return Guid.Empty;
    }

    public Dictionary<string, DateTime> GetTimeLine()
    {
        return timeLine;
    }

    public object? UserData
    {
        get
        {
            // Kept on the exchange rather than in this object.
            return GetExchange().UserData;
        }

        set
        {
            GetExchange().UserData = value;
        }
    }

    public bool IsWinAuthEnabled()
    {
        return winAuthEnabled;
    }

    public void SetWinAuthEnabled(bool value)
    {
        // Only turning Windows authentication on is platform-checked; turning it off is always allowed,
        // on any platform.
        if (value && !IsSupportedPlatform())
        {
            throw new Exception(StringTable.las(928634893));
        }

        winAuthEnabled = value;
    }

    public bool IsHttps()
    {
        return GetExchange().GetRequest().IsSecure();
    }

    public IPEndPoint? GetLocalEndPoint()
    {
        // A null endpoint gives null; an endpoint that is not an IPEndPoint makes this cast throw
        // InvalidCastException.
        return (IPEndPoint?)GetClientConnection().LocalEndPoint;
    }

    public IPEndPoint? GetRemoteEndPoint()
    {
        return (IPEndPoint?)GetClientConnection().RemoteEndPoint;
    }

    public IPEndPoint? GetPeerEndPoint()
    {
        return GetRemoteEndPoint();
    }

    public HttpClientHandle GetExchange()
    {
        return exchange;
    }

    public HttpClientHandle GetContextAccess()
    {
        return GetExchange();
    }

    /// <summary>
    /// Any caller can write this property, unlike UpstreamProxyUsed, which only code in this
    /// assembly can set.
    /// </summary>
    public IExternalProxy? CustomUpstreamProxy
    {
        get
        {
            return customUpstreamProxy;
        }

        set
        {
            customUpstreamProxy = value;
        }
    }

    public IExternalProxy? UpstreamProxyUsed
    {
        get
        {
            return upstreamProxyUsed;
        }

        internal set
        {
            upstreamProxyUsed = value;
        }
    }

    public ProxyEndPoint GetEndPoint()
    {
        return endPoint;
    }

    public ProxyEndPoint GetEndPointOrDefault()
    {
        return GetEndPoint();
    }

    public bool IsTransparent()
    {
        // Decided by the endpoint's runtime type, so subclasses of TransparentEndPoint also count.
        return GetEndPoint() is TransparentEndPoint;
    }

    public bool IsSocks()
    {
        return GetEndPoint() is SocksEndPoint;
    }

    public Exception? LastError
    {
        get
        {
            return lastError;
        }

        internal set
        {
            lastError = value;
        }
    }

        public void Dispose()
    {
        ReleaseResources(disposing: true);
        // GC.SuppressFinalize runs after cleanup, so the runtime will not also finalize this
        // object.
        GC.SuppressFinalize(this);
    }

    protected void RaiseError(Exception exception)
    {
        errorCallback?.Invoke(exception);
    }

        protected virtual void ReleaseResources(bool disposing)
    {
        // The disposed flag makes every Dispose call after the first do nothing.
        if (disposed)
        {
            return;
        }

        // The upstream proxy used and the exchange are touched only on the explicit Dispose path, not from a
        // finalizer.
        if (disposing)
        {
            UpstreamProxyUsed = null;
            GetExchange().Reset();
        }

        // Once the events are cleared, later OnDataReceived or OnDataSent calls notify no one.
        DataReceived = null;
        DataSent = null;
        LastError = null;
        disposed = true;
    }

        public event EventHandler<DataEventArgs>? DataReceived;

        public event EventHandler<DataEventArgs>? DataSent;

        internal void OnDataReceived(byte[] buffer, int offset, int count)
    {
        try
        {
            // A handler that throws does not break the data path: its exception becomes the inner
            // exception of one with a fixed message, which is passed to the error callback, and it
            // is dropped when the server has no error handler.
            DataReceived?.Invoke(this, new DataEventArgs(buffer, offset, count));
        }
        catch (Exception ex)
        {
            RaiseError(new Exception(StringTable.las(928635261), ex));
        }
    }

        internal void OnDataSent(byte[] buffer, int offset, int count)
    {
        try
        {
            DataSent?.Invoke(this, new DataEventArgs(buffer, offset, count));
        }
        catch (Exception ex)
        {
            // Wrapped the same way, and with the same message, as on the receive path.
            RaiseError(new Exception(StringTable.las(928635261), ex));
        }
    }

    public void Cancel()
    {
        cancellationSource.Cancel();
    }
}
