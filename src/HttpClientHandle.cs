#nullable enable
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

internal sealed class BodyDecompressor
{
  /// <summary>
  /// For gzip and deflate the flag is leaveOpen: when true, disposing the returned stream leaves
  /// the underlying stream open. Unknown encodings throw.
  /// </summary>
  internal static Stream OpenDecompressor(ContentEncoding encoding, Stream stream, bool isSharedStream)
  {
    switch (encoding)
    {
      case ContentEncoding.Gzip:
        return new GZipStream(stream, CompressionMode.Decompress, isSharedStream);
      case ContentEncoding.Deflate:
        return new DeflateStream(stream, CompressionMode.Decompress, isSharedStream);
      case ContentEncoding.Brotli:
        return new BrotliSharpLib.BrotliStream(stream, CompressionMode.Decompress, isSharedStream);
      default:
        throw new Exception($"{StringTable.GetString(928635888)}{encoding}");
    }
  }
}

public sealed partial class HttpClientHandle
{
  private TcpServerConnection? connection;
  private bool running;
  private readonly HttpRequest request;
  private HttpResponse response = null!;
  private Lazy<int> processId = null!;
  private readonly EntryList entries = new EntryList();

  internal HttpClientHandle(ConnectRequest? connectRequest, HttpRequest request, Lazy<int> processId)
  {
    this.ConnectRequest = connectRequest;
    this.request = request;
    this.SetResponse(new HttpResponse());
    this.SetProcessId(processId);
  }

  internal TcpServerConnection GetConnection()
  {
    if (this.connection == null)
      throw new Exception(StringTable.GetString(928629698));
    return this.connection;
  }

  internal bool HasConnection() => this.connection != null;

  internal bool IsRunning() => this.running;

  internal void SetRunning(bool value) => this.running = value;

  internal EntryList GetEntries() => this.entries;

  public object? UserData { get; set; }

  public IPEndPoint? RemoteEndPoint { get; set; }

  public ConnectRequest? ConnectRequest { get; }

  public HttpRequest GetRequest() => this.request;

  public HttpResponse GetResponse() => this.response;

  internal void SetResponse(HttpResponse value) => this.response = value;

  public Lazy<int> GetProcessId() => this.processId;

  internal void SetProcessId(Lazy<int> value) => this.processId = value;

  public bool IsHttps() => this.GetRequest().IsSecure();

  internal void SetConnection(TcpServerConnection value)
  {
    // The connection is stamped with the current UTC time before it becomes visible through
    // GetConnection.
    value.SetCreatedUtc(DateTime.UtcNow);
    this.connection = value;
  }

  internal async Task SendRequestAsync(bool continueEnabled, bool isTransparent, CancellationToken cancellationToken)
  {
    IExternalProxy? upstreamProxy = this.GetConnection().UpstreamProxy;
    bool useUpstreamProxy;
    // The upstream proxy is sent the full URL when its type is 0 and the connection is not secure. In
    // every other case, including no upstream proxy, useUpstreamProxy stays false.
    if (upstreamProxy != null && upstreamProxy.GetProxyType() == 0)
    {
      useUpstreamProxy = !this.GetConnection().GetSecure();
    }
    else
    {
      useUpstreamProxy = false;
    }
    HttpServerStream serverStream = this.GetConnection().GetStream();
    string? userName = null;
    string? password = null;
    string target;
    // Transparent requests use GetPathText(). Other requests not sent to an upstream proxy use GetPathText()
    // only when GetPath() has no scheme and authority, otherwise just the path and query. Requests to an
    // upstream proxy send the full GetUri() string.
    if (isTransparent)
    {
      target = this.GetRequest().GetPathText();
    }
    else if (!useUpstreamProxy)
    {
      if (UriHelpers.ExtractSchemeAuthority(this.GetRequest().GetPath()).GetLength() == 0)
      {
        target = this.GetRequest().GetPathText();
      }
      else
      {
        target = UriHelpers.GetPathAndQuery(this.GetRequest().GetUri());
      }
    }
    else
    {
      target = this.GetRequest().GetUri().ToString();
      // Credentials are added only when the user name is non-empty and the password is non-null.
      if (!string.IsNullOrEmpty(upstreamProxy!.GetUserName()) && upstreamProxy.Password != null)
      {
        userName = upstreamProxy.GetUserName();
        password = upstreamProxy.Password;
      }
    }
    // An empty target is replaced by a fixed value so the request line always has a target.
    if (target == string.Empty)
    {
      target = StringTable.GetString(928655926);
    }
    RecordWriter writer = new RecordWriter();
    writer.WriteRequestLine(this.GetRequest().GetMethod(), target, this.GetRequest().GetHttpVersion());
    writer.WriteHeaders(this.GetRequest().Headers(), !isTransparent, userName, password);
    await serverStream.WriteHeadersAsync(writer, cancellationToken);
    // After a 100 reply, SetExpectationSucceeded is called; any other status calls SetExpectationFailed. The reply read here stays in
    // GetResponse().
    if (continueEnabled && this.GetRequest().IsExpectContinue())
    {
      await this.ReceiveResponseAsync(cancellationToken);
      if (this.GetResponse().StatusCode == 100)
      {
        this.GetRequest().SetExpectationSucceeded(true);
      }
      else
      {
        this.GetRequest().SetExpectationFailed(true);
      }
    }
  }

  internal async Task ReceiveResponseAsync(CancellationToken cancellationToken)
  {
    // A non-zero status means the reply was already parsed, so repeated calls read nothing more
    // from the stream.
    if (this.GetResponse().StatusCode != 0)
      return;
    this.GetResponse().SetRequestMethod(this.GetRequest().GetMethod());
    StatusInfo status = await this.GetConnection().GetStream().ReadResponseStatusAsync(cancellationToken);
    this.GetResponse().SetHttpVersion(status.Version);
    this.GetResponse().StatusCode = status.StatusCode;
    this.GetResponse().SetStatusDescription(status.Description);
    await HeaderParser.ReadHeadersAsync(this.GetConnection().GetStream(), this.GetResponse().Headers(), cancellationToken);
  }

  internal void Reset()
  {
    // Clearing the connection makes HasConnection false, and GetConnection then throws until SetConnection
    // runs again.
    this.connection = null;
    this.ConnectRequest?.ResetIfNotCached();
    this.GetRequest()?.ResetIfNotCached();
    this.GetResponse()?.ResetIfNotCached();
    this.GetEntries().Clear();
    this.UserData = null;
  }
}
