using System.Linq;
using System.Net;

/// <summary>
/// The capture proxy as the view model uses it: one proxy server for the program's life, handlers
/// for requests and responses, and an endpoint on every network address at the port it is started on.
/// </summary>
public sealed class ProxyServiceHost
{
    private readonly ProxyServer proxy = new ProxyServer();

    public bool IsRunning()
    {
        return proxy.IsRunning();
    }

    public void AddRequestHandler(MulticastHandler<SessionEventArgs> handler)
    {
        proxy.BeforeRequest += handler;
    }

    public void RemoveRequestHandler(MulticastHandler<SessionEventArgs> handler)
    {
        proxy.BeforeRequest -= handler;
    }

    public void AddResponseHandler(MulticastHandler<SessionEventArgs> handler)
    {
        proxy.BeforeResponse += handler;
    }

    public void RemoveResponseHandler(MulticastHandler<SessionEventArgs> handler)
    {
        proxy.BeforeResponse -= handler;
    }

    /// <summary>
    /// Listens on every address, so a phone on the network can use the proxy too. A port that cannot
    /// be taken leaves no endpoint behind.
    /// </summary>
    public void Start(int port)
    {
        ExplicitEndPoint endPoint = new ExplicitEndPoint(IPAddress.Any, port);
        proxy.AddEndPoint(endPoint);
        try
        {
            proxy.Start();
        }
        catch
        {
            proxy.RemoveEndPoint(endPoint);
            throw;
        }
    }

    public void Stop()
    {
        proxy.Stop();
        foreach (ProxyEndPoint endPoint in proxy.GetEndPoints().ToList())
        {
            proxy.RemoveEndPoint(endPoint);
        }
    }

    public ProxyServer GetProxy()
    {
        return proxy;
    }
}
