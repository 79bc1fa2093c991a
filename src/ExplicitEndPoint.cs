/*
 * Proxy endpoint that records whether it is set as the system HTTP and HTTPS proxy and exposes two
 * tunnel-connect events, one at the request stage and one at the response stage. The raise methods
 * pass the server, session arguments and error callback to RequestDispatcher for the subscribers.
 */
using System.Threading.Tasks;

public sealed class ExplicitEndPoint : ProxyEndPoint
{
    /// <summary>
    /// Both flags default to false and change only through the internal setters below.
    /// </summary>
    private bool systemHttpProxy;
    private bool systemHttpsProxy;

    public ExplicitEndPoint(System.Net.IPAddress ipAddress, int port) : base(ipAddress, port)
    {
    }

    public event MulticastHandler<TunnelConnectSessionEventArgs>? BeforeTunnelConnectRequest;

    public event MulticastHandler<TunnelConnectSessionEventArgs>? BeforeTunnelConnectResponse;

    internal bool IsSystemHttpProxy()
    {
        return systemHttpProxy;
    }

    internal void SetSystemHttpProxy(bool value)
    {
        systemHttpProxy = value;
    }

    internal bool IsSystemHttpsProxy()
    {
        return systemHttpsProxy;
    }

    internal void SetSystemHttpsProxy(bool value)
    {
        systemHttpsProxy = value;
    }

    internal async Task RaiseBeforeTunnelConnectRequestAsync(ProxyServer server, TunnelConnectSessionEventArgs args, ErrorCallback? errorCallback)
    {
        // With no subscribers the dispatcher is not called and the task completes at once.
        if (BeforeTunnelConnectRequest != null)
        {
            await RequestDispatcher.InvokeAsync(BeforeTunnelConnectRequest, server, args, errorCallback);
        }
    }

    internal async Task RaiseBeforeTunnelConnectResponseAsync(ProxyServer server, TunnelConnectSessionEventArgs args, ErrorCallback? errorCallback, bool isHttpsConnect)
    {
        if (BeforeTunnelConnectResponse != null)
        {
            // The flag is set on the session only when BeforeTunnelConnectResponse has subscribers; with
            // none, the session is left unchanged.
            args.SetHttpsConnect(isHttpsConnect);
            await RequestDispatcher.InvokeAsync(BeforeTunnelConnectResponse, server, args, errorCallback);
        }
    }
}
