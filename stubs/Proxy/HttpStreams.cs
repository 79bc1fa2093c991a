// Stand-in for the proxy library's buffered HTTP streams, which the build lacks: line reading,
// peeking, head and body writing and body relaying over a client or server connection, and the
// buffer pool. Written from the callers in src/; only the members they use.
#nullable enable
using System;
using System.Buffers;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal interface ILineReader
{
    /// <summary>One line without its line break; null at the end of the stream.</summary>
    ValueTask<string?> ReadLineAsync(CancellationToken cancellationToken = default);
}

/// <summary>Looks ahead into a stream without consuming what it reads.</summary>
internal interface IPeekStream
{
    ValueTask<int> PeekByteAsync(int index, CancellationToken cancellationToken);

    ValueTask<int> PeekBytesAsync(byte[] buffer, int offset, int index, int count, CancellationToken cancellationToken);

    /// <summary>Buffers up to and including index; -1 when the stream ends first.</summary>
    ValueTask<int> LoadUntilAsync(int index, CancellationToken cancellationToken);

    byte ByteAt(int index);
}

internal sealed class DefaultBufferPool : IBufferPool
{
    private const int BufferSize = 8192;

    public int GetLength() => BufferSize;

    public byte[] GetBytes() => ArrayPool<byte>.Shared.Rent(BufferSize);

    public byte[] GetBytes(int count) => ArrayPool<byte>.Shared.Rent(count);

    public void SetBytes(byte[] data) => ArrayPool<byte>.Shared.Return(data);

    public void Dispose()
    {
    }
}

/// <summary>
/// A stream over a connection with a read buffer in front, so lines can be read and bytes peeked
/// before the rest is handed on (to SslStream, for example).
/// </summary>
internal class HttpStream : Stream, IHttpStreamReader, IAsyncByteSink, IPeekStream
{
    private readonly Stream stream;
    private readonly IBufferPool bufferPool;
    private readonly bool leaveOpen;
    private byte[] buffer;
    private int start;
    private int end;
    private bool closed;

    internal HttpStream(ProxyServer server, Stream stream, IBufferPool bufferPool, CancellationToken cancellationToken, bool leaveOpen)
    {
        this.stream = stream;
        this.bufferPool = bufferPool;
        this.leaveOpen = leaveOpen;
        buffer = new byte[bufferPool.GetLength()];
    }

    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => true;

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    public bool IsOpen() => !closed;

    /// <summary>Reads until at least count bytes are buffered; false when the stream ends first.</summary>
    private async ValueTask<bool> FillAsync(int count, CancellationToken cancellationToken)
    {
        while (end - start < count)
        {
            if (start > 0)
            {
                Buffer.BlockCopy(buffer, start, buffer, 0, end - start);
                end -= start;
                start = 0;
            }
            if (end == buffer.Length || count > buffer.Length)
            {
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, count));
            }
            int read = await stream.ReadAsync(buffer.AsMemory(end), cancellationToken);
            if (read == 0)
            {
                closed = true;
                return false;
            }
            end += read;
        }
        return true;
    }

    public async ValueTask<string?> ReadLineAsync(CancellationToken cancellationToken = default)
    {
        int scanned = 0;
        while (true)
        {
            int newline = Array.IndexOf(buffer, (byte)'\n', start + scanned, end - start - scanned);
            if (newline >= 0)
            {
                int length = newline - start;
                if (length > 0 && buffer[newline - 1] == '\r')
                {
                    length--;
                }
                string line = HttpHeader.GetEncoding().GetString(buffer, start, length);
                start = newline + 1;
                return line;
            }
            scanned = end - start;
            if (!await FillAsync(end - start + 1, cancellationToken))
            {
                if (end == start)
                {
                    return null;
                }
                string rest = HttpHeader.GetEncoding().GetString(buffer, start, end - start);
                start = end;
                return rest;
            }
        }
    }

    public async ValueTask<int> PeekByteAsync(int index, CancellationToken cancellationToken)
    {
        return await FillAsync(index + 1, cancellationToken) ? buffer[start + index] : -1;
    }

    public async ValueTask<int> PeekBytesAsync(byte[] target, int offset, int index, int count, CancellationToken cancellationToken)
    {
        if (!await FillAsync(index + 1, cancellationToken))
        {
            return 0;
        }
        int available = Math.Min(count, end - start - index);
        Buffer.BlockCopy(buffer, start + index, target, offset, available);
        return available;
    }

    public async ValueTask<int> LoadUntilAsync(int index, CancellationToken cancellationToken)
    {
        return await FillAsync(index + 1, cancellationToken) ? end - start : -1;
    }

    public byte ByteAt(int index) => buffer[start + index];

    public override int Read(byte[] target, int offset, int count)
    {
        if (end > start)
        {
            int taken = Math.Min(count, end - start);
            Buffer.BlockCopy(buffer, start, target, offset, taken);
            start += taken;
            return taken;
        }
        int read = stream.Read(target, offset, count);
        closed |= read == 0 && count > 0;
        return read;
    }

    public override Task<int> ReadAsync(byte[] target, int offset, int count, CancellationToken cancellationToken)
    {
        return ReadAsync(target.AsMemory(offset, count), cancellationToken).AsTask();
    }

    public override async ValueTask<int> ReadAsync(Memory<byte> target, CancellationToken cancellationToken = default)
    {
        if (end > start)
        {
            int taken = Math.Min(target.Length, end - start);
            buffer.AsMemory(start, taken).CopyTo(target);
            start += taken;
            return taken;
        }
        int read = await stream.ReadAsync(target, cancellationToken);
        closed |= read == 0 && target.Length > 0;
        return read;
    }

    public override void Write(byte[] data, int offset, int count) => stream.Write(data, offset, count);

    public override Task WriteAsync(byte[] data, int offset, int count, CancellationToken cancellationToken) => stream.WriteAsync(data, offset, count, cancellationToken);

    public override ValueTask WriteAsync(ReadOnlyMemory<byte> data, CancellationToken cancellationToken = default) => stream.WriteAsync(data, cancellationToken);

    public override void Flush() => stream.Flush();

    public override Task FlushAsync(CancellationToken cancellationToken) => stream.FlushAsync(cancellationToken);

    ValueTask IAsyncByteSink.FlushAsync(CancellationToken cancellationToken) => new ValueTask(stream.FlushAsync(cancellationToken));

    public ValueTask WriteLineAsync(string line, CancellationToken cancellationToken)
    {
        return stream.WriteAsync(HttpHeader.GetEncoding().GetBytes(line + "\r\n"), cancellationToken);
    }

    internal async Task WriteHeadersAsync(RecordWriter writer, CancellationToken cancellationToken)
    {
        await stream.WriteAsync(writer.GetBytes(), cancellationToken);
        await stream.FlushAsync(cancellationToken);
    }

    internal async Task WriteBodyAsync(byte[]? body, bool isChunked, CancellationToken cancellationToken)
    {
        if (isChunked)
        {
            if (body != null && body.Length > 0)
            {
                await WriteLineAsync(body.Length.ToString("x", CultureInfo.InvariantCulture), cancellationToken);
                await stream.WriteAsync(body, cancellationToken);
                await WriteLineAsync(string.Empty, cancellationToken);
            }
            await WriteLineAsync("0", cancellationToken);
            await WriteLineAsync(string.Empty, cancellationToken);
        }
        else if (body != null)
        {
            await stream.WriteAsync(body, cancellationToken);
        }
        await stream.FlushAsync(cancellationToken);
    }

    /// <summary>Writes the head that writer has begun, with the message's headers, then a body already read.</summary>
    internal async Task WriteMessageAsync(BufferedContent message, RecordWriter writer, CancellationToken cancellationToken)
    {
        byte[]? body = message.BuildBody();
        writer.WriteHeaders(message.Headers(), true, null, null);
        await WriteHeadersAsync(writer, cancellationToken);
        if (body != null)
        {
            await WriteBodyAsync(body, message.IsChunked(), cancellationToken);
            message.SetBodySent(true);
        }
    }

    /// <summary>
    /// Relays one body from this stream to sink: chunked (re-chunked as it is read), a known
    /// length, or, with length -1, everything up to the end of the stream.
    /// </summary>
    public async Task SendAsync(IAsyncByteSink sink, bool isChunked, long length, bool isRequest, SessionEventArgs session, CancellationToken cancellationToken)
    {
        ChunkedStream body = new ChunkedStream(this, bufferPool, isChunked, length);
        byte[] chunk = bufferPool.GetBytes();
        try
        {
            int read;
            while ((read = await body.ReadAsync(chunk, 0, chunk.Length, cancellationToken)) > 0)
            {
                if (isChunked)
                {
                    await sink.WriteLineAsync(read.ToString("x", CultureInfo.InvariantCulture), cancellationToken);
                }
                await sink.WriteAsync(chunk, 0, read, cancellationToken);
                if (isChunked)
                {
                    await sink.WriteLineAsync(string.Empty, cancellationToken);
                }
            }
            if (isChunked)
            {
                await sink.WriteLineAsync("0", cancellationToken);
                await sink.WriteLineAsync(string.Empty, cancellationToken);
            }
            await sink.FlushAsync(cancellationToken);
        }
        finally
        {
            bufferPool.SetBytes(chunk);
        }
    }

    /// <summary>Relays the body of message, delimited as its headers say.</summary>
    internal Task CopyBodyAsync(BufferedContent message, bool useOriginalHeaderValues, IAsyncByteSink writer, ReconnectMode mode, bool isRequest, SessionEventArgs session, CancellationToken cancellationToken)
    {
        long length = isRequest
            ? BodyFraming.GetRequestLength((HttpRequest)message)
            : BodyFraming.GetResponseLength((HttpResponse)message, session.GetExchange().GetRequest().GetMethod());
        if (length == 0)
        {
            return Task.CompletedTask;
        }
        bool isChunked = length == BodyFraming.Chunked;
        return SendAsync(writer, isChunked, isChunked ? -1 : length, isRequest, session, cancellationToken);
    }

    /// <summary>Reads the body of message, delimited as its headers say.</summary>
    internal async Task<byte[]> ReadBodyAsync(BufferedContent message, bool isRequest, SessionEventArgs session, CancellationToken cancellationToken)
    {
        MemoryStream output = new MemoryStream();
        await CopyBodyAsync(message, false, new BodySink(output), ReconnectMode.None, isRequest, session, cancellationToken);
        return output.ToArray();
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        closed = true;
        if (disposing && !leaveOpen)
        {
            stream.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>Collects a body that is read rather than relayed; chunk framing is dropped.</summary>
    internal sealed class BodySink : IAsyncByteSink
    {
        private readonly Stream output;

        internal BodySink(Stream output)
        {
            this.output = output;
        }

        public bool IsOpen() => true;

        public void Write(byte[] data, int offset, int count) => output.Write(data, offset, count);

        public Task WriteAsync(byte[] data, int offset, int count, CancellationToken cancellationToken) => output.WriteAsync(data, offset, count, cancellationToken);

        public ValueTask FlushAsync(CancellationToken cancellationToken) => default;

        public ValueTask WriteLineAsync(string line, CancellationToken cancellationToken) => default;
    }
}

/// <summary>The stream to a server: status line, headers and bodies of its responses.</summary>
internal sealed class HttpServerStream : HttpStream
{
    internal HttpServerStream(ProxyServer server, Stream stream, IBufferPool bufferPool, CancellationToken cancellationToken) : base(server, stream, bufferPool, cancellationToken, false)
    {
    }

    internal async Task<StatusInfo> ReadResponseStatusAsync(CancellationToken cancellationToken)
    {
        string? line = await ReadLineAsync(cancellationToken);
        if (line == null)
        {
            throw new IOException("The server closed the connection without a response.");
        }
        HttpResponse.ParseStatusLine(line, out Version version, out int statusCode, out string message);
        return new StatusInfo { Version = version, StatusCode = statusCode, Description = message };
    }

    internal bool IsAlive() => IsOpen();
}
