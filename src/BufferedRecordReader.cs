using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

internal sealed class BufferedRecordReader
{
	private readonly ByteSource _source;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int _position;

	public BufferedRecordReader(ByteSource base_stream, int start_index = 0)
	{
		_source = base_stream;
		SetPosition(start_index);
	}

	public int GetPosition()
	{
		return _position;
	}

	private void SetPosition(int position)
	{
		_position = position;
	}

	public async ValueTask<bool> ReadAsync(int n, CancellationToken cancel)
	{
		// Loads through the last of the next n bytes, e.g. position 10 and n 4 loads up to index
		// 13; a result of -1 gives false.
		int loaded = await _source.LoadUntilAsync(GetPosition() + n - 1, cancel);
		return loaded != -1;
	}

	public byte ReadByte()
	{
		ByteSource stream = _source;
		int pos = GetPosition();
		SetPosition(pos + 1);
		return stream.ByteAt(pos);
	}

	public int ReadUInt16()
	{
		int num = ReadByte();
		int num2 = ReadByte();
		// Big-endian: bytes 0x01 0x02 give 258.
		return (num << 8) + num2;
	}

	public int ReadUInt24()
	{
		int num = ReadByte();
		int num2 = ReadByte();
		int num3 = ReadByte();
		// Big-endian 24-bit value: bytes 0x01 0x00 0x02 give 65538.
		return (num << 16) + (num2 << 8) + num3;
	}

	public byte[] ReadBytes(int n)
	{
		byte[] array = new byte[n];
		int num = 0;
		while (num < array.Length)
		{
			array[num] = ReadByte();
			num += 1;
		}
		return array;
	}

	public void ReadInto(Span<byte> dest)
	{
		int num = 0;
		while (num < dest.Length)
		{
			dest[num] = ReadByte();
			num++;
		}
	}
}
