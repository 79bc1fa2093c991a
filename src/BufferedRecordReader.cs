/*
 * Reads bytes in order from an IPeekStream, keeping its own cursor. ReadAsync asks the source to
 * load enough bytes ahead. The synchronous readers are then built on ReadByte, and each ReadByte
 * call moves the cursor forward by one.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

internal sealed class BufferedRecordReader
{
	private readonly IPeekStream _source;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int _position;

	public BufferedRecordReader(IPeekStream source, int startIndex = 0)
	{
		_source = source;
		SetPosition(startIndex);
	}

	public int GetPosition()
	{
		return _position;
	}

	private void SetPosition(int position)
	{
		_position = position;
	}

	/// <summary>
	/// Asks the source to load through the last index of the next n bytes. For example, position 10
	/// with n 4 loads up to index 13. A result of -1 gives false.
	/// </summary>
	public async ValueTask<bool> ReadAsync(int n, CancellationToken cancel)
	{
		int loaded = await _source.LoadUntilAsync(GetPosition() + n - 1, cancel);
		return loaded != -1;
	}

	public byte ReadByte()
	{
		int position = GetPosition();
		SetPosition(position + 1);
		return _source.ByteAt(position);
	}

	/// <summary>
	/// Big-endian order: bytes 0x01 then 0x02 give 258.
	/// </summary>
	public int ReadUInt16()
	{
		int high = ReadByte();
		int low = ReadByte();
		return (high << 8) + low;
	}

	public int ReadUInt24()
	{
		int high = ReadByte();
		int middle = ReadByte();
		int low = ReadByte();
		return (high << 16) + (middle << 8) + low;
	}

	public byte[] ReadBytes(int n)
	{
		byte[] array = new byte[n];
		int i = 0;
		while (i < array.Length)
		{
			array[i] = ReadByte();
			i += 1;
		}
		return array;
	}

	public void ReadInto(Span<byte> dest)
	{
		int i = 0;
		while (i < dest.Length)
		{
			dest[i] = ReadByte();
			i++;
		}
	}
}
