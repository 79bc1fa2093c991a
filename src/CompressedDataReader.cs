/*
 * Takes the next packet from the reader, which must be compressed data, and opens its contents
 * either raw or through a decompressing stream chosen by the packet's algorithm. An algorithm
 * outside the four handled cases raises a CompressionException.
 */
using System.IO;

internal sealed class CompressedDataReader : PacketBase
{
	private readonly CompressedPacketSource data;

	public CompressedDataReader(PacketReader reader)
	{
		Packet2 packet = reader.ReadPacket();
		if (!(packet is CompressedPacketSource))
		{
			throw new IOException(StringTable.GetString(928657001) + packet);
		}
		data = (CompressedPacketSource)packet;
	}

	public CompressionAlgorithm GetAlgorithm()
	{
		return data.GetAlgorithm();
	}

	public Stream OpenDataStream()
	{
		return data.GetInputStream();
	}

	public Stream OpenDecompressed()
	{
		switch (GetAlgorithm())
		{
		case CompressionAlgorithm.Uncompressed:
			return OpenDataStream();
		case CompressionAlgorithm.Zip:
			return new InflaterStream(OpenDataStream(), true);
		case CompressionAlgorithm.ZLib:
			return new InflaterStream(OpenDataStream());
		case CompressionAlgorithm.BZip2:
			return new BZip2Stream(OpenDataStream());
		}
		throw new CompressionException(StringTable.GetString(928656901) + GetAlgorithm());
	}
}
