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
  private TcpServerConnection? context;
  private bool running;
  private readonly HttpRequest settings;
  private HttpResponse responseInfo = null!;
  private Lazy<int> lazyCounter = null!;
  private readonly EntryList entries = new EntryList();

  internal HttpClientHandle(ConnectRequest? target, HttpRequest settings, Lazy<int> counter)
  {
    this.State = target;
    this.settings = settings;
    this.SetResponseInfo(new HttpResponse());
    this.SetLazyCounter(counter);
  }

  internal TcpServerConnection GetContext()
  {
    if (this.context == null)
      throw new Exception(StringTable.GetString(928629698));
    return this.context;
  }

  internal bool HasContext() => this.context != null;

  internal bool IsRunning() => this.running;

  internal void SetRunning(bool value) => this.running = value;

  internal EntryList GetEntries() => this.entries;

  public object? UserData { get; set; }

  public IPEndPoint? RemoteEndPoint { get; set; }

  public ConnectRequest? State { get; }

  public HttpRequest GetSettings() => this.settings;

  public HttpResponse GetResponseInfo() => this.responseInfo;

  internal void SetResponseInfo(HttpResponse value) => this.responseInfo = value;

  public Lazy<int> GetLazyCounter() => this.lazyCounter;

  internal void SetLazyCounter(Lazy<int> value) => this.lazyCounter = value;

  public bool IsSettingsValid() => this.GetSettings().IsSecure();

  internal void AttachContext(TcpServerConnection value)
  {
    // The context is stamped with the current UTC time before it becomes visible through
    // GetContext.
    value.SetCreatedUtc(DateTime.UtcNow);
    this.context = value;
  }

  internal async Task LoginAsync(bool requireVerify, bool requireAuth, CancellationToken cancellationToken)
  {
    IExternalProxy? certificate = this.GetContext().RemoteCertificate;
    bool isPlain;
    // Plain mode needs a certificate whose check returns 0 on a connection that is not secure. In
    // every other case, including a null certificate, isPlain stays false.
    if (certificate != null && certificate.GetProxyType() == 0)
    {
      isPlain = !this.GetContext().GetSecure();
    }
    else
    {
      isPlain = false;
    }
    HttpServerStream handler = this.GetContext().GetStream();
    string? userName = null;
    string? password = null;
    string target;
    // Auth requests use GetPathText(). Other non-plain requests use GetPathText() only when GetPath() has no scheme
    // and authority, otherwise just the path and query. Plain requests send the full GetUri() string.
    if (requireAuth)
    {
      target = this.GetSettings().GetPathText();
    }
    else if (!isPlain)
    {
      if (UriHelpers.ExtractSchemeAuthority(this.GetSettings().GetPath()).GetLength() == 0)
      {
        target = this.GetSettings().GetPathText();
      }
      else
      {
        target = UriHelpers.GetPathAndQuery(this.GetSettings().GetUri());
      }
    }
    else
    {
      target = this.GetSettings().GetUri().ToString();
      // Credentials are added only when the user name is non-empty and the password is non-null.
      if (!string.IsNullOrEmpty(certificate!.GetUserName()) && certificate.Password != null)
      {
        userName = certificate.GetUserName();
        password = certificate.Password;
      }
    }
    // An empty target is replaced by a fixed value so the request line always has a target.
    if (target == string.Empty)
    {
      target = StringTable.GetString(928655926);
    }
    RecordWriter writer = new RecordWriter();
    writer.WriteHeader(this.GetSettings().GetMethod(), target, this.GetSettings().GetFormatVersion());
    writer.WriteEntries(this.GetSettings().Headers(), !requireAuth, userName, password);
    await handler.WriteHeadersAsync(writer, cancellationToken);
    // After a 100 reply, SetExpectationSucceeded is called; any other status calls SetExpectationFailed. The reply read here stays in
    // ResponseInfo.
    if (requireVerify && this.GetSettings().IsExpectContinue())
    {
      await this.SyncAsync(cancellationToken);
      if (this.GetResponseInfo().StatusCode == 100)
      {
        this.GetSettings().SetExpectationSucceeded(true);
      }
      else
      {
        this.GetSettings().SetExpectationFailed(true);
      }
    }
  }

  internal async Task SyncAsync(CancellationToken cancellationToken)
  {
    // A non-zero status means the reply was already parsed, so repeated calls read nothing more
    // from the stream.
    if (this.GetResponseInfo().StatusCode != 0)
      return;
    this.GetResponseInfo().SetDetail(this.GetSettings().GetMethod());
    StatusInfo status = await this.GetContext().GetStream().ReadResponseStatusAsync(cancellationToken);
    this.GetResponseInfo().SetFormatVersion(status.Version);
    this.GetResponseInfo().StatusCode = status.StatusCode;
    this.GetResponseInfo().SetMessage(status.Description);
    await HeaderParser.ReadHeadersAsync(this.GetContext().GetStream(), this.GetResponseInfo().Headers(), cancellationToken);
  }

  internal void Reset()
  {
    // Clearing the context makes HasContext false, and GetContext then throws until AttachContext
    // runs again.
    this.context = null;
    this.State?.ResetIfNotCached();
    this.GetSettings()?.ResetIfNotCached();
    this.GetResponseInfo()?.ResetIfNotCached();
    this.GetEntries().Clear();
    this.UserData = null;
  }
}
