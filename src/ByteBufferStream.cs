/*
 * An in-memory stream over a ByteQueue: Write, WriteByte and Append add bytes to the queue, and
 * Read, ReadByte and Skip draw from it. Length, Position, Seek and SetLength throw
 * NotSupportedException because nothing is addressable by position.
 */
using System;
using System.IO;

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

    /// <summary>
    /// There is no device behind the queue, so there is nothing to flush.
    /// </summary>
    public override void Flush()
    {
    }

    public override long Length => throw new NotSupportedException();

    public int ReadAvailable(byte[] destination)
    {
        int num = Math.Min(buffer.GetCount(), destination.Length);
        buffer.CopyTo(destination, 0, num, 0);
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

    public int FillBuffer(byte[] destination)
    {
        return Read(destination, 0, destination.Length);
    }

    public override int Read(byte[] destination, int offset, int count)
    {
        // The request is clamped to the queued count. With 5 bytes queued and count 8, five are
        // read and 5 is returned; an empty queue returns 0, which Stream callers read as end of
        // data.
        int num = Math.Min(buffer.GetCount(), count);
        buffer.ReadInto(destination, offset, num, 0);
        return num;
    }

    public override int ReadByte()
    {
        if (buffer.GetCount() == 0)
        {
            return -1;
        }
        // The mask keeps the result in 0..255, so byte 0x80 reads as 128 and stays distinct from
        // the -1 end marker.
        return buffer.ReadBytes(1, 0)[0] & 0xFF;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    public int Skip(int count)
    {
        int num = Math.Min(buffer.GetCount(), count);
        buffer.Discard(num);
        return num;
    }

    public void Append(byte[] data)
    {
        buffer.Append(data, 0, data.Length);
    }

    public override void Write(byte[] source, int offset, int count)
    {
        buffer.Append(source, offset, count);
    }

    public override void WriteByte(byte value)
    {
        buffer.Append(new byte[1] { value }, 0, 1);
    }
}
