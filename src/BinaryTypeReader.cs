#nullable enable

using System;
using System.Collections;
using System.IO;

/// <summary>
/// Reads PEM-encoded keys, certificates, requests, revocation lists and
/// content blocks from text.
/// </summary>
internal sealed class BinaryTypeReader : TextBlockReader
{
    private readonly ICharSource? passwordSource;

    public BinaryTypeReader(TextReader reader, ICharSource? passwordSource) : base(reader)
    {
        this.passwordSource = passwordSource;
    }

    /// <summary>
    /// Returns null at the end of input. A block of an unknown type throws IOException.
    /// </summary>
    public object? ReadValue()
    {
        TextBlock? block = ReadBlock();
        if (block == null)
            return null;

        // The suffix test comes before the exact type comparisons, so every block whose type ends
        // this way is read as a private key.
        if (ListFactory.EndsWith(block.Type, StringTable.GetString(928581120)))
            return ReadPrivateKey(block);

        string type = block.Type;
        if (type == StringTable.GetString(928581477))
            return ReadPublicKey(block);
        if (type == StringTable.GetString(928581173))
            return ReadRsaPublicKey(block);
        if (type == StringTable.GetString(928581400) || type == StringTable.GetString(928581312))
            return ReadCertificateRequest(block);
        if (type == StringTable.GetString(928585891) || type == StringTable.GetString(928581346))
            return ReadCertificate(block);
        if (type == StringTable.GetString(928581259) || type == StringTable.GetString(928725516))
            return ReadContentInfo(block);
        if (type == StringTable.GetString(928581460))
            return ReadCrl(block);
        if (type == StringTable.GetString(928581492))
            return ReadAttributeCertificate(block);

        throw new IOException(StringTable.GetString(928581249) + block.Type);
    }

    private ServerAddress ReadRsaPublicKey(TextBlock block)
    {
        PublicKeyStructure key = PublicKeyStructure.GetInstance(Asn1Object.FromByteArray(block.Content));
        return new KeyParameters(false, key.GetModulus(), key.GetExponent());
    }

    private ServerAddress ReadPublicKey(TextBlock block)
    {
        return PublicKeyFactory.CreateKey(block.Content);
    }

    private IPolicy ReadCertificate(TextBlock block)
    {
        try
        {
            return new CertificateParser().ReadCertificate(block.Content);
        }
        catch (Exception e)
        {
            throw new ParseException(StringTable.GetString(928581285) + e.ToString());
        }
    }

    private ICacheItem ReadCrl(TextBlock block)
    {
        try
        {
            return new CrlParser().ReadCrl(block.Content);
        }
        catch (Exception e)
        {
            throw new ParseException(StringTable.GetString(928581285) + e.ToString());
        }
    }

    private CertificationRequest ReadCertificateRequest(TextBlock block)
    {
        try
        {
            return new CertificationRequest(block.Content);
        }
        catch (Exception e)
        {
            throw new ParseException(StringTable.GetString(928581285) + e.ToString());
        }
    }

    private AdapterRef ReadAttributeCertificate(TextBlock block)
    {
        return new AttributeCertificate(block.Content);
    }

    private ContentInfo ReadContentInfo(TextBlock block)
    {
        try
        {
            return ContentInfo.GetInstance(Asn1Object.FromByteArray(block.Content));
        }
        catch (Exception e)
        {
            throw new ParseException(StringTable.GetString(928580936) + e.ToString());
        }
    }

    private object ReadPrivateKey(TextBlock block)
    {
        // Drops the last 11 characters and trims the rest. An empty result is handled by the last
        // branch below.
        string keyType = block.Type.Substring(0, block.Type.Length - 11).Trim();
        byte[] keyBytes = block.Content;

        IDictionary fields = ListFactory.CreateDictionary();
        // When a header name repeats, the later value replaces the earlier one.
        foreach (BlockHeader header in block.Headers)
        {
            fields[header.Name] = header.GetValue();
        }

        // Decryption happens outside the try block below, so its failures reach the caller
        // unwrapped.
        if ((string?)fields[StringTable.GetString(928581522)] == StringTable.GetString(928581538))
        {
            if (passwordSource == null)
                throw new PasswordException(StringTable.GetString(928580963));

            char[]? password = passwordSource.ReadChars();
            if (password == null)
                throw new PasswordException(StringTable.GetString(928580900));

            // At least two comma-separated parts are needed: the algorithm first and the IV
            // second.
            string[] parts = ((string)fields[StringTable.GetString(928581552)]!).Split(',', StringSplitOptions.None);
            string algorithm = parts[0].Trim();
            byte[] iv = BigNumberFactory.Decode(parts[1].Trim());
            keyBytes = EncryptionUtilities.Crypt(false, keyBytes, password, algorithm, iv);
        }

        try
        {
            ServerAddress publicKey;
            ServerAddress privateKey;
            ArrayValue sequence = ArrayValue.GetInstance(keyBytes);

            if (keyType == StringTable.GetString(928649600))
            {
                // The sequence must have exactly nine elements, otherwise ParseException is
                // thrown.
                if (sequence.GetCount() != 9)
                    throw new ParseException(StringTable.GetString(928581089));

                PrivateKeyStructure rsa = PrivateKeyStructure.GetInstance(sequence);
                publicKey = new KeyParameters(false, rsa.GetModulus(), rsa.GetPublicExponent());
                privateKey = new PrivateCrtKey(rsa.GetModulus(), rsa.GetPublicExponent(), rsa.GetPrivateExponent(), rsa.GetPrime1(), rsa.GetPrime2(), rsa.GetExponent1(), rsa.GetExponent2(), rsa.GetCoefficient());
            }
            else if (keyType == StringTable.GetString(928649622))
            {
                // The sequence must have exactly six elements. Element 0 is not read.
                if (sequence.GetCount() != 6)
                    throw new ParseException(StringTable.GetString(928581013));

                IntegerValue p = (IntegerValue)sequence[1];
                IntegerValue q = (IntegerValue)sequence[2];
                IntegerValue g = (IntegerValue)sequence[3];
                IntegerValue y = (IntegerValue)sequence[4];
                IntegerValue x = (IntegerValue)sequence[5];

                DsaParameters parameters = new DsaParameters(p.GetValue(), q.GetValue(), g.GetValue());
                privateKey = new DsaPrivateKey(x.GetValue(), parameters);
                publicKey = new DsaPublicKey(y.GetValue(), parameters);
            }
            else if (keyType == StringTable.GetString(928706742))
            {
                EcKeyStructure ecKey = EcKeyStructure.GetInstance(sequence);
                CacheStrategy algorithm = new CacheStrategy(KeyOids.EcPublicKey, (BaseNode)ecKey.GetParameters());
                privateKey = PrivateKeyFactory.CreateKey(new KeyInfo(algorithm, (BaseNode)ecKey.ToAsn1Object()));

                // When the encoded public key is absent, it is derived from the private key.
                ResponseReader? encodedPublic = ecKey.GetPublicKey();
                if (encodedPublic != null)
                {
                    publicKey = PublicKeyFactory.CreateKey(new FallbackFactory(algorithm, encodedPublic.GetBytes()));
                }
                else
                {
                    publicKey = KeyPairGenerator.GetPublicKey((DirectKey)privateKey);
                }
            }
            else if (keyType == StringTable.GetString(928581073))
            {
                if (passwordSource == null)
                    throw new PasswordException(StringTable.GetString(928580963));

                char[]? password = passwordSource.ReadChars();
                if (password == null)
                    throw new PasswordException(StringTable.GetString(928580900));

                // Returns the private key alone, not a key pair.
                return PrivateKeyFactory.CreateKey(password, EncryptedKeyInfo.GetInstance(sequence));
            }
            else if (keyType == "")
            {
                // Returns the private key alone, not a key pair.
                return PrivateKeyFactory.CreateKey(KeyInfo.GetInstance(sequence));
            }
            else
            {
                throw new ArgumentException(StringTable.GetString(928580681) + keyType, StringTable.GetString(928580688));
            }

            return new Reader(publicKey, privateKey);
        }
        catch (IOException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new ParseException(StringTable.GetString(928580709) + keyType + StringTable.GetString(928580621) + e.ToString());
        }
    }

    /// <summary>
    /// Looks in CurveNames first, then CurveRegistry; the first match wins. Throws when neither
    /// knows the name.
    /// </summary>
    private static CurveParameters FindCurve(string name)
    {
        CurveParameters? parameters = CurveNames.GetByName(name);
        if (parameters == null)
        {
            parameters = CurveRegistry.GetByName(name);
        }
        if (parameters == null)
        {
            throw new Exception(StringTable.GetString(928580632) + name);
        }
        return parameters;
    }
}
