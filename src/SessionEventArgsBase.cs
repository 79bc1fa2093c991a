using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;

#nullable enable

/// <summary>
/// Base for socket connections. It exposes peer and session details, raises traffic events, and
/// routes handler failures to an optional error callback instead of throwing.
/// </summary>
public abstract class SessionEventArgsBase : ProxyEventArgsBase, IDisposable
{
        protected readonly IBufferPool transport;

        internal readonly CancellationTokenSource cancellationSource;

        protected readonly ErrorCallback? errorCallback;

        private bool disposed;

        private bool connected;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly HttpClientStream peerRegistry;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Dictionary<string, DateTime> lastSeenTimes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly HttpClientHandle context;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IExternalProxy? configuration;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IExternalProxy? credentials;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ProxyEndPoint state;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Exception? lastError;

    private protected SessionEventArgsBase(ProxyServer server, ProxyEndPoint state, HttpClientStream peerRegistry, ConnectRequest? target, HttpRequest request, CancellationTokenSource cancellationSource) : base(server, peerRegistry.GetConnectionInfo())
    {
        transport = server.GetBufferPool();
        errorCallback = server.ErrorHandler;
        this.cancellationSource = cancellationSource;
        this.peerRegistry = peerRegistry;
        lastSeenTimes = new Dictionary<string, DateTime>();
        // Nothing reads the client's process id, so it is not looked up.
        context = new HttpClientHandle(target, request, new Lazy<int>(() => -1));
        this.state = state;
    }

    private static bool IsSupportedPlatform()
    {
        return PlatformDetector.IsWindows();
    }

    internal TcpServerConnection GetSessionInfo()
    {
        return GetContext().GetContext();
    }

    internal TcpClientConnection GetPeer()
    {
        return GetPeerRegistry().GetConnectionInfo();
    }

    internal HttpClientStream GetPeerRegistry()
    {
        return peerRegistry;
    }

    public Guid GetPeerId()
    {
        return GetPeer().Id;
    }

    public Guid GetSessionId()
    {
        // When the context reports no session, Guid.Empty is returned rather than reading session
        // info.
        if (GetContext().HasContext())
        {
            return GetSessionInfo().Id;
        }

        return Guid.Empty;
    }

    public Dictionary<string, DateTime> GetLastSeenTimes()
    {
        return lastSeenTimes;
    }

    public object? UserData
    {
        get
        {
            return GetContext().UserData;
        }

        set
        {
            GetContext().UserData = value;
        }
    }

    public bool IsConnected()
    {
        return connected;
    }

    public void SetConnected(bool value)
    {
        // Only switching to connected is platform-checked; clearing the flag is always allowed, so
        // a connection can still be marked down anywhere.
        if (value && !IsSupportedPlatform())
        {
            throw new Exception(StringTable.las(928634893));
        }

        connected = value;
    }

    public bool IsReady()
    {
        return GetContext().GetSettings().IsSecure();
    }

    public IPEndPoint? GetLocalEndPoint()
    {
        return (IPEndPoint?)GetPeer().LocalEndPoint;
    }

    public IPEndPoint? GetRemoteEndPoint()
    {
        return (IPEndPoint?)GetPeer().RemoteEndPoint;
    }

    /// <summary>
    /// Same as the remote endpoint; kept as a separate name for callers.
    /// </summary>
    public IPEndPoint? GetPeerEndPoint()
    {
        return GetRemoteEndPoint();
    }

    public HttpClientHandle GetContext()
    {
        return context;
    }

    public HttpClientHandle GetContextAccess()
    {
        return GetContext();
    }

    public IExternalProxy? Configuration
    {
        get
        {
            return configuration;
        }

        set
        {
            configuration = value;
        }
    }

    public IExternalProxy? Credentials
    {
        get
        {
            return credentials;
        }

        internal set
        {
            credentials = value;
        }
    }

    public ProxyEndPoint GetState()
    {
        return state;
    }

    public ProxyEndPoint GetStateOrDefault()
    {
        return GetState();
    }

    public bool IsTransparent()
    {
        return GetState() is TransparentEndPoint;
    }

    public bool IsSocks()
    {
        return GetState() is SocksEndPoint;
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

        /// <summary>
        /// Releases managed resources and suppresses finalization; ReleaseResources makes repeated
        /// calls no-ops.
        /// </summary>
        public void Dispose()
    {
        ReleaseResources(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected void RaiseError(Exception exception)
    {
        errorCallback?.Invoke(exception);
    }

        protected virtual void ReleaseResources(bool disposing)
    {
        // The disposed flag makes a second call return without touching the context again.
        if (disposed)
        {
            return;
        }

        // Credentials and the context are touched only on the explicit Dispose path, not from a
        // finalizer.
        if (disposing)
        {
            Credentials = null;
            GetContext().Reset();
        }

        // Event subscribers and the last error are dropped on every path, so no handler outlives
        // the connection.
        DataReceived = null;
        DataSent = null;
        LastError = null;
        disposed = true;
    }

        public event EventHandler<DataEventArgs>? DataReceived;

        public event EventHandler<DataEventArgs>? DataSent;

        internal void OnDataReceived(byte[] buffer, int offset, int count)
    {
        // A throwing subscriber must not break the I/O path; its exception is wrapped and passed
        // to the error callback, or dropped if none is set.
        try
        {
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
            RaiseError(new Exception(StringTable.las(928635261), ex));
        }
    }

    public void Cancel()
    {
        cancellationSource.Cancel();
    }
}
