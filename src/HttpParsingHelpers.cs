/*
 * Parses pieces of HTTP messages: parameters of a media-type string split on ';', a host name
 * reduced to a wildcard form, and the request method at the start of a stream. SegmentEnumerator
 * yields the semicolon-separated segments as slices without allocating. Both parameter lookups use
 * it the same way and differ only in the key and in how the value is treated. ReadMethodAsync
 * peeks at up to 20 bytes and hands the text before the first space to ParseMethod, which matches
 * it against fixed method names.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

internal static class HttpParsingHelpers
{
    /// <summary>
    /// Falls back to HttpHeader.DefaultEncoding when mediaType is null, has no ConfigKeys.Known07
    /// parameter, or names an encoding that Encoding.GetEncoding rejects. The empty catch turns
    /// that exception into the fallback.
    /// </summary>
    internal static Encoding ResolveCharset(string? mediaType)
    {
        try
        {
            if (mediaType == null)
            {
                return HttpHeader.DefaultEncoding;
            }

            var builder = new SegmentEnumerator(mediaType.AsMemory());

            while (builder.MoveNextSegment())
            {
                var part = builder.GetCurrent();
                // Segments without '=' are skipped. The key is compared after trimming leading
                // whitespace only, so a space before ';' stays part of the previous segment's
                // value.
                var equalsIndex = part.Span.IndexOf('=');

                if (equalsIndex != -1 && ConfigKeys.Known07.Equals(part.Span[..equalsIndex].TrimStart()))
                {
                    // Support quoted strings
                    var valueSpan = part[(equalsIndex + 1)..].Span;

                    // A quoted empty value moves on to the next segment, so a later matching
                    // parameter can still supply the encoding.
                    if (valueSpan.Equals("\"\"", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    var valueMemory = part[(equalsIndex + 1)..];
                    // Quotes are stripped only when something lies between them, so a value
                    // "utf-8" becomes utf-8. Trailing whitespace is kept, and any name that
                    // GetEncoding rejects ends in the fallback.
                    if (valueMemory.Length > 2 && valueMemory.Span[0] == '"' && valueMemory.Span[^1] == '"')
                    {
                        valueMemory = valueMemory[1..^1];
                    }

                    return Encoding.GetEncoding(valueMemory.ToString());
                }
            }
        }
        catch
        {
        }

        return HttpHeader.DefaultEncoding;
    }

    internal static ReadOnlyMemory<char> FindCharsetSpan(string? mediaType)
    {
        if (mediaType != null)
        {
            var splitter = new SegmentEnumerator(mediaType.AsMemory());
            // Copy returns the struct by value, so builder advances independently of splitter.
            var builder = splitter.Copy();

            while (builder.MoveNextSegment())
            {
                var part = builder.GetCurrent();

                var equalsIndex = part.Span.IndexOf('=');

                // Matches the Known08 key and returns the first match as a slice of mediaType
                // without validating it; a quoted empty value is not skipped, and default (empty
                // memory) means no match.
                if (equalsIndex != -1 && ConfigKeys.Known08.Equals(part.Span[..equalsIndex].TrimStart()))
                {
                    var valueMemory = part[(equalsIndex + 1)..];
                    if (valueMemory.Length > 2 && valueMemory.Span[0] == '"' && valueMemory.Span[^1] == '"')
                    {
                        valueMemory = valueMemory[1..^1];
                    }

                    return valueMemory;
                }
            }
        }

        return default;
    }

    /// <summary>
    /// Returns str unchanged for IP addresses, when rootUrl is set, for two or fewer
    /// DotChar-separated labels, and when the first label holds ':'. Otherwise the first label is
    /// replaced by "*.", so hosts that differ only there share one name.
    /// </summary>
    internal static string NormalizeHostName(string str, bool rootUrl)
    {
        if (IPAddress.TryParse(str, out var ipAddr))
        {
            return str;
        }

        if (rootUrl)
        {
            return str;
        }

        var parts = str.Split(HostNameConstants.DotChar, StringSplitOptions.None);

        if (parts.Length > 2)
        {
            // A second label of three characters or fewer keeps the name as is, unless the first
            // label is already "*".
            if (parts[0] != "*" && parts[1].Length <= 3)
            {
                return str;
            }

            // dotIndex is the first separator, so only the first label is dropped and everything
            // after it is kept.
            var dotIndex = str.IndexOf(HostNameConstants.DotChar);
            var firstLabel = str.Substring(0, dotIndex);

            if (firstLabel.Contains(':'))
            {
                return str;
            }

            var rest = str.Substring(dotIndex + 1);

            return $"*.{rest}";
        }

        return str;
    }

    /// <summary>
    /// bufferPool's buffers must hold at least 20 bytes, and only that many are inspected. Succeeds once a space
    /// follows three or more letters or '-'. End of stream, a disallowed byte, or no space within
    /// 20 bytes gives Invalid.
    /// </summary>
    public static async ValueTask<KnownMethod> ReadMethodAsync(IPeekStream source, IBufferPool bufferPool, CancellationToken cancellationToken)
    {
        // Throws before renting a buffer when the pool's buffers are shorter than the 20 bytes the
        // loop may write.
        if (bufferPool.GetLength() < 20)
        {
            throw new Exception($"Cannot test contents of binary - stream is too small. Length = {20}");
        }

        var buffer = bufferPool.GetBytes(bufferPool.GetLength());
        try
        {
            var index = 0;
            while (index < 20)
            {
                // Each peek asks only for the 20 - index bytes still missing.
                var bytesRead = await source.PeekBytesAsync(buffer, index, index, 20 - index, cancellationToken);
                if (bytesRead <= 0)
                {
                    return KnownMethod.Invalid;
                }

                // bytesRead now marks the end of valid data in buffer, so the inner loop resumes
                // where the previous peek stopped.
                bytesRead += index;

                while (index < bytesRead)
                {
                    int value = buffer[index];
                    // index > 2 requires at least three characters before the space, so
                    // ParseMethod can read three bytes. A space at positions 0 to 2 fails the
                    // letter check below and gives Invalid. For "GET / HTTP/1.1" the space sits at
                    // index 3, so "GET" is parsed.
                    if (value == ' ' && index > 2)
                    {
                        return ParseMethod(buffer.AsSpan(0, index));
                    }

                    var ch = (char)value;
                    // Accepts 'A'-'Z', 'a'-'z' and '-', and rejects the six punctuation characters
                    // that lie between 'Z' and 'a'.
                    if ((ch < 'A' || ch > 'z' || (ch > 'Z' && ch < 'a')) && ch != '-')
                    {
                        return KnownMethod.Invalid;
                    }

                    index++;
                }
            }

            return KnownMethod.Invalid;
        }
        finally
        {
            // Hands buffer back to bufferPool on every path, including early returns and exceptions.
            bufferPool.SetBytes(buffer);
        }
    }

    private static KnownMethod ParseMethod(ReadOnlySpan<byte> method)
    {
        var first = method[0];
        var second = method[1];
        var third = method[2];

        // Matching is case-sensitive against uppercase names; lowercase text, other lengths or
        // close misses give Unknown, never Invalid.
        switch (method.Length)
        {
            case 3:
                if (first == 'G')
                {
                    return second == 'E' && third == 'T' ? KnownMethod.Get : KnownMethod.Unknown;
                }

                if (first == 'P')
                {
                    if (second == 'U')
                    {
                        return third == 'T' ? KnownMethod.Put : KnownMethod.Unknown;
                    }

                    if (second == 'R')
                    {
                        return third == 'I' ? KnownMethod.Pri : KnownMethod.Unknown;
                    }
                }

                break;
            case 4:
                if (first == 'H')
                {
                    return second == 'E' && third == 'A' && method[3] == 'D' ? KnownMethod.Head : KnownMethod.Unknown;
                }

                if (first == 'P')
                {
                    return second == 'O' && third == 'S' && method[3] == 'T' ? KnownMethod.Post : KnownMethod.Unknown;
                }

                break;
            case 5:
                if (first == 'T')
                {
                    return second == 'R' && third == 'A' && method[3] == 'C' && method[4] == 'E' ? KnownMethod.Trace : KnownMethod.Unknown;
                }

                break;
            case 6:
                if (first == 'D')
                {
                    return second == 'E' && third == 'L' && method[3] == 'E' && method[4] == 'T' && method[5] == 'E' ? KnownMethod.Delete : KnownMethod.Unknown;
                }

                break;
            case 7:
                if (first == 'C')
                {
                    return second == 'O' && third == 'N' && method[3] == 'N' && method[4] == 'E' && method[5] == 'C' && method[6] == 'T' ? KnownMethod.Connect : KnownMethod.Unknown;
                }

                if (first == 'O')
                {
                    return second == 'P' && third == 'T' && method[3] == 'I' && method[4] == 'O' && method[5] == 'N' && method[6] == 'S' ? KnownMethod.Options : KnownMethod.Unknown;
                }

                break;
        }

        return KnownMethod.Unknown;
    }

    /// <summary>
    /// Walks text one segment at a time; current holds a segment only after MoveNextSegment has
    /// returned true.
    /// </summary>
    private struct SegmentEnumerator
    {
        private readonly ReadOnlyMemory<char> text;
        private int position;
        private ReadOnlyMemory<char> current;

        public SegmentEnumerator(ReadOnlyMemory<char> text)
        {
            this.text = text;
            current = default;
            position = 0;
        }

        public SegmentEnumerator Copy()
        {
            return this;
        }

        public bool MoveNextSegment()
        {
            // Using > rather than >= yields a final empty segment after a trailing ';', and one
            // empty segment for empty text. For "a;b" it yields "a" with position 2, then "b" with
            // position 4, then false.
            if (position > text.Length)
            {
                return false;
            }

            var end = text.Span.Slice(position).IndexOf(';');
            if (end == -1)
            {
                end = text.Length;
            }
            else
            {
                end += position;
            }

            current = text.Slice(position, end - position);
            position = end + 1;
            return true;
        }

        public readonly ReadOnlyMemory<char> GetCurrent()
        {
            return current;
        }
    }
}
