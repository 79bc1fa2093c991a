using System;
using System.IO;

internal sealed class FixedKey32 : ServerAddress
{
	public static readonly int KeyLength = 32;

	public static readonly int DefaultKeyLength = 32;

	private readonly byte[] key = new byte[KeyLength];

	public FixedKey32(CipherEngine random)
		: base(true)
	{
		Curve25519Ops.GeneratePrivateKey(random, key);
	}

	public FixedKey32(byte[] buf, int offset)
		: base(true)
	{
		// This always copies KeyLength bytes. buf must hold 32 bytes from offset, or Array.Copy
		// throws.
		Array.Copy(buf, offset, key, 0, KeyLength);
	}

	public FixedKey32(Stream input)
		: base(true)
	{
		// A short stream throws rather than leaving the rest of the key as zero bytes.
		if (KeyLength != StreamCopier.aeee(input, key))
		{
			throw new EndOfStreamException(StringTable.GetString(928700506));
		}
	}

	public void CopyKeyTo(byte[] buf, int offset)
	{
		Array.Copy(key, 0, buf, offset, KeyLength);
	}

	public byte[] CloneKey()
	{
		return ArrayUtil.zge(key);
	}

	public apg GeneratePublicKey()
	{
		byte[] publicKey = new byte[32];
		Curve25519Ops.ComputePublicKey(key, 0, publicKey, 0);
		return new apg(publicKey, 0);
	}

	public void GenerateSecret(apg publicKey, byte[] secret, int secretOffset)
	{
		byte[] array = new byte[32];
		publicKey.pas(array, 0);
		// The shared secret is written into secret at secretOffset. A false result throws instead
		// of returning.
		if (!Curve25519Ops.TryComputeSharedSecret(key, 0, array, 0, secret, secretOffset))
		{
			throw new InvalidOperationException(StringTable.GetString(928700420));
		}
	}
}
