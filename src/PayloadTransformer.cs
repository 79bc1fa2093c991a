using System;

internal sealed class PayloadTransformer : IPayloadEncryptor
{
    private readonly CryptoFactory _crypto;
    private readonly PublicKeyParameters _publicKey;

    internal PayloadTransformer(CryptoFactory crypto, PublicKeyParameters publicKey)
    {
        _crypto = crypto;
        _publicKey = CheckPublicKey(publicKey);
    }

    private static PublicKeyParameters CheckPublicKey(PublicKeyParameters publicKey)
    {
        // Only a non-null public key is accepted, so Transform never encrypts with private key
        // material.
        if (publicKey == null || publicKey.IsPrivate())
        {
            throw new ArgumentException(StringTable.GetString(928617050), StringTable.GetString(928617081));
        }

        return publicKey;
    }

    public byte[] Transform(byte[] input, int offset, int length)
    {
        try
        {
            // A cipher is built per call, so separate calls share no cipher state.
            PaddedCipher cipher = new PaddedCipher(new BlockEngine());
            cipher.Configure(true, new KeyWithRandom(_publicKey, _crypto.GetSecureRandom()));
            return cipher.Process(input, offset, length);
        }
        catch (CipherTextException ex)
        {
            // Only CipherTextException is wrapped, as failure code 80; other exceptions propagate
            // unchanged.
            throw new CryptoFailure((short)80, ex);
        }
    }
}
