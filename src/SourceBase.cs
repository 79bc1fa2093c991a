using System;
using Org.BouncyCastle.Asn1.X509;

internal abstract class SourceBase
{
	private readonly PacketStream stream;

	internal SourceBase(PacketStream stream)
	{
		// Null is rejected here, and the field is readonly, so stream is never null afterward.
		if (stream == null)
		{
			throw new ArgumentNullException(StringTable.GetString(928652846));
		}
		this.stream = stream;
	}

	public abstract PacketStream GetHandle();

	public abstract void ReleaseHandle();
}
