using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace App.Tests;

/// <summary>
/// The capture proxy started through ProxyServiceHost as CaptureViewModel.StartProxy starts it, with
/// a response handler that builds each row as OnResponseReceivedAsync does.
/// </summary>
public sealed class ProxyTests : IDisposable
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    private readonly ProxyServiceHost host = new ProxyServiceHost();
    private readonly ConcurrentQueue<RequestRecord> records = new();
    private int requestsSeen;

    public ProxyTests()
    {
        if (!host.IsRunning())
        {
            host.RemoveResponseHandler(OnResponseReceivedAsync);
            host.RemoveRequestHandler(OnRequestReceivedAsync);
            host.AddResponseHandler(OnResponseReceivedAsync);
            host.AddRequestHandler(OnRequestReceivedAsync);
            host.Start(0);
        }
    }

    private int ProxyPort => host.GetProxy().GetEndPoints().First().Port;

    private Task OnRequestReceivedAsync(object sender, SessionEventArgs session)
    {
        Interlocked.Increment(ref requestsSeen);
        return Task.CompletedTask;
    }

    private async Task OnResponseReceivedAsync(object sender, SessionEventArgs session)
    {
        RequestRecord record = new RequestRecord();
        await record.ExecuteAsync(session);
        records.Enqueue(record);
    }

    private HttpClient CreateClient(Func<X509Certificate2, bool> trustServer = null)
    {
        HttpClientHandler handler = new HttpClientHandler { Proxy = new LoopbackProxy(ProxyPort), UseProxy = true };
        if (trustServer != null)
        {
            handler.ServerCertificateCustomValidationCallback = (_, certificate, _, _) => trustServer(certificate);
        }
        return new HttpClient(handler) { Timeout = Timeout };
    }

    [Fact]
    public async Task GetAndPostPassThroughUnchangedAndBecomeRows()
    {
        using LoopbackOrigin origin = new LoopbackOrigin((head, body) => head.StartsWith("GET")
            ? LoopbackOrigin.Response("HTTP/1.1 200 OK\r\nContent-Length: 5\r\nContent-Type: text/plain", "hello")
            : LoopbackOrigin.Response("HTTP/1.1 201 Created\r\nContent-Length: " + body.Length, Encoding.ASCII.GetString(body)));
        using HttpClient client = CreateClient();

        string got = await client.GetStringAsync($"http://127.0.0.1:{origin.Port}/a/b?c=1");
        HttpResponseMessage posted = await client.PostAsync($"http://127.0.0.1:{origin.Port}/post", new StringContent("payload=42"));

        Assert.Equal("hello", got);
        Assert.Equal(HttpStatusCode.Created, posted.StatusCode);
        Assert.Equal("payload=42", await posted.Content.ReadAsStringAsync());
        Assert.Equal("payload=42", Encoding.ASCII.GetString(origin.Requests[1].Body));
        Assert.StartsWith("GET /a/b?c=1 HTTP/1.1", origin.Requests[0].Head);
        Assert.Equal(2, requestsSeen);
        RequestRecord[] rows = records.ToArray();
        Assert.Equal(2, rows.Length);
        Assert.Equal($"http://127.0.0.1:{origin.Port}/a/b?c=1", rows[0].Url);
        Assert.Equal("127.0.0.1", rows[0].Host);
        Assert.Equal(origin.Port, rows[0].Port);
        Assert.Equal("/a/b?c=1", rows[0].Path);
        Assert.Equal("http", rows[0].Protocol);
        // The text after the code joins it to the reason phrase with a hidden separator.
        Assert.StartsWith("200", rows[0].StatusCode);
        Assert.Equal("/post", rows[1].Path);
        Assert.StartsWith("201", rows[1].StatusCode);
    }

    [Fact]
    public async Task HttpsThroughConnectIsInterceptedForAClientTrustingTheRoot()
    {
        using X509Certificate2 originCertificate = LoopbackOrigin.CreateCertificate();
        using X509Store trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        trusted.Open(OpenFlags.ReadWrite);
        // The proxy checks the server's certificate as any client would. (On Windows, adding to this
        // store asks the user first.)
        trusted.Add(originCertificate);
        try
        {
            using LoopbackOrigin origin = new LoopbackOrigin((_, _) => LoopbackOrigin.Response("HTTP/1.1 200 OK\r\nContent-Length: 6", "secret"), originCertificate);
            X509Certificate2 root = host.GetProxy().GetCertificateManager().RootCertificate;
            X509Certificate2 seen = null;
            using HttpClient client = CreateClient(certificate =>
            {
                seen = new X509Certificate2(certificate);
                using X509Chain chain = new X509Chain();
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(root);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(certificate);
            });

            string got = await client.GetStringAsync($"https://127.0.0.1:{origin.Port}/secure?q=2");

            Assert.Equal("secret", got);
            Assert.Equal(root.Subject, seen.Issuer);
            RequestRecord row = Assert.Single(records);
            Assert.Equal($"https://127.0.0.1:{origin.Port}/secure?q=2", row.Url);
            Assert.Equal("https", row.Protocol);
            Assert.Equal("/secure?q=2", row.Path);
            Assert.StartsWith("200", row.StatusCode);
        }
        finally
        {
            trusted.Remove(originCertificate);
        }
    }

    [Fact]
    public async Task AfterStopThePortRefusesConnections()
    {
        int port = ProxyPort;

        host.Stop();

        Assert.False(host.IsRunning());
        using TcpClient client = new TcpClient();
        await Assert.ThrowsAnyAsync<SocketException>(() => client.ConnectAsync(IPAddress.Loopback, port).WaitAsync(Timeout));
    }

    [Fact]
    public async Task ChunkedBodyIsRelayedWhole()
    {
        using LoopbackOrigin origin = new LoopbackOrigin((_, _) => LoopbackOrigin.Response(
            "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked", "4\r\nabcd\r\n6\r\nefghij\r\n0\r\n\r\n"));
        using HttpClient client = CreateClient();

        string first = await client.GetStringAsync($"http://127.0.0.1:{origin.Port}/one");
        string second = await client.GetStringAsync($"http://127.0.0.1:{origin.Port}/two");

        Assert.Equal("abcdefghij", first);
        Assert.Equal("abcdefghij", second);
        Assert.Equal(2, records.Count);
    }

    [Fact]
    public async Task UnreachableHostFailsOnlyThatRequest()
    {
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        using LoopbackOrigin origin = new LoopbackOrigin((_, _) => LoopbackOrigin.Response("HTTP/1.1 200 OK\r\nContent-Length: 2", "ok"));
        using HttpClient client = CreateClient();

        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetStringAsync($"http://127.0.0.1:{closedPort}/"));
        string after = await client.GetStringAsync($"http://127.0.0.1:{origin.Port}/");

        Assert.Equal("ok", after);
        RequestRecord row = Assert.Single(records);
        Assert.Equal(origin.Port, row.Port);
    }

    [Fact]
    public async Task RequestToTheProxysOwnAddressIsAnsweredNotSentOn()
    {
        using HttpClient client = new HttpClient { Timeout = Timeout };

        HttpResponseMessage response = await client.GetAsync($"http://127.0.0.1:{ProxyPort}/?cert=AAAA");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Equal(1, requestsSeen);
    }

    [Theory]
    [InlineData("www.example.com", "*.example.com")]
    [InlineData("example.com", "example.com")]
    [InlineData("127.0.0.1", "127.0.0.1")]
    public void InterceptedHostsGetWildcardCertificateNames(string host, string certificateName)
    {
        Assert.Equal(certificateName, HttpParsingHelpers.NormalizeHostName(host, false));
    }

    [Fact]
    public void Http2BodyLengthIsReadBackAndDroppedWhenTheBodyTurnsChunked()
    {
        HttpResponse response = new HttpResponse();
        response.SetHttpVersion(HttpVersion.Version20);
        response.SetContentLength(5);
        Assert.Equal(5, response.GetContentLength());
        response.SetChunked(true);
        Assert.Equal(-1, response.GetContentLength());
        Assert.DoesNotContain(response.Headers(), header => header.Name == ConfigKeys.Known05.Value);
    }

    public void Dispose()
    {
        host.Stop();
    }

    /// <summary>Sends every request, loopback ones included, to the proxy.</summary>
    private sealed class LoopbackProxy : IWebProxy
    {
        private readonly Uri proxy;

        internal LoopbackProxy(int port)
        {
            proxy = new Uri($"http://127.0.0.1:{port}");
        }

        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination) => proxy;

        public bool IsBypassed(Uri host) => false;
    }
}
