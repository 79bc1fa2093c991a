internal sealed class BlockEncryptor : EncryptorBase
{
    private readonly int scheme;
    public BlockEncryptor(
        CryptoFactory factory,
        DirectKey key,
        int scheme)
        : base(factory,
            key)
    {
        // The scheme is fixed at construction and checked only here.
        if (!KeySizeChecker.IsSupported(scheme))
        {
            throw new System.ArgumentException(StringTable.GetString(928617392));
        }
        this.scheme = scheme;
    }
    public override byte[]
    Encrypt(ProtocolVersion version,
        byte[] data)
    {
        byte[]
            result;
        // A null version, or one that maps to another scheme, is rejected before any hashing or
        // randomness is used.
        if (version == null || KeySizeChecker.GetScheme(version) != scheme)
        {
            throw
                new
                    System.InvalidOperationException(StringTable.GetString(928617386) + version);
        }
        int
            digestAlgorithm = KeySizeChecker.
                GetDigestAlgorithm(scheme);
        IBufferTransform
            transform =
                new
                    BufferedSigner(new PaddedEncryptor(new DigestAdapter(Factory.
                        CreateDigest(digestAlgorithm))),
                    new EmptyDigest());
        transform.
            Init
            (true,
                new
                    RandomParameters(Key,
                        Factory.
                            GetSecureRandom()));
        transform.
            Update
            (data,
                0,
                data.Length);
        // Only failures from Finish are wrapped in CryptoFailure with code 80. Exceptions from
        // Init or Update propagate unchanged.
        try
        {
            result =
                transform.
                    Finish();
        }
        catch (CryptoException
            ex)
        {
            throw
                new
                    CryptoFailure((short)80,
                        ex);
        }
        return
            result;
    }
}
