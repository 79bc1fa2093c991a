// Stand-in for the proxy library's HTTP model, which the build lacks (header, header name, byte string,
// request, CONNECT request, request/status lines, header writer and parser). Written from the callers
// in src/; only the members they use.
#nullable enable
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public sealed class HeaderName
{
    public HeaderName(string value)
    {
        Value = value;
    }

    public string Value { get; }

    public static explicit operator HeaderName(string value) => new HeaderName(value);

    public bool Equals(ReadOnlySpan<char> text) => text.Equals(Value.AsSpan(), StringComparison.OrdinalIgnoreCase);

    public override string ToString() => Value;
}

public sealed class HttpHeader
{
    // Header bytes are ISO-8859-1 on the wire.
    public static readonly Encoding DefaultEncoding = Encoding.Latin1;

    public HttpHeader(string name, string value)
    {
        Name = name;
        Value = value;
    }

    internal HttpHeader(HeaderName name, string value) : this(name.Value, value)
    {
    }

    internal HttpHeader(HeaderName name, HeaderName value) : this(name.Value, value.Value)
    {
    }

    public string Name { get; }

    public string Value { get; set; }

    public static Encoding GetEncoding() => DefaultEncoding;

    // BufferedContent writes the HTTP/2 length header from version 2.0 on.
    public static Version GetUnknownVersion() => new Version(0, 0);

    public static Version GetVersion10() => new Version(1, 0);

    public static Version GetVersion11() => new Version(1, 1);

    public static Version GetVersion20() => new Version(2, 0);

    public override bool Equals(object? obj) => obj is HttpHeader other && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && Value == other.Value;

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name);

    public override string ToString() => Name + ": " + Value;
}

public readonly struct ByteString
{
    private readonly ReadOnlyMemory<byte> data;

    public static readonly ByteString Empty = default;

    public ByteString(ReadOnlyMemory<byte> data)
    {
        this.data = data;
    }

    public ReadOnlyMemory<byte> GetData() => data;

    public ReadOnlySpan<byte> GetSpan() => data.Span;

    public int GetLength() => data.Length;

    public byte this[int index] => data.Span[index];

    public override string ToString() => HeaderEncoding.ToText(this);
}

internal static class HeaderEncoding
{
    internal static string ToText(ByteString field) => HttpHeader.GetEncoding().GetString(field.GetSpan());

    internal static ByteString FromText(string text) => new ByteString(HttpHeader.GetEncoding().GetBytes(text));
}

internal static class ByteFormatter
{
    internal static bool EqualsIgnoreCase(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    internal static bool EqualsIgnoreCase(ReadOnlySpan<char> a, ReadOnlySpan<char> b) => a.Equals(b, StringComparison.OrdinalIgnoreCase);

    internal static bool ContainsIgnoreCase(string text, string value) => text.Contains(value, StringComparison.OrdinalIgnoreCase);

    internal static string ToHexString(ReadOnlySpan<byte> data) => Convert.ToHexString(data);
}

internal static class HostNameConstants
{
    internal static readonly char[] DotChar = { '.' };
}

/// <summary>Request methods as HttpParsingHelpers.ReadMethodAsync tells them apart.</summary>
public enum KnownMethod
{
    Invalid,
    Unknown,
    Get,
    Post,
    Put,
    Head,
    Delete,
    Trace,
    Options,
    Connect,
    Pri,
}

internal enum TunnelKind
{
    Unknown = 0,
    Https = 1,
    WebSocket = 2,
}

/// <summary>How a body is copied on; the stand-in copies it as it is.</summary>
internal enum ReconnectMode
{
    None = 0,
}

internal sealed class ProxyHttpException : Exception
{
    internal ProxyHttpException(string message, Exception? innerException, SessionEventArgs? session) : base(message, innerException)
    {
    }
}

internal sealed class MessageFormatException : Exception
{
    internal MessageFormatException(string message) : base(message)
    {
    }
}

/// <summary>A request line as the client sent it.</summary>
internal struct RequestLine
{
    private string? method;
    private ByteString requestUri;

    public Version Version;

    internal void SetMethod(string value) => method = value;

    internal string? GetMethod() => method;

    internal void SetRequestUri(ByteString value) => requestUri = value;

    internal ByteString GetRequestUri() => requestUri;
}

/// <summary>A status line as the server sent it.</summary>
internal struct StatusInfo
{
    public Version Version;
    public int StatusCode;
    public string Description;
}

/// <summary>
/// Builds a message head: the request or status line, then the headers and the blank line.
/// </summary>
internal sealed class RecordWriter
{
    private readonly MemoryStream buffer = new MemoryStream();

    private void WriteLine(string line)
    {
        byte[] bytes = HttpHeader.GetEncoding().GetBytes(line + "\r\n");
        buffer.Write(bytes, 0, bytes.Length);
    }

    private static string FormatVersion(Version version) => "HTTP/" + version.Major + "." + version.Minor;

    internal void WriteRequestLine(string method, string target, Version version)
    {
        WriteLine(method + " " + target + " " + FormatVersion(version));
    }

    internal void WriteStatusLine(Version version, int statusCode, string message)
    {
        WriteLine(FormatVersion(version) + " " + statusCode.ToString(CultureInfo.InvariantCulture) + " " + message);
    }

    /// <summary>
    /// Writes every header, then the blank line. Without sendProxyAuthorization the client's
    /// proxy credentials are left out; a user name adds credentials of its own.
    /// </summary>
    internal void WriteHeaders(NamedItemCollection headers, bool sendProxyAuthorization, string? userName, string? password)
    {
        foreach (HttpHeader header in headers)
        {
            if (!sendProxyAuthorization && ConfigKeys.Known16.Equals(header.Name.AsSpan()))
            {
                continue;
            }
            WriteLine(header.Name + ": " + header.Value);
        }
        if (userName != null)
        {
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            WriteLine(ConfigKeys.Known16.Value + ": " + ConfigKeys.Known17.Value + " " + credentials);
        }
        WriteLine(string.Empty);
    }

    internal byte[] GetBytes() => buffer.ToArray();

    internal string GetText(Encoding encoding) => encoding.GetString(buffer.ToArray());
}

internal static class HeaderParser
{
    /// <summary>Reads header lines up to the blank line that ends the head.</summary>
    internal static async Task ReadHeadersAsync(ILineReader reader, NamedItemCollection headers, CancellationToken cancellationToken)
    {
        string? line;
        while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync(cancellationToken)))
        {
            int colon = line.IndexOf(':');
            if (colon <= 0)
            {
                throw new ProxyHttpException("Invalid header line: " + line, null, null);
            }
            headers.Add(line.Substring(0, colon), line.Substring(colon + 1).Trim());
        }
    }
}

/// <summary>
/// An HTTP request. Whether it has a body and how long it is are read from the protocol's own
/// header names, so relaying does not depend on a hidden string.
/// </summary>
public class HttpRequest : BufferedContent
{
    private string method = string.Empty;
    private ByteString path;
    private bool secure;
    private string? authority;
    private bool expectationSucceeded;
    private bool expectationFailed;

    public string GetMethod() => method;

    public void SetMethod(string value) => method = value;

    public bool IsSecure() => secure;

    public void SetSecure(bool value) => secure = value;

    internal ByteString GetPath() => path;

    internal void SetPath(ByteString value) => path = value;

    public string GetPathText() => HeaderEncoding.ToText(path);

    internal void SetAuthority(string? value) => authority = value;

    /// <summary>
    /// The absolute URL: the request target itself when it carries a scheme, else scheme, authority
    /// and target.
    /// </summary>
    public string Url
    {
        get
        {
            if (UriHelpers.ExtractSchemeAuthority(path).GetLength() > 0)
            {
                return GetPathText();
            }
            return (secure ? Uri.UriSchemeHttps : Uri.UriSchemeHttp) + Uri.SchemeDelimiter + authority + GetPathText();
        }
    }

    public Uri GetUri() => new Uri(Url);

    public bool IsExpectContinue()
    {
        string? value = Headers().GetValue(ConfigKeys.Known13);
        return value != null && ByteFormatter.EqualsIgnoreCase(value, ConfigKeys.Known14.Value);
    }

    public bool IsWebSocketUpgrade()
    {
        string? value = Headers().FindFirst("Upgrade")?.Value;
        return value != null && ByteFormatter.EqualsIgnoreCase(value, "websocket");
    }

    public bool IsExpectationSucceeded() => expectationSucceeded;

    internal void SetExpectationSucceeded(bool value) => expectationSucceeded = value;

    public bool IsExpectationFailed() => expectationFailed;

    internal void SetExpectationFailed(bool value) => expectationFailed = value;

    public override bool HasContent() => BodyFraming.GetRequestLength(this) != 0;

    public override string Describe()
    {
        RecordWriter writer = new RecordWriter();
        writer.WriteRequestLine(GetMethod(), GetPathText(), GetHttpVersion());
        writer.WriteHeaders(Headers(), true, null, null);
        return writer.GetText(HttpHeader.GetEncoding());
    }

    internal override void PrepareContent(bool force)
    {
        if (HasBytes())
        {
            return;
        }
        if (!HasContent())
        {
            throw new MessageFormatException("The request has no body.");
        }
        if (!IsBodyRead() && force)
        {
            throw new InvalidOperationException("The request body has not been read.");
        }
    }

    /// <summary>Splits "METHOD target HTTP/x.y"; a missing version counts as HTTP/1.0.</summary>
    internal static void ParseRequestLine(string line, out string method, out ByteString uri, out Version version)
    {
        string[] parts = line.Split(' ');
        if (parts.Length < 2 || parts.Length > 3)
        {
            throw new ProxyHttpException("Invalid request line: " + line, null, null);
        }
        method = parts[0];
        uri = HeaderEncoding.FromText(parts[1]);
        version = HttpHeader.GetVersion10();
        if (parts.Length == 3)
        {
            if (!parts[2].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) || !Version.TryParse(parts[2].Substring(5), out Version? parsed))
            {
                throw new ProxyHttpException("Invalid request line: " + line, null, null);
            }
            version = parsed;
        }
    }
}

/// <summary>The CONNECT request that opened a tunnel.</summary>
public sealed class ConnectRequest : HttpRequest
{
    private TunnelKind tunnelKind;

    internal void SetTunnelKind(TunnelKind value) => tunnelKind = value;
}

/// <summary>
/// How a message body is delimited, read from the protocol's own header names (Transfer-Encoding,
/// Content-Length): -2 for chunked, -1 for "until the connection closes", else the length.
/// </summary>
internal static class BodyFraming
{
    internal const long Chunked = -2;
    internal const long UntilClose = -1;

    private static long GetDeclaredLength(BufferedContent message)
    {
        string? encoding = message.Headers().FindFirst("Transfer-Encoding")?.Value;
        if (encoding != null && ByteFormatter.ContainsIgnoreCase(encoding, "chunked"))
        {
            return Chunked;
        }
        string? length = message.Headers().FindFirst("Content-Length")?.Value;
        if (length != null && long.TryParse(length, NumberStyles.None, CultureInfo.InvariantCulture, out long value))
        {
            return value;
        }
        return UntilClose;
    }

    internal static long GetRequestLength(HttpRequest request)
    {
        long length = GetDeclaredLength(request);
        return length == UntilClose ? 0 : length;
    }

    internal static long GetResponseLength(HttpResponse response, string requestMethod)
    {
        int status = response.StatusCode;
        if (ByteFormatter.EqualsIgnoreCase(requestMethod, "HEAD") || (status >= 100 && status < 200) || status == 204 || status == 304)
        {
            return 0;
        }
        return GetDeclaredLength(response);
    }

    internal static bool AsksToClose(BufferedContent message)
    {
        string? value = message.Headers().FindFirst("Connection")?.Value;
        return value != null && ByteFormatter.ContainsIgnoreCase(value, "close");
    }
}

internal static class BodyCompressor
{
    internal static Stream OpenCompressor(ContentEncoding encoding, Stream stream, bool leaveOpen)
    {
        switch (encoding)
        {
            case ContentEncoding.Gzip:
                return new GZipStream(stream, CompressionMode.Compress, leaveOpen);
            case ContentEncoding.Deflate:
                return new DeflateStream(stream, CompressionMode.Compress, leaveOpen);
            case ContentEncoding.Brotli:
                return new BrotliStream(stream, CompressionMode.Compress, leaveOpen);
            default:
                throw new NotSupportedException("Unsupported content encoding: " + encoding);
        }
    }
}

internal static class ContentEncodingNames
{
    /// <summary>Maps a Content-Encoding value to the codec.</summary>
    internal static ContentEncoding Resolve(string name)
    {
        if (ConfigKeys.Known22.Equals(name.AsSpan()))
        {
            return ContentEncoding.Gzip;
        }
        if (ConfigKeys.Known21.Equals(name.AsSpan()))
        {
            return ContentEncoding.Deflate;
        }
        if (ConfigKeys.Known23.Equals(name.AsSpan()))
        {
            return ContentEncoding.Brotli;
        }
        return ContentEncoding.Unsupported;
    }
}
