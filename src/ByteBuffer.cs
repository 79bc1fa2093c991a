/*
 * A byte queue whose live bytes sit at buffer[offset .. offset + count). Append writes after them,
 * growing or compacting the array as needed. Skip, TakeSegment and ReadInto consume from the front
 * by moving offset forward, while CopyBytes and ReadUInt32 only look. A buffer built over caller
 * data is fixed size and refuses appends.
 */
using System;
using System.IO;

internal sealed class ByteBuffer
{
	private byte[] buffer;

	private int offset;

	private int count;

	private bool fixedSize;

	public ByteBuffer(int capacity)
	{
		buffer = ((capacity == 0) ? HandshakeHelper.EmptyBytes : new byte[capacity]);
	}

	public ByteBuffer(byte[] data, int dataOffset, int dataCount)
	{
		buffer = data;
		offset = dataOffset;
		count = dataCount;
		fixedSize = true;
	}

	/// <summary>
	/// Spreads the highest set bit into every lower bit, then adds one, giving the next power of
	/// two strictly above a positive value: 5 becomes 7 then 8, and 8 becomes 15 then 16.
	/// </summary>
	public static int RoundUpToPowerOfTwo(int value)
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
		if (fixedSize)
		{
			throw new InvalidOperationException(StringTable.GetString(928593164));
		}
		// When the tail has no room, a new array is made only if the rounded size exceeds the
		// current one; otherwise the live bytes move to the start. With length 16, offset 10,
		// count 4 and 5 bytes to add, the rounded size is 16, so the bytes move to offset 0 and
		// the new ones land at 4.
		if (offset + count + length > buffer.Length)
		{
			int newSize = RoundUpToPowerOfTwo(count + length);
			if (newSize > buffer.Length)
			{
				byte[] newBuffer = new byte[newSize];
				Array.Copy(buffer, offset, newBuffer, 0, count);
				buffer = newBuffer;
			}
			else
			{
				Array.Copy(buffer, offset, buffer, 0, count);
			}
			offset = 0;
		}
		Array.Copy(data, dataOffset, buffer, offset + count, length);
		count += length;
	}

	public int GetLength()
	{
		return count;
	}

	public void WriteTo(Stream output, int length)
	{
		if (length > count)
		{
			throw new InvalidOperationException(StringTable.GetString(928593186) + length + StringTable.GetString(928593359) + count);
		}
		output.Write(buffer, offset, length);
	}

	public void CopyBytes(byte[] destination, int destinationOffset, int length, int skip)
	{
		if (destination.Length - destinationOffset < length)
		{
			throw new ArgumentException(StringTable.GetString(928593367) + destination.Length + StringTable.GetString(928593377) + length + StringTable.GetString(928708120));
		}
		if (count - skip < length)
		{
			throw new InvalidOperationException(StringTable.GetString(928593310));
		}
		Array.Copy(buffer, offset + skip, destination, destinationOffset, length);
	}

	internal ByteSegment TakeSegment(int length)
	{
		if (length > count)
		{
			throw new InvalidOperationException(StringTable.GetString(928593312) + length + StringTable.GetString(928593359) + count);
		}
		// The segment gets the buffer array itself and the old front position; then the front
		// moves past it.
		int start = offset;
		count -= length;
		offset += length;
		return new ByteSegment(buffer, start, length);
	}

	public int ReadUInt32()
	{
		if (count < 4)
		{
			throw new InvalidOperationException(StringTable.GetString(928593310));
		}
		// Reads the first four bytes without consuming them.
		return HandshakeHelper.ReadUInt32(buffer, offset);
	}

	public void Skip(int length)
	{
		if (length > count)
		{
			throw new InvalidOperationException(StringTable.GetString(928592973) + length + StringTable.GetString(928593359) + count);
		}
		count -= length;
		offset += length;
	}

	public void ReadInto(byte[] destination, int destinationOffset, int length, int skip)
	{
		CopyBytes(destination, destinationOffset, length, skip);
		// The skipped prefix and the copied bytes are both consumed.
		Skip(skip + length);
	}

	public byte[] ReadBytes(int length, int skip)
	{
		byte[] result = new byte[length];
		ReadInto(result, 0, length, skip);
		return result;
	}

	public void TrimExcess()
	{
		if (count == 0)
		{
			buffer = HandshakeHelper.EmptyBytes;
			offset = 0;
			return;
		}
		// Reallocates only when the rounded size is smaller than the array, so a buffer that is
		// already tight is kept as it is.
		int newSize = RoundUpToPowerOfTwo(count);
		if (newSize < buffer.Length)
		{
			byte[] newBuffer = new byte[newSize];
			Array.Copy(buffer, offset, newBuffer, 0, count);
			buffer = newBuffer;
			offset = 0;
		}
	}
}
