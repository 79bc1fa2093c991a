// Stand-in for the missing core of the proxy library's server (ProxyServer): endpoints and their
// listeners and accept loops, the explicit endpoint's CONNECT with its "200 Connection established",
// TLS interception with SslStream offering http/1.1 only, the request loop, the events, the server
// connections and the system proxy. Written from the callers in src/ (ProxyServer.Request.cs,
// ProxyServer.TransparentAndSocks.cs, ProxyServer.Response.cs, CaptureViewModel); only what they use.
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class ProxyServer
{
    private readonly List<ProxyEndPoint> endPoints = new List<ProxyEndPoint>();
    private readonly IBufferPool bufferPool = new DefaultBufferPool();
    private readonly ServerConnectionFactory connectionFactory = new ServerConnectionFactory();
    private readonly CertificateManager certificateManager = new CertificateManager(new FileCertificateStore());
    // The system proxy settings it writes exist on Windows only.
    private readonly SystemProxyManager? systemProxyManager = PlatformDetector.IsWindows() ? new SystemProxyManager() : null;
    // Nothing in the program sets a request queue.
    private readonly object? requestQueue = null;
    private CancellationTokenSource? stopSource;
    private int serverConnectionCount;

    public event MulticastHandler<SessionEventArgs>? BeforeRequest;

    public event MulticastHandler<SessionEventArgs>? BeforeResponse;

    public event MulticastHandler<SessionEventArgs>? AfterResponse;

    public ErrorCallback? ErrorHandler { get; set; }

    /// <summary>Checks SOCKS credentials (session, user name, password); none is set, so SOCKS needs none.</summary>
    public Func<SessionEventArgs?, string?, string?, Task<bool>>? CredentialCheck { get; set; }

    public IReadOnlyList<ProxyEndPoint> GetEndPoints() => endPoints;

    public CertificateManager GetCertificateManager() => certificateManager;

    internal IBufferPool GetBufferPool() => bufferPool;

    internal ServerConnectionFactory GetConnectionFactory() => connectionFactory;

    /// <summary>Nothing in the program has the proxy answer "Expect: 100-continue" itself.</summary>
    internal bool IsContinueEnabled() => false;

    internal void UpdateServerConnectionCount(bool increment)
    {
        if (increment)
        {
            Interlocked.Increment(ref serverConnectionCount);
        }
        else
        {
            Interlocked.Decrement(ref serverConnectionCount);
        }
    }

    public bool IsRunning() => stopSource != null;

    public void AddEndPoint(ProxyEndPoint endPoint)
    {
        endPoints.Add(endPoint);
        if (IsRunning())
        {
            Listen(endPoint);
        }
    }

    public void RemoveEndPoint(ProxyEndPoint endPoint)
    {
        if (endPoints.Remove(endPoint))
        {
            endPoint.Listener?.Stop();
            endPoint.Listener = null;
        }
    }

    /// <summary>Makes sure the root certificate exists, then listens on every endpoint.</summary>
    public void Start()
    {
        if (IsRunning())
        {
            return;
        }
        certificateManager.EnsureRootCertificate();
        stopSource = new CancellationTokenSource();
        try
        {
            foreach (ProxyEndPoint endPoint in endPoints)
            {
                Listen(endPoint);
            }
        }
        catch
        {
            Stop();
            throw;
        }
    }

    /// <summary>Stops listening, ends the open sessions and puts the user's system proxy back.</summary>
    public void Stop()
    {
        if (stopSource == null)
        {
            return;
        }
        foreach (ProxyEndPoint endPoint in endPoints)
        {
            endPoint.Listener?.Stop();
            endPoint.Listener = null;
        }
        List<ExplicitEndPoint> systemProxies = endPoints.OfType<ExplicitEndPoint>().Where(e => e.IsSystemHttpProxy() || e.IsSystemHttpsProxy()).ToList();
        if (systemProxyManager != null && systemProxies.Count > 0)
        {
            systemProxyManager.RestoreOriginalSettings();
        }
        foreach (ExplicitEndPoint endPoint in systemProxies)
        {
            endPoint.SetSystemHttpProxy(false);
            endPoint.SetSystemHttpsProxy(false);
        }
        stopSource.Cancel();
        stopSource.Dispose();
        stopSource = null;
    }

    public void Dispose() => Stop();

    /// <summary>Points the Windows system proxy at the endpoint for the given protocols.</summary>
    public void SetAsSystemProxy(ExplicitEndPoint endPoint, ProxyProtocolType protocol)
    {
        if (systemProxyManager == null)
        {
            return;
        }
        IPAddress address = endPoint.IpAddress.Equals(IPAddress.Any) || endPoint.IpAddress.Equals(IPAddress.IPv6Any) ? IPAddress.Loopback : endPoint.IpAddress;
        systemProxyManager.SetProxy(address.ToString(), endPoint.Port, protocol);
        if ((protocol & ProxyProtocolType.Http) != 0)
        {
            endPoint.SetSystemHttpProxy(true);
        }
        if ((protocol & ProxyProtocolType.Https) != 0)
        {
            endPoint.SetSystemHttpsProxy(true);
        }
    }

    private void Listen(ProxyEndPoint endPoint)
    {
        TcpListener listener = new TcpListener(endPoint.IpAddress, endPoint.Port);
        listener.Start();
        endPoint.Listener = listener;
        endPoint.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = AcceptAsync(endPoint, listener, stopSource!.Token);
    }

    private async Task AcceptAsync(ProxyEndPoint endPoint, TcpListener listener, CancellationToken stopToken)
    {
        while (!stopToken.IsCancellationRequested)
        {
            Socket socket;
            try
            {
                socket = await listener.AcceptSocketAsync(stopToken);
            }
            catch (Exception)
            {
                // The listener was stopped.
                return;
            }
            _ = Task.Run(() => HandleClientAsync(endPoint, socket, stopToken));
        }
    }

    private async Task HandleClientAsync(ProxyEndPoint endPoint, Socket socket, CancellationToken stopToken)
    {
        using TcpClientConnection client = new TcpClientConnection(this, socket);
        try
        {
            switch (endPoint)
            {
                case ExplicitEndPoint explicitEndPoint:
                    await HandleExplicitClientAsync(explicitEndPoint, client, stopToken);
                    break;
                case TransparentEndPoint transparentEndPoint:
                    await HandleTransparentClientAsync(transparentEndPoint, client);
                    break;
                case SocksEndPoint socksEndPoint:
                    await HandleSocksClientAsync(socksEndPoint, client);
                    break;
            }
        }
        catch (Exception ex)
        {
            ErrorHandler?.Invoke(ex);
        }
    }

    /// <summary>
    /// A client that names its targets: plain requests, or CONNECT, answered with "200 Connection
    /// established"; a tunnel that then starts a TLS handshake is intercepted.
    /// </summary>
    private async Task HandleExplicitClientAsync(ExplicitEndPoint endPoint, TcpClientConnection client, CancellationToken stopToken)
    {
        using CancellationTokenSource cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(stopToken);
        CancellationToken token = cancellationSource.Token;
        HttpClientStream clientStream = new HttpClientStream(this, client, client.GetStream(), bufferPool, token);
        TunnelConnectSessionEventArgs? connectArgs = null;
        string? authority = null;
        bool isHttps = false;
        if (await HttpParsingHelpers.ReadMethodAsync(clientStream, bufferPool, token) == KnownMethod.Connect)
        {
            RequestLine line = await clientStream.ReadRequestLineAsync(token);
            ConnectRequest connect = new ConnectRequest();
            connect.SetMethod(line.GetMethod()!);
            connect.SetPath(line.GetRequestUri());
            connect.SetHttpVersion(line.Version);
            await HeaderParser.ReadHeadersAsync(clientStream, connect.Headers(), token);
            connectArgs = new TunnelConnectSessionEventArgs(this, endPoint, connect, clientStream, cancellationSource);
            await endPoint.RaiseBeforeTunnelConnectRequestAsync(this, connectArgs, ErrorHandler);

            HttpResponse established = new HttpResponse { StatusCode = 200 };
            established.SetStatusDescription("Connection established");
            established.SetHttpVersion(line.Version);
            await clientStream.WriteResponseAsync(established, token);

            authority = connect.GetPathText();
            bool isClientHello = await TlsHelloReader.ReadClientHelloAsync(clientStream, bufferPool, token) != null;
            await endPoint.RaiseBeforeTunnelConnectResponseAsync(this, connectArgs, ErrorHandler, isClientHello);
            if (isClientHello)
            {
                string host = new Uri(Uri.UriSchemeHttps + Uri.SchemeDelimiter + authority).DnsSafeHost;
                clientStream = await AuthenticateClientAsync(client, clientStream, host, token);
                isHttps = true;
            }
        }
        await HandleRequestsAsync(endPoint, clientStream, cancellationSource, connectArgs, isHttps, authority);
    }

    /// <summary>
    /// Continues a transparent or SOCKS client: a TLS handshake is intercepted under the name the
    /// client asks for (SNI), or else the address it connected to.
    /// </summary>
    private async Task ConnectRelayAsync(TransparentEndPointBase endPoint, TcpClientConnection client, int port, CancellationTokenSource cancellationSource, CancellationToken token)
    {
        HttpClientStream clientStream = new HttpClientStream(this, client, client.GetStream(), bufferPool, token);
        ClientHelloInfo? hello = await TlsHelloReader.ReadClientHelloAsync(clientStream, bufferPool, token);
        string host = hello?.GetServerName() ?? ((IPEndPoint)client.LocalEndPoint!).Address.ToString();
        if (hello != null)
        {
            clientStream = await AuthenticateClientAsync(client, clientStream, host, token);
        }
        await HandleRequestsAsync(endPoint, clientStream, cancellationSource, null, hello != null, host + ":" + port);
    }

    /// <summary>Completes the client's TLS handshake with a certificate for host made by the root certificate.</summary>
    private async Task<HttpClientStream> AuthenticateClientAsync(TcpClientConnection client, HttpClientStream clientStream, string host, CancellationToken token)
    {
        X509Certificate2 certificate = certificateManager.GetCertificate(HttpParsingHelpers.NormalizeHostName(host, false));
        SslStream sslStream = new SslStream(clientStream, false);
        await sslStream.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
        {
            ServerCertificate = certificate,
            ApplicationProtocols = new List<SslApplicationProtocol> { SslApplicationProtocol.Http11 },
            ClientCertificateRequired = false,
        }, token);
        client.SetNegotiatedProtocol(sslStream.NegotiatedApplicationProtocol);
        return new HttpClientStream(this, client, sslStream, bufferPool, token);
    }

    /// <summary>
    /// Reads requests from the client one after another while the connection can be kept. A request
    /// without a full URL is completed from the tunnel's target, else from its Host header.
    /// </summary>
    private async Task HandleRequestsAsync(ProxyEndPoint endPoint, HttpClientStream clientStream, CancellationTokenSource cancellationSource, TunnelConnectSessionEventArgs? connectArgs, bool isHttps, string? defaultAuthority)
    {
        CancellationToken token = cancellationSource.Token;
        ConnectRequest? connect = connectArgs?.GetExchange().ConnectRequest;
        while (true)
        {
            RequestLine line = await clientStream.ReadRequestLineAsync(token);
            if (line.GetMethod() == null)
            {
                return;
            }
            HttpRequest request = new HttpRequest();
            request.SetMethod(line.GetMethod()!);
            request.SetPath(line.GetRequestUri());
            request.SetHttpVersion(line.Version);
            request.SetSecure(isHttps);
            await HeaderParser.ReadHeadersAsync(clientStream, request.Headers(), token);
            request.SetAuthority(connect != null ? defaultAuthority : request.Headers().FindFirst("Host")?.Value ?? defaultAuthority);

            using SessionEventArgs session = new SessionEventArgs(this, endPoint, clientStream, connect, request, cancellationSource);
            bool keepAlive;
            try
            {
                keepAlive = await HandleExchangeAsync(session, clientStream, token);
            }
            finally
            {
                if (session.GetExchange().HasConnection())
                {
                    await connectionFactory.ReleaseAsync(session.GetExchange().GetConnection(), true);
                }
            }
            if (!keepAlive)
            {
                return;
            }
        }
    }

    /// <summary>One request: the before-request event, then an answer of a handler's own or the server's.</summary>
    private async Task<bool> HandleExchangeAsync(SessionEventArgs session, HttpClientStream clientStream, CancellationToken token)
    {
        HttpRequest request = session.GetExchange().GetRequest();
        if (BeforeRequest != null)
        {
            await RequestDispatcher.InvokeAsync(BeforeRequest, this, session, ErrorHandler);
        }
        HttpResponse response = session.GetExchange().GetResponse();
        if (!response.IsTransferred() && IsOwnAddress(request.GetUri()))
        {
            // Sent on, a request to the proxy's own address would come back to it without end.
            NamedItemCollection headers = new NamedItemCollection();
            headers.Add(new HttpHeader("Content-Length", "0"));
            session.SendResponse(HttpStatusCode.NotFound, Array.Empty<byte>(), headers, false);
            response = session.GetExchange().GetResponse();
        }
        if (response.IsTransferred())
        {
            // A handler, or the check above, answered; the request body is not sent on and the connection ends after.
            await session.SyphonOutBodyAsync(true, token);
            await HandleResponseAsync(session);
            await RaiseAfterResponseAsync(session);
            return false;
        }

        request.SetTransferred(true);
        await HandleSessionRequestAsync(session, null, session.GetClientConnection().GetNegotiatedProtocol(), token, session.cancellationSource);
        if (request.IsWebSocketUpgrade())
        {
            return false;
        }

        response = session.GetExchange().GetResponse();
        long length = BodyFraming.GetResponseLength(response, request.GetMethod());
        if (!response.IsBodyReceived() && !response.IsBodyRead())
        {
            // HandleResponseAsync relays a body only when the response says it has one, which it
            // reads from hidden header names; here the body is relayed as the protocol delimits it.
            await session.GetExchange().GetConnection().GetStream().CopyBodyAsync(response, false, clientStream, ReconnectMode.None, false, session, token);
            response.SetBodyReceived(true);
        }
        await RaiseAfterResponseAsync(session);
        return length != BodyFraming.UntilClose && !response.IsBodyRead() && !BodyFraming.AsksToClose(request) && !BodyFraming.AsksToClose(response);
    }

    /// <summary>Whether a URL names an endpoint of this proxy: its port at an address of this machine.</summary>
    private bool IsOwnAddress(Uri uri)
    {
        if (!endPoints.Any(endPoint => endPoint.Port == uri.Port))
        {
            return false;
        }
        if (uri.IsLoopback || string.Equals(uri.DnsSafeHost, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        return IPAddress.TryParse(uri.DnsSafeHost, out IPAddress? address)
            && NetworkInterface.GetAllNetworkInterfaces().Any(i => i.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(address)));
    }

    /// <summary>Sends the request through the state machine in ProxyServer.Request.cs.</summary>
    internal Task HandleSessionRequestAsync(SessionEventArgs session)
    {
        SendStateMachine machine = new SendStateMachine
        {
            State = -1,
            Builder = AsyncTaskMethodBuilder.Create(),
            Session = session,
            Server = this,
        };
        machine.Builder.Start(ref machine);
        return machine.Builder.Task;
    }

    /// <summary>Connects to the server (unless a connection is given) and runs the exchange on it.</summary>
    internal async Task<RetryResult> HandleSessionRequestAsync(SessionEventArgs session, TcpServerConnection? serverConnection, SslApplicationProtocol protocol, CancellationToken token, CancellationTokenSource tokenSource)
    {
        ConnectionAttempt attempt = new ConnectionAttempt
        {
            Owner = this,
            Session = session,
            Protocol = protocol == default ? null : new List<SslApplicationProtocol> { protocol },
            NoCache = false,
            Token = token,
            TokenSource = tokenSource,
        };
        TcpServerConnection connection = serverConnection ?? await attempt.Connect();
        await attempt.ProcessResponseAsync(connection);
        return new RetryResult(connection);
    }

    private async Task RaiseBeforeResponseAsync(SessionEventArgs session)
    {
        if (BeforeResponse != null)
        {
            await RequestDispatcher.InvokeAsync(BeforeResponse, this, session, ErrorHandler);
        }
    }

    /// <summary>Passes a WebSocket upgrade on, then relays both directions as they are.</summary>
    private async Task HandleWebSocketAsync(SessionEventArgs session, HttpClientStream clientStream, TcpServerConnection serverConnection, CancellationTokenSource tokenSource, CancellationToken token)
    {
        HttpClientHandle exchange = session.GetExchange();
        await exchange.SendRequestAsync(false, session.IsTransparent(), token);
        await exchange.ReceiveResponseAsync(token);
        await RaiseBeforeResponseAsync(session);
        HttpResponse response = exchange.GetResponse();
        await clientStream.WriteResponseAsync(response, token);
        if (response.StatusCode == (int)HttpStatusCode.SwitchingProtocols)
        {
            await StreamRelay.CopyStreamsAsync(clientStream, serverConnection.GetStream(), bufferPool, null, null, tokenSource, ErrorHandler);
        }
    }

    /// <summary>
    /// Windows authentication against the server (SSPI) is not part of the stand-in; nothing in the
    /// program turns it on, and a 401 goes to the client as it came.
    /// </summary>
    private Task HandleUnauthorizedAsync(SessionEventArgs session) => Task.CompletedTask;

    private sealed partial class ConnectionAttempt
    {
        internal ProxyServer Owner = null!;
        internal SessionEventArgs Session = null!;
        internal List<SslApplicationProtocol>? Protocol;
        internal bool NoCache;
        internal CancellationToken Token;
        internal CancellationTokenSource TokenSource = null!;
    }
}

internal sealed class RetryResult
{
    private readonly TcpServerConnection? latestConnection;

    internal RetryResult(TcpServerConnection? latestConnection)
    {
        this.latestConnection = latestConnection;
    }

    internal TcpServerConnection? GetLatestConnection() => latestConnection;
}

/// <summary>Opens a new connection to the server of each request; connections are not pooled.</summary>
internal sealed class ServerConnectionFactory
{
    internal async Task<TcpServerConnection> GetServerConnectionAsync(ProxyServer server, SessionEventArgs session, bool isConnect, List<SslApplicationProtocol>? protocols, bool noCache, CancellationToken token)
    {
        HttpRequest request = session.GetExchange().GetRequest();
        Uri uri = request.GetUri();
        bool secure = uri.Scheme == Uri.UriSchemeHttps;
        Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
        try
        {
            await socket.ConnectAsync(uri.DnsSafeHost, uri.Port, token);
            System.IO.Stream stream = new NetworkStream(socket, true);
            SslApplicationProtocol negotiated = default;
            if (secure)
            {
                SslStream sslStream = new SslStream(stream, false);
                await sslStream.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
                {
                    TargetHost = uri.DnsSafeHost,
                    ApplicationProtocols = protocols ?? new List<SslApplicationProtocol> { SslApplicationProtocol.Http11 },
                }, token);
                negotiated = sslStream.NegotiatedApplicationProtocol;
                stream = sslStream;
            }
            HttpServerStream handler = new HttpServerStream(server, stream, server.GetBufferPool(), token);
            return new TcpServerConnection(server, socket, handler, uri.DnsSafeHost, uri.Port, secure, negotiated, request.GetHttpVersion(), null, socket.RemoteEndPoint as IPEndPoint, uri.Authority);
        }
        catch
        {
            socket.Dispose();
            throw;
        }
    }

    internal Task ReleaseAsync(TcpServerConnection connection, bool close)
    {
        connection.Dispose();
        return Task.CompletedTask;
    }
}
