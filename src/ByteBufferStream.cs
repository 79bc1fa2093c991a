using System;
using System.IO;

/// <summary>
/// An in-memory queue: writes append at the end, and reads remove from the front. Position and
/// Length are unsupported, since consumed bytes are gone.
/// </summary>
internal sealed class ByteBufferStream : Stream
{
    private readonly ByteQueue buffer;

    public ByteBufferStream()
    {
        buffer = new ByteQueue(0);
    }

    public int AvailableCount()
    {
        return buffer.GetCount();
    }

    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => true;

    public override void Flush()
    {
    }

    public override long Length => throw new NotSupportedException();

    public int ReadAvailable(byte[] A_0)
    {
        int num = Math.Min(buffer.GetCount(), A_0.Length);
        buffer.CopyTo(A_0, 0, num, 0);
        return num;
    }

    public override long Position
    {
        get
        {
            throw new NotSupportedException();
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    public int FillBuffer(byte[] A_0)
    {
        return Read(A_0, 0, A_0.Length);
    }

    /// <summary>
    /// Returns fewer bytes than requested when the buffer holds less, and 0 when it is empty, as
    /// the Stream contract allows.
    /// </summary>
    public override int Read(byte[] A_0, int A_1, int A_2)
    {
        int num = Math.Min(buffer.GetCount(), A_2);
        buffer.ReadInto(A_0, A_1, num, 0);
        return num;
    }

    public override int ReadByte()
    {
        if (buffer.GetCount() == 0)
        {
            return -1;
        }
        // Masking keeps the value in 0..255, so -1 can only mean empty.
        return buffer.ReadBytes(1, 0)[0] & 0xFF;
    }

    public override long Seek(long A_0, SeekOrigin A_2)
    {
        throw new NotSupportedException();
    }

    public override void SetLength(long A_0)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns the number of bytes actually discarded, which is never more than were held.
    /// </summary>
    public int Skip(int A_0)
    {
        int num = Math.Min(buffer.GetCount(), A_0);
        buffer.Discard(num);
        return num;
    }

    public void Append(byte[] A_0)
    {
        buffer.Append(A_0, 0, A_0.Length);
    }

    public override void Write(byte[] A_0, int A_1, int A_2)
    {
        buffer.Append(A_0, A_1, A_2);
    }

    public override void WriteByte(byte A_0)
    {
        buffer.Append(new byte[1] { A_0 }, 0, 1);
    }
}
