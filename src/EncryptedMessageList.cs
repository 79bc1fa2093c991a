/*
 * Reads every consecutive session-key packet, public-key or symmetric, then requires a KeyRing
 * packet. It wraps each session packet together with that KeyRing, so the list exposes wrapped
 * sessions in stream order. The wrapping must wait until the KeyRing has been read, because every
 * wrapper takes it.
 */
using System;
using System.Collections;
using System.IO;

internal sealed class EncryptedMessageList : PacketBase
{
	private readonly KeyRing data;

	private readonly IList packets = ListFactory.CreateArrayList();

	public EncryptedSession this[int index] => (EncryptedSession)packets[index];

	[Obsolete("Use 'Count' property instead")]
	public int Size => packets.Count;

	public EncryptedMessageList(PacketReader reader)
	{
		while (reader.NextPacketTag() == PacketTag.PublicKeyEncryptedSession || reader.NextPacketTag() == PacketTag.SymmetricKeyEncryptedSessionKey)
		{
			packets.Add(reader.ReadPacket());
		}
		Packet2 packet = reader.ReadPacket();
		if (!(packet is KeyRing))
		{
			throw new IOException(StringTable.GetString(928657001) + packet);
		}
		data = (KeyRing)packet;
		for (int i = 0; i != packets.Count; i++)
		{
			if (packets[i] is EncryptedKeyPacket)
			{
				packets[i] = new PublicKeySessionWrapper((EncryptedKeyPacket)packets[i], data);
				continue;
			}
			// Any packet that is not an EncryptedKeyPacket is treated as a SymmetricSessionPacket.
			packets[i] = new SymmetricSessionWrapper((SymmetricSessionPacket)packets[i], data);
		}
	}

	public object GetPacket(int index)
	{
		return this[index];
	}

	public int CountPackets()
	{
		return packets.Count;
	}

	public bool IsEmpty()
	{
		return packets.Count == 0;
	}

	public IEnumerable GetPackets()
	{
		return new EnumerableView(packets);
	}
}
