using System;
using System.ComponentModel;
using System.Globalization;

[TypeConverter(typeof(ExpandableObjectConverter))]
public class HttpResponse : BufferedContent
{
    private string requestMethod;
    private string statusDescription = string.Empty;

    public HttpResponse()
    {
    }

    public HttpResponse(byte[] bytes)
    {
        SetBytes(bytes);
    }

    public int StatusCode { get; set; }

    public string GetStatusDescription()
    {
        return statusDescription;
    }

    public void SetStatusDescription(string value)
    {
        statusDescription = value;
    }

    internal string GetRequestMethod()
    {
        return requestMethod;
    }

    internal void SetRequestMethod(string value)
    {
        requestMethod = value;
    }

    /// <summary>
    /// A zero length always means no body. A positive length, a chunked message or a
    /// non-transient one always means a body.
    /// </summary>
    public override bool HasContent()
    {
        if (GetRequestMethod() == StringTable.GetString(928632638))
            return false;

        long length = GetContentLength();
        if (length == 0L)
            return false;

        if (IsChunked() || length > 0L || !IsTransient())
            return true;

        // Reaching here means the length is negative (unknown), the message is not chunked and
        // it is transient.
        if (GetContentLength() == -1L && GetHttpVersion() == HttpHeader.GetVersion20())
            return true;

        return IsTransient() && GetHttpVersion() == HttpHeader.GetVersion10();
    }

    public bool IsTransient()
    {
        string value = Headers().GetValue(ConfigKeys.Known01);
        if (value != null && ByteFormatter.EqualsIgnoreCase(value, ConfigKeys.Known02.Value))
            return false;
        return true;
    }

    public override string Describe()
    {
        RecordWriter writer = new RecordWriter();
        // Writes the status line before the headers.
        writer.WriteStatusLine(GetHttpVersion(), StatusCode, GetStatusDescription());
        writer.WriteHeaders(Headers(), true, null, null);
        return writer.GetText(HttpHeader.GetEncoding());
    }

    internal override void PrepareContent(bool requirePrepared = true)
    {
        // Content already held as bytes needs no preparation.
        if (Bytes != null)
            return;

        if (!HasContent())
            throw new MessageFormatException(StringTable.GetString(928632627));

        // The non-short-circuit '&' always calls IsBodyRead; this throws only when the body
        // is unread and requirePrepared is true.
        if (!IsBodyRead() & requirePrepared)
            throw new Exception(StringTable.GetString(928632785));
    }

    /// <summary>
    /// Splits on the first two spaces: "V 404 Not Found" gives 404 and "Not Found", with further
    /// spaces kept in the message.
    /// </summary>
    internal static void ParseStatusLine(string line, out Version version, out int statusCode, out string message)
    {
        int first = line.IndexOf(' ');
        // A line with no space at all is rejected, and the line is appended to the exception text.
        if (first == -1)
            throw new Exception(StringTable.GetString(928632425) + line);

        ReadOnlySpan<char> prefix = line.AsSpan(0, first);
        // Any prefix other than the one string-table value (compared ignoring case) keeps the
        // default version.
        version = HttpHeader.GetVersion11();
        if (ByteFormatter.EqualsIgnoreCase(prefix, StringTable.GetString(928632621).AsSpan()))
            version = HttpHeader.GetVersion10();

        int second = line.IndexOf(' ', first + 1);
        if (second != -1)
        {
            // int.Parse throws on a non-numeric or out-of-range code.
            statusCode = int.Parse(line.AsSpan(first + 1, second - first - 1), NumberStyles.Integer, null);
            message = line.AsSpan(second + 1).ToString();
        }
        else
        {
            statusCode = int.Parse(line.AsSpan(first + 1), NumberStyles.Integer, null);
            message = string.Empty;
        }
    }
}
