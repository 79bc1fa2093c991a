/*
 * Encodes bit-string contents whose first byte counts the unused pad bits. For BER output,
 * contents up to segmentLimit bytes are written as one primitive encoding. Longer contents, or
 * contents built from parts, are written as a constructed, indefinite-length run of segments. Any
 * other output uses the base encoding.
 */
using System;

internal sealed class BerBitString : ResponseReader
{
	/// <summary>
	/// Longest contents, pad byte included, that are written unsegmented, and also the size of each
	/// generated segment; 1000 unless a limit is given.
	/// </summary>
	private readonly int segmentLimit;

	/// <summary>
	/// Parts given at construction; when set, encoding always takes the segmented form and writes
	/// these parts as they are.
	/// </summary>
	private readonly ResponseReader[] elements;

	public BerBitString(byte data, int padBits)
		: base(data, padBits)
	{
		elements = null;
		segmentLimit = 1000;
	}

	public BerBitString(byte[] data, int padBits, int limit)
		: base(data, padBits)
	{
		elements = null;
		segmentLimit = limit;
	}

	public BerBitString(int namedBits)
		: base(namedBits)
	{
		elements = null;
		segmentLimit = 1000;
	}

	public BerBitString(ResponseReader[] parts, int limit)
		: base(Concatenate(parts), false)
	{
		elements = parts;
		segmentLimit = limit;
	}

	internal BerBitString(byte[] contents, bool check)
		: base(contents, check)
	{
		elements = null;
		segmentLimit = 1000;
	}

	/// <summary>
	/// Drops each part's leading pad byte and puts the last part's pad byte first: parts {00 AA}
	/// and {03 BB} give length 1 + 2 = 3 and the result {03 AA BB}. No parts give a single zero pad
	/// byte.
	/// </summary>
	internal static byte[] Concatenate(ResponseReader[] parts)
	{
		int count = parts.Length;
		switch (count)
		{
		case 0:
			return new byte[1];
		case 1:
			return parts[0].Contents;
		}
		int last = count - 1;
		int totalLength = 0;
		for (int i = 0; i < last; i++)
		{
			byte[] contents = parts[i].Contents;
			// Only the last part may leave bits unused.
			if (contents[0] != 0)
			{
				throw new ArgumentException(StringTable.GetString(928712650), StringTable.GetString(928712692));
			}
			totalLength += contents.Length - 1;
		}
		byte[] lastContents = parts[last].Contents;
		byte padBits = lastContents[0];
		totalLength += lastContents.Length;
		byte[] result = new byte[totalLength];
		result[0] = padBits;
		int position = 1;
		for (int i = 0; i < count; i++)
		{
			byte[] contents = parts[i].Contents;
			int length = contents.Length - 1;
			Array.Copy(contents, 1, result, position, length);
			position += length;
		}
		return result;
	}

	private bool RequiresSegments()
	{
		if (elements == null)
		{
			return base.Contents.Length > segmentLimit;
		}
		return true;
	}

	internal override int GetEncodedLength(bool withTag)
	{
		throw ListFactory.CreateNotSupportedException(StringTable.GetString(928712585));
	}

	internal override void Encode(EncodingStream output, bool withTag)
	{
		if (!output.IsBer())
		{
			base.Encode(output, withTag);
			return;
		}
		if (!RequiresSegments())
		{
			ResponseReader.Encode(output, withTag, base.Contents, 0, base.Contents.Length);
			return;
		}
		// Tag 35 is a constructed BIT STRING and 128 an indefinite length, which the two zero
		// bytes at the end close.
		output.WriteIdentifier(withTag, 35);
		output.WriteByte(128);
		if (elements != null)
		{
			Asn1Object[] objects = elements;
			output.WriteObjects(objects);
		}
		else if (base.Contents.Length >= 2)
		{
			byte padBits = base.Contents[0];
			int length = base.Contents.Length;
			int remaining;
			int segmentSize;
			// Full segments hold segmentLimit - 1 data bytes with a pad byte of 0, and only the
			// last keeps the real pad count: 2500 bytes at limit 1000 give segments of 999, 999
			// and 501 bytes from offsets 1, 1000 and 1999.
			for (remaining = length - 1; remaining > (segmentSize = segmentLimit - 1); remaining -= segmentSize)
			{
				ResponseReader.Encode(output, true, 0, base.Contents, length - remaining, segmentSize);
			}
			ResponseReader.Encode(output, true, padBits, base.Contents, length - remaining, remaining);
		}
		output.WriteByte(0);
		output.WriteByte(0);
	}
}
