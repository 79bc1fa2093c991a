// Stand-in for the proxy library's session and endpoint types, which the build lacks: the
// per-request session (SessionEventArgs) and the CONNECT session (TunnelConnectSessionEventArgs) over SessionEventArgsBase,
// the client connection, the endpoints, the async event type and its invoker, and the missing
// members of HttpClientHandle. Written from the callers in src/; only the members they use.
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

public delegate Task MulticastHandler<in T>(object sender, T e);

internal static class RequestDispatcher
{
    /// <summary>Awaits each handler in turn; a handler's failure goes to errorCallback and the rest still run.</summary>
    internal static async Task InvokeAsync<T>(MulticastHandler<T> handler, object sender, T args, ErrorCallback? errorCallback)
    {
        foreach (MulticastHandler<T> single in handler.GetInvocationList())
        {
            try
            {
                await single(sender, args);
            }
            catch (Exception ex)
            {
                errorCallback?.Invoke(new Exception("An event handler failed.", ex));
            }
        }
    }
}

public sealed class DataEventArgs : EventArgs
{
    public DataEventArgs(byte[] buffer, int offset, int count)
    {
        Buffer = buffer;
        Offset = offset;
        Count = count;
    }

    public byte[] Buffer { get; }

    public int Offset { get; }

    public int Count { get; }
}

/// <summary>An upstream proxy; nothing in the program sets one.</summary>
public interface IExternalProxy
{
    int GetProxyType();

    string? GetUserName();

    string? Password { get; }
}

internal sealed class EntryList : Dictionary<string, object>
{
    internal bool TryGet<T>(string key, out T? value) where T : class
    {
        value = TryGetValue(key, out object? found) ? found as T : null;
        return value != null;
    }
}

public sealed partial class HttpClientHandle
{
    /// <summary>Set when an answer of one's own asks for the server connection to be closed.</summary>
    internal bool CloseServerConnection { get; set; }
}

/// <summary>A client's TCP connection to the proxy.</summary>
internal sealed class TcpClientConnection : IDisposable
{
    private readonly Socket socket;
    private readonly NetworkStream stream;
    private SslApplicationProtocol negotiatedProtocol;

    internal TcpClientConnection(ProxyServer server, Socket socket)
    {
        this.socket = socket;
        stream = new NetworkStream(socket, true);
    }

    public Guid Id { get; } = Guid.NewGuid();

    public EndPoint? LocalEndPoint => socket.LocalEndPoint;

    public EndPoint? RemoteEndPoint => socket.RemoteEndPoint;

    internal SslApplicationProtocol GetNegotiatedProtocol() => negotiatedProtocol;

    internal void SetNegotiatedProtocol(SslApplicationProtocol value) => negotiatedProtocol = value;

    internal Stream GetStream() => stream;

    public void Dispose() => stream.Dispose();
}

public abstract class ProxyEventArgsBase : EventArgs
{
    private protected ProxyEventArgsBase(ProxyServer server, TcpClientConnection client)
    {
        Server = server;
        Client = client;
    }

    internal ProxyServer Server { get; }

    internal TcpClientConnection Client { get; }
}

/// <summary>Where the proxy listens.</summary>
public abstract class ProxyEndPoint
{
    private protected ProxyEndPoint(IPAddress ipAddress, int port)
    {
        IpAddress = ipAddress;
        Port = port;
    }

    public IPAddress IpAddress { get; }

    /// <summary>The port asked for; once listening on port 0, the one given.</summary>
    public int Port { get; internal set; }

    internal TcpListener? Listener { get; set; }
}

/// <summary>An endpoint whose clients do not name the target themselves.</summary>
public abstract class TransparentEndPointBase : ProxyEndPoint
{
    private protected TransparentEndPointBase(IPAddress ipAddress, int port) : base(ipAddress, port)
    {
    }
}

public sealed class TransparentEndPoint : TransparentEndPointBase
{
    public TransparentEndPoint(IPAddress ipAddress, int port) : base(ipAddress, port)
    {
    }
}

public sealed class SocksEndPoint : TransparentEndPointBase
{
    public SocksEndPoint(IPAddress ipAddress, int port) : base(ipAddress, port)
    {
    }
}

/// <summary>A CONNECT request from a client of the explicit endpoint.</summary>
public sealed class TunnelConnectSessionEventArgs : SessionEventArgsBase
{
    private bool httpsConnect;

    internal TunnelConnectSessionEventArgs(ProxyServer server, ProxyEndPoint endPoint, ConnectRequest connectRequest, HttpClientStream clientStream, CancellationTokenSource cancellationSource)
        : base(server, endPoint, clientStream, connectRequest, connectRequest, cancellationSource)
    {
    }

    internal void SetHttpsConnect(bool value) => httpsConnect = value;
}

/// <summary>One request and its response as they pass through the proxy.</summary>
public sealed class SessionEventArgs : SessionEventArgsBase
{
    private bool reRequest;

    internal SessionEventArgs(ProxyServer server, ProxyEndPoint endPoint, HttpClientStream clientStream, ConnectRequest? connectRequest, HttpRequest request, CancellationTokenSource cancellationSource)
        : base(server, endPoint, clientStream, connectRequest, request, cancellationSource)
    {
    }

    public bool IsReRequest() => reRequest;

    public void SetReRequest(bool value) => reRequest = value;

    /// <summary>Takes an interim or unwanted response off the server stream and starts a new one.</summary>
    internal async Task ClearResponseAsync(CancellationToken cancellationToken)
    {
        await SyphonOutBodyAsync(false, cancellationToken);
        GetExchange().SetResponse(new HttpResponse());
    }

    /// <summary>Reads a body that is neither read nor relayed yet and drops it.</summary>
    internal async Task SyphonOutBodyAsync(bool isRequest, CancellationToken cancellationToken)
    {
        HttpClientHandle exchange = GetExchange();
        BufferedContent message = isRequest ? exchange.GetRequest() : exchange.GetResponse();
        if (message.IsBodyRead() || message.IsBodyReceived() || (!isRequest && !exchange.HasConnection()))
        {
            return;
        }
        HttpStream reader = isRequest ? GetClientStream() : exchange.GetConnection().GetStream();
        await reader.CopyBodyAsync(message, false, new HttpStream.BodySink(Stream.Null), ReconnectMode.None, isRequest, this, cancellationToken);
        message.SetBodyReceived(true);
    }

    internal async Task CopyRequestBodyAsync(IAsyncByteSink writer, ReconnectMode mode, CancellationToken cancellationToken)
    {
        HttpRequest request = GetExchange().GetRequest();
        await GetClientStream().CopyBodyAsync(request, false, writer, mode, true, this, cancellationToken);
        request.SetBodyReceived(true);
    }

    public async Task<byte[]> GetRequestBody(CancellationToken cancellationToken = default)
    {
        HttpRequest request = GetExchange().GetRequest();
        // A body already relayed unread (a response handler asking for it) gives what was kept of it.
        if (!request.IsBodyRead() && !request.IsBodyReceived())
        {
            request.SetBytes(await GetClientStream().ReadBodyAsync(request, true, this, cancellationToken));
            request.SetBodyRead(true);
            request.SetBodyReceived(true);
        }
        return request.GetBytes() ?? Array.Empty<byte>();
    }

    public void SetRequestBody(byte[] body)
    {
        HttpRequest request = GetExchange().GetRequest();
        // After the request went to the server the body is only kept on the session.
        if (!request.IsTransferred() && !request.IsBodyRead() && request.HasContent())
        {
            throw new InvalidOperationException("Read the request body before replacing it.");
        }
        request.SetBytes(body);
        request.SetBodyRead(true);
    }

    /// <summary>Reads the response body; a Content-Encoding the program knows is undone.</summary>
    public async Task<byte[]> GetResponseBody(CancellationToken cancellationToken = default)
    {
        HttpResponse response = GetExchange().GetResponse();
        if (!response.IsBodyRead())
        {
            if (response.IsBodyReceived())
            {
                throw new InvalidOperationException("The response body has already been sent on.");
            }
            byte[] body = await GetExchange().GetConnection().GetStream().ReadBodyAsync(response, false, this, cancellationToken);
            if (response.ContentEncodingValue != null)
            {
                using MemoryStream output = new MemoryStream();
                using (Stream decoder = BodyDecompressor.OpenDecompressor(ContentEncodingNames.Resolve(response.ContentEncodingValue), new MemoryStream(body), false))
                {
                    await decoder.CopyToAsync(output, cancellationToken);
                }
                body = output.ToArray();
            }
            response.SetBytes(body);
            response.SetBodyRead(true);
            response.SetBodyReceived(true);
        }
        return response.GetBytes() ?? Array.Empty<byte>();
    }

    public async Task<string> GetResponseBodyAsString(CancellationToken cancellationToken = default)
    {
        await GetResponseBody(cancellationToken);
        return GetExchange().GetResponse().GetText();
    }

    /// <summary>Answers the client with body and headers of one's own; the server is not asked, or its answer is dropped.</summary>
    public void SendResponse(byte[] body, NamedItemCollection headers, bool closeServerConnection)
        => SendResponse(HttpStatusCode.OK, body, headers, closeServerConnection);

    internal void SendResponse(HttpStatusCode statusCode, byte[] body, NamedItemCollection headers, bool closeServerConnection)
    {
        HttpResponse response = new StatusCodeResponse(statusCode);
        response.SetHttpVersion(GetExchange().GetRequest().GetHttpVersion());
        response.Headers().AddRange(headers);
        response.SetBytes(body);
        response.SetBodyRead(true);
        response.SetTransferred(true);
        GetExchange().SetResponse(response);
        GetExchange().CloseServerConnection = closeServerConnection;
    }
}
