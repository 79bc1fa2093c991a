using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1.X509;

internal sealed class TaggedEntry : KeyRing
{
	private int kind;

	private byte[] payload;

	private long lifetime;

	internal TaggedEntry(PacketReader reader)
		: base(reader)
	{
		kind = reader.ReadByte();
		// The payload length comes from one byte.
		int length = reader.ReadByte();
		payload = new byte[length];
		for (int i = 0; i != length; i++)
		{
			int value = reader.ReadByte();
			if (value < 0)
			{
				throw new IOException(StringTable.GetString(928657381));
			}
			payload[i] = (byte)value;
		}
		// The four bytes are read big-endian and cast to uint, so a high top byte stays positive,
		// then multiplied by 1000. For example, 00 00 0E 10 gives 3600 and so 3,600,000.
		lifetime = (uint)((reader.ReadByte() << 24) | (reader.ReadByte() << 16) | (reader.ReadByte() << 8) | reader.ReadByte()) * 1000L;
	}

	public int GetKind()
	{
		return kind;
	}

	public long GetLifetime()
	{
		return lifetime;
	}

	public string GetText()
	{
		return Base64Codec.afxf(payload);
	}

	public byte[] GetPayload()
	{
		return ArrayUtil.zge(payload);
	}
}
