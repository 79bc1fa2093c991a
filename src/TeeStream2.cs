using System.IO;

/// <summary>
/// Passes every call to the inner stream and copies bytes read into readSink and bytes written into
/// writeSink. Either sink may be null.
/// </summary>
internal sealed class TeeStream2 : System.IO.Stream
{
    protected readonly System.IO.Stream inner;

    protected readonly KeyMaterial readSink;

    protected readonly KeyMaterial writeSink;

    public TeeStream2(System.IO.Stream stream, KeyMaterial readTarget, KeyMaterial writeTarget)
    {
        inner = stream;
        readSink = readTarget;
        writeSink = writeTarget;
    }

    public KeyMaterial GetReadSink()
    {
        TeeStream2 self = this;
        KeyMaterial sink = self.readSink;
        return sink;
    }

    public KeyMaterial GetWriteSink()
    {
        TeeStream2 self = this;
        KeyMaterial sink = self.writeSink;
        return sink;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // Only the bytes actually read are copied, so a 0 at end of stream adds nothing.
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
        // The -1 end-of-stream value is never passed to the sink.
        if (readSink != null && value >= 0)
        {
            readSink.AppendByte((byte)value);
        }
        return value;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        TeeStream2 self = this;
        if (self.writeSink != null && count > 0)
        {
            TeeStream2 target = this;
            // The sink receives the bytes before the inner write, so it has them even if that
            // write throws.
            target.writeSink.AppendBytes(buffer, offset, count);
        }
        inner.Write(buffer, offset, count);
    }

    public override void WriteByte(byte value)
    {
        TeeStream2 self = this;
        if (self.writeSink != null)
        {
            TeeStream2 target = this;
            KeyMaterial sink = target.writeSink;
            byte data = value;
            sink.AppendByte(data);
        }
        inner.WriteByte(value);
    }

    public override bool CanRead
    {
        get
        {
            TeeStream2 self = this;
            bool result = self.inner.CanRead;
            return result;
        }
    }

    public override bool CanWrite
    {
        get
        {
            TeeStream2 self = this;
            bool result = self.inner.CanWrite;
            return result;
        }
    }

    public override bool CanSeek
    {
        get
        {
            TeeStream2 self = this;
            bool result = self.inner.CanSeek;
            return result;
        }
    }

    public override long Length
    {
        get
        {
            TeeStream2 self = this;
            long result = self.inner.Length;
            return result;
        }
    }

    /// <summary>
    /// Moving the position does not touch the sinks. Bytes read again after a seek are appended
    /// again.
    /// </summary>
    public override long Position
    {
        get
        {
            TeeStream2 self = this;
            long result = self.inner.Position;
            return result;
        }
        set
        {
            TeeStream2 self = this;
            System.IO.Stream stream = self.inner;
            long position = value;
            stream.Position = position;
        }
    }

    public override void Close()
    {
        // The sinks are left as they are here.
        ListFactory.whq(inner);
        base.Close();
    }

    public override void Flush()
    {
        TeeStream2 self = this;
        self.inner.Flush();
    }

    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
        TeeStream2 self = this;
        System.IO.Stream stream = self.inner;
        long target = offset;
        System.IO.SeekOrigin seekOrigin = origin;
        long result = stream.Seek(target, seekOrigin);
        return result;
    }

    public override void SetLength(long value)
    {
        TeeStream2 self = this;
        System.IO.Stream stream = self.inner;
        long length = value;
        stream.SetLength(length);
    }
}
