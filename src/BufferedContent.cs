#nullable enable
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Base for a buffered message body: holds the body bytes and a header collection, and derives
/// length, text and encoding state from those headers.
/// </summary>
public abstract class BufferedContent {
    private string? cachedText;
    internal Task? readTask;
    internal MemoryStream? buffer;
    internal bool isReady;
    internal long? knownLength;
    internal TaskCompletionSource<bool>? readCompletion;
    internal TaskCompletionSource<bool>? writeCompletion;

    private bool cachedHasContent;
    private long cachedContentLength;
    private bool cachedIsChunked;
    private bool cached;
    private bool bodyRead;
    private bool transferred;
    private bool bodyReceived;
    private bool bodySent;
    private Version httpVersion = HttpHeader.GetUnknownVersion();
    private readonly NamedItemCollection headers = new NamedItemCollection();

    public abstract string Describe();
    public abstract bool HasContent();
    internal abstract void PrepareContent(bool force);

    protected BufferedContent() {
    }

    protected byte[]? Bytes { get; private set; }

    internal string? CachedContentEncoding { get; set; }

    internal bool GetCachedHasContent() {
        return cachedHasContent;
    }

    internal void SetCachedHasContent(bool value) {
        cachedHasContent = value;
    }

    internal long GetCachedContentLength() {
        return cachedContentLength;
    }

    internal void SetCachedContentLength(long value) {
        cachedContentLength = value;
    }

    internal bool GetCachedIsChunked() {
        return cachedIsChunked;
    }

    internal void SetCachedIsChunked(bool value) {
        cachedIsChunked = value;
    }

    public bool IsCached() {
        return cached;
    }

    public void SetCached(bool value) {
        cached = value;
    }

    public Version GetHttpVersion() {
        return httpVersion;
    }

    public void SetHttpVersion(Version value) {
        httpVersion = value;
    }

    public NamedItemCollection Headers() {
        return headers;
    }

    /// <summary>
    /// Reads ConfigKeys.Known04, or ConfigKeys.Known05 when that is absent. Returns -1 when the header is
    /// absent, not a number, or negative, so callers can treat -1 as "no known length".
    /// </summary>
    public long GetContentLength() {
        string? value = Headers().GetValue(ConfigKeys.Known04) ?? Headers().GetValue(ConfigKeys.Known05);
        if (value == null) {
            return -1L;
        }
        if (long.TryParse(value, out long length) && length >= 0L) {
            return length;
        }
        return -1L;
    }

    /// <summary>
    /// A negative length removes the header under both keys. A non-negative length is written under ConfigKeys.Known05
    /// once the HTTP version reaches HttpHeader.GetVersion20(), otherwise under ConfigKeys.Known04, and then
    /// clears the chunked flag.
    /// </summary>
    public void SetContentLength(long length) {
        if (length >= 0L) {
            Headers().SetValue(GetHttpVersion() >= HttpHeader.GetVersion20() ? ConfigKeys.Known05 : ConfigKeys.Known04, length.ToString());
            SetChunked(false);
        } else {
            Headers().Remove(ConfigKeys.Known04);
            Headers().Remove(ConfigKeys.Known05);
        }
    }

    public string? ContentEncodingValue {
        get {
            string? value = Headers().GetValue(ConfigKeys.Known20);
            return value?.Trim();
        }
    }

    public Encoding GetEncoding() {
        return HttpParsingHelpers.ResolveCharset(ContentType);
    }

    public string? ContentType {
        get {
            return Headers().GetValue(ConfigKeys.Known06);
        }
        set {
            Headers().SetValue(ConfigKeys.Known06, value);
        }
    }

    public bool IsChunked() {
        string? value = Headers().GetValue(ConfigKeys.Known26);
        return value != null && ByteFormatter.ContainsIgnoreCase(value, ConfigKeys.Known27.Value);
    }

    /// <summary>
    /// Turning the flag on also removes the length header, since a chunked body has no fixed
    /// length; turning it off leaves the length header untouched.
    /// </summary>
    public void SetChunked(bool value) {
        if (value) {
            Headers().SetValue(ConfigKeys.Known26, ConfigKeys.Known27);
            SetContentLength(-1L);
        } else {
            Headers().Remove(ConfigKeys.Known26);
        }
    }

    public byte[]? GetBytes() {
        PrepareContent(true);
        return Bytes;
    }

    /// <summary>
    /// Clearing the cached text makes the next GetText decode the new bytes; the length header is
    /// then recomputed.
    /// </summary>
    internal void SetBytes(byte[]? bytes) {
        Bytes = bytes;
        cachedText = null;
        UpdateLength();
    }

    public string GetText() {
        // The decoded text is cached, so a later ContentType change does not re-decode until
        // SetBytes or ResetIfNotCached clears it.
        if (cachedText == null) {
            cachedText = GetEncoding().GetString(GetBytes() ?? Array.Empty<byte>());
        }
        return cachedText;
    }

    public bool IsBodyRead() {
        return bodyRead;
    }

    internal void SetBodyRead(bool value) {
        bodyRead = value;
    }

    internal bool IsTransferred() {
        return transferred;
    }

    internal void SetTransferred(bool value) {
        transferred = value;
    }

    internal bool HasBytes() {
        return Bytes != null;
    }

    internal bool IsBodyReceived() {
        return bodyReceived;
    }

    internal void SetBodyReceived(bool value) {
        bodyReceived = value;
    }

    internal bool IsBodySent() {
        return bodySent;
    }

    internal void SetBodySent(bool value) {
        bodySent = value;
    }

    internal byte[] EncodeWith(ContentEncoding encoding, byte[] data) {
        using (MemoryStream output = new MemoryStream()) {
            // The final true argument is passed to BodyCompressor.OpenCompressor alongside the output stream, which is
            // still read after this using block ends.
            using (Stream stream = BodyCompressor.OpenCompressor(encoding, output, true)) {
                stream.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }
    }

    /// <summary>
    /// Returns null when no body has been read or buffered. An empty body sets the length to 0
    /// and also returns null.
    /// </summary>
    internal byte[]? BuildBody() {
        if (!IsBodyRead() && Bytes == null) {
            return null;
        }
        bool chunked = IsChunked();
        // Both the chunked flag and the content encoding are read before HasContent and GetBytes run,
        // since those calls may change the headers.
        string? contentEncoding = ContentEncodingValue;
        if (!HasContent()) {
            SetContentLength(0L);
            return null;
        }
        byte[]? data = GetBytes();
        if (contentEncoding != null && data != null) {
            data = EncodeWith(ContentEncodingNames.Resolve(contentEncoding), data);
            // A chunked body keeps no length header, so only an unchunked one gets the encoded
            // size, for example 4096 bytes becoming 1200.
            if (!chunked) {
                SetContentLength(data.Length);
            } else {
                SetContentLength(-1L);
            }
        }
        return data;
    }

    internal void UpdateLength() {
        int length;
        if (!IsChunked()) {
            byte[]? bytes = Bytes;
            length = bytes == null ? 0 : bytes.Length;
        } else {
            length = -1;
        }
        SetContentLength(length);
    }

    /// <summary>
    /// Snapshots the header-derived state into fields so CopyFrom can pass it on without reading
    /// headers.
    /// </summary>
    internal void CacheHeaderState() {
        SetCachedHasContent(HasContent());
        SetCachedContentLength(GetContentLength());
        SetCachedIsChunked(IsChunked());
        CachedContentEncoding = ContentEncodingValue;
    }

    internal void CopyFrom(BufferedContent other) {
        SetCachedHasContent(other.GetCachedHasContent());
        SetCachedContentLength(other.GetCachedContentLength());
        SetCachedIsChunked(other.GetCachedIsChunked());
        CachedContentEncoding = other.CachedContentEncoding;
    }

    /// <summary>
    /// Bytes and text are dropped only when the body is not marked cached.
    /// </summary>
    internal void ResetIfNotCached() {
        if (!IsCached()) {
            Bytes = null;
            cachedText = null;
        }
    }

    public override string ToString() {
        return Describe();
    }
}
