internal sealed class CipherBuilder
{
	private readonly CipherEngine engine;

	private StreamCipher streamCipher;

	private byte[] iv;

	public CipherBuilder(CipherEngine engine, bool enabled)
	{
		this.engine = engine;
		streamCipher = new CipherStreamCore(engine, enabled);
	}

	public CipherBuilder(StreamCipher cipher)
	{
		engine = null;
		streamCipher = cipher;
	}

	public CipherBuilder WithIv(byte[] iv)
	{
		this.iv = iv;
		return this;
	}

	/// <summary>
	/// Without an IV, one is built from the digest length and filled from the time source, then
	/// kept for later calls.
	/// </summary>
	public CipherOutput Encrypt(IHashEngine hash, CipherParameters parameters, bool flag)
	{
		if (iv == null)
		{
			iv = new byte[hash.GetDigestLength()];
			ByteOrder.nmg((ulong)TimeSource.lab(), iv, 0);
		}
		hash.Configure(true, parameters);
		// The stream cipher is asked for a block size in bits: a 32-byte digest gives 256.
		CipherTransform wrappedCipher = new CipherTransform(hash, iv, streamCipher.__n5b9b86abf71cc7cecb586ed0(hash.GetDigestLength() * 8));
		return new CipherOutput(engine, wrappedCipher, flag);
	}
}
