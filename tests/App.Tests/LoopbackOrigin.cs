using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace App.Tests;

/// <summary>
/// A small HTTP(S) server on 127.0.0.1 for the proxy to forward to: it reads each request
/// (head and Content-Length body), records it, and writes the response the test gives.
/// </summary>
internal sealed class LoopbackOrigin : IDisposable
{
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly X509Certificate2 certificate;
    private readonly Func<string, byte[], byte[]> respond;

    internal LoopbackOrigin(Func<string, byte[], byte[]> respond, X509Certificate2 certificate = null)
    {
        this.respond = respond;
        this.certificate = certificate;
        listener.Start();
        _ = AcceptAsync();
    }

    internal int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    internal List<(string Head, byte[] Body)> Requests { get; } = new();

    internal static byte[] Response(string head, string body) => Encoding.ASCII.GetBytes(head + "\r\n\r\n" + body);

    /// <summary>A self-signed server certificate for 127.0.0.1.</summary>
    internal static X509Certificate2 CreateCertificate()
    {
        using RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            try
            {
                Stream stream = client.GetStream();
                if (certificate != null)
                {
                    SslStream ssl = new SslStream(stream);
                    await ssl.AuthenticateAsServerAsync(certificate);
                    stream = ssl;
                }
                while (true)
                {
                    string head = await ReadHeadAsync(stream);
                    if (head == null)
                    {
                        return;
                    }
                    string lengthLine = head.Split("\r\n").FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
                    byte[] body = new byte[lengthLine == null ? 0 : int.Parse(lengthLine.Substring(15).Trim())];
                    await stream.ReadExactlyAsync(body);
                    lock (Requests)
                    {
                        Requests.Add((head, body));
                    }
                    await stream.WriteAsync(respond(head, body));
                }
            }
            catch (IOException)
            {
            }
        }
    }

    private static async Task<string> ReadHeadAsync(Stream stream)
    {
        List<byte> head = new List<byte>();
        byte[] one = new byte[1];
        while (head.Count < 4 || head[^1] != '\n' || head[^2] != '\r' || head[^3] != '\n' || head[^4] != '\r')
        {
            if (await stream.ReadAsync(one) == 0)
            {
                return null;
            }
            head.Add(one[0]);
        }
        return Encoding.ASCII.GetString(head.ToArray(), 0, head.Count - 4);
    }

    public void Dispose()
    {
        listener.Stop();
    }
}
