/*
 * Wraps a stream and mirrors its traffic into two KeyMaterial sinks: bytes actually read go to the
 * read sink, and bytes written go to the write sink. Either sink may be null, which skips that
 * direction. All capability, position, seek, length and flush members delegate to the inner
 * stream. Seeking back and reading again therefore appends those bytes to the read sink a second
 * time.
 */
using System.IO;

internal sealed class TeeStream : System.IO.Stream
{
    protected readonly System.IO.Stream inner;

    protected readonly KeyMaterial readSink;

    protected readonly KeyMaterial writeSink;

    public TeeStream(System.IO.Stream stream, KeyMaterial readTarget, KeyMaterial writeTarget)
    {
        inner = stream;
        readSink = readTarget;
        writeSink = writeTarget;
    }

    public KeyMaterial GetReadSink()
    {
        return readSink;
    }

    public KeyMaterial GetWriteSink()
    {
        return writeSink;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // Only the number of bytes actually returned is mirrored. A short read records fewer bytes
        // than requested, and end of stream (0) records none.
        int read = inner.Read(buffer, offset, count);
        if (readSink != null && read > 0)
        {
            readSink.AppendBytes(buffer, offset, read);
        }
        return read;
    }

    public override int ReadByte()
    {
        int value = inner.ReadByte();
        // -1 marks end of stream and is not recorded.
        if (readSink != null && value >= 0)
        {
            readSink.AppendByte((byte)value);
        }
        return value;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        // The sink is fed before the inner write, so it already holds the bytes if the inner write
        // throws.
        if (writeSink != null && count > 0)
        {
            writeSink.AppendBytes(buffer, offset, count);
        }
        inner.Write(buffer, offset, count);
    }

    public override void WriteByte(byte value)
    {
        if (writeSink != null)
        {
            writeSink.AppendByte(value);
        }
        inner.WriteByte(value);
    }

    public override bool CanRead
    {
        get
        {
            return inner.CanRead;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return inner.CanWrite;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return inner.CanSeek;
        }
    }

    public override long Length
    {
        get
        {
            return inner.Length;
        }
    }

    public override long Position
    {
        get
        {
            return inner.Position;
        }
        set
        {
            inner.Position = value;
        }
    }

    public override void Close()
    {
        // The inner stream is passed to ListFactory.whq before the base close runs.
        ListFactory.whq(inner);
        base.Close();
    }

    public override void Flush()
    {
        inner.Flush();
    }

    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
        return inner.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        inner.SetLength(value);
    }
}
