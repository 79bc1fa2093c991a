/*
 * Buffers bytes in one array as a first-in first-out window described by offset and count. Appends
 * grow the array to power-of-two sizes, and Trim shrinks it. Readers either peek (CopyTo, WriteTo)
 * or consume (Discard, ReadStream, ReadInto, ReadBytes). Consuming only moves offset forward and
 * leaves the bytes in place until a later append compacts the array or replaces it. The second
 * constructor wraps a caller's array as a read-only window, and Append refuses to write to it.
 */
using System;

internal sealed class ByteQueue
{
    private byte[] buffer;

    /// <summary>
    /// Index of the first unread byte. The consumed space before it is reclaimed by Append when the
    /// tail runs out of room.
    /// </summary>
    private int offset;

    private int count;

    /// <summary>
    /// Set only by the wrapping constructor, and checked only by Append.
    /// </summary>
    private bool readOnly;

    public ByteQueue(int capacity)
    {
        // A zero capacity uses the shared Serializer.zyk array instead of allocating, so the first
        // Append that needs room replaces it.
        buffer = ((capacity == 0) ? Serializer.zyk : new byte[capacity]);
    }

    public ByteQueue(byte[] data, int dataOffset, int length)
    {
        buffer = data;
        offset = dataOffset;
        count = length;
        readOnly = true;
    }

    /// <summary>
    /// Copies the highest set bit into every lower bit, then adds one, giving the smallest power of
    /// two strictly greater than value. For example, 5 (101) becomes 7 and then 8, 8 becomes 15 and
    /// then 16, and 0 gives 1.
    /// </summary>
    public static int NextPowerOfTwo(int value)
    {
        value |= value >> 1;
        value |= value >> 2;
        value |= value >> 4;
        value |= value >> 8;
        value |= value >> 16;
        return value + 1;
    }

    public void Append(byte[] data, int dataOffset, int length)
    {
        if (readOnly)
        {
            throw new System.InvalidOperationException(StringTable.GetString(928593164));
        }
        // This runs only when the tail has no room. If the next power of two above the unread
        // count plus the new length still fits the current array, the unread bytes are slid to the
        // front instead. With a 16-byte array, offset 10, count 4 and 4 new bytes, 18 exceeds 16,
        // but NextPowerOfTwo(8) is 16, so the bytes are compacted to index 0.
        if (offset + count + length > buffer.Length)
        {
            int size = NextPowerOfTwo(count + length);
            if (size > buffer.Length)
            {
                byte[] grown = new byte[size];
                System.Array.Copy(buffer, offset, grown, 0, count);
                buffer = grown;
            }
            else
            {
                System.Array.Copy(buffer, offset, buffer, 0, count);
            }
            offset = 0;
        }
        System.Array.Copy(data, dataOffset, buffer, offset + count, length);
        count += length;
    }

    public int GetCount()
    {
        return count;
    }

    public void WriteTo(System.IO.Stream output, int length)
    {
        if (length <= count)
        {
            output.Write(buffer, offset, length);
            return;
        }
        throw new System.InvalidOperationException(StringTable.GetString(928593186) + length + StringTable.GetString(928593359) + count);
    }

    /// <summary>
    /// The first skip bytes after the read position are passed over, and nothing is consumed.
    /// </summary>
    public void CopyTo(byte[] destination, int destinationOffset, int length, int skip)
    {
        if (destination.Length - destinationOffset < length)
        {
            throw new System.ArgumentException(StringTable.GetString(928593367) + destination.Length + StringTable.GetString(928593377) + length + StringTable.GetString(928708120));
        }
        if (count - skip < length)
        {
            throw new System.InvalidOperationException(StringTable.GetString(928593310));
        }
        System.Array.Copy(buffer, offset + skip, destination, destinationOffset, length);
    }

    public System.IO.MemoryStream ReadStream(int length)
    {
        if (length > count)
        {
            throw new System.InvalidOperationException(StringTable.GetString(928593312) + length + StringTable.GetString(928593359) + count);
        }
        int start = offset;
        count -= length;
        offset += length;
        // The returned stream reads directly over this region of the queue's array rather than
        // over a copy.
        return new System.IO.MemoryStream(buffer, start, length, false);
    }

    public void Discard(int length)
    {
        if (length > count)
        {
            throw new System.InvalidOperationException(StringTable.GetString(928592973) + length + StringTable.GetString(928593359) + count);
        }
        count -= length;
        offset += length;
    }

    public void ReadInto(byte[] destination, int destinationOffset, int length, int skip)
    {
        CopyTo(destination, destinationOffset, length, skip);
        // Consumes the skipped prefix as well as the copied bytes.
        Discard(skip + length);
    }

    public byte[] ReadBytes(int length, int skip)
    {
        byte[] result = new byte[length];
        ReadInto(result, 0, length, skip);
        return result;
    }

    public void Trim()
    {
        if (count == 0)
        {
            buffer = Serializer.zyk;
            offset = 0;
            return;
        }
        // NextPowerOfTwo is strictly greater than count, so the new array always holds every
        // unread byte. The array is replaced only when that size is smaller than the current one.
        int size = NextPowerOfTwo(count);
        if (size < buffer.Length)
        {
            byte[] trimmed = new byte[size];
            System.Array.Copy(buffer, offset, trimmed, 0, count);
            buffer = trimmed;
            offset = 0;
        }
    }
}
