/// <summary>
/// Field order in the reading constructor must match WriteTo: version byte, algorithm byte, body,
/// then everything left over as payload.
/// </summary>
internal sealed class EncryptedKeyPacket : BinarySerializable
{
    private int version;
    private SymmetricAlgorithmId algorithm;
    private TaggedItem body;
    private readonly byte[]
        payload;
    public EncryptedKeyPacket(PacketReader reader)
    {
        version = reader.
            ReadByte();
        algorithm = (SymmetricAlgorithmId)reader.
            ReadByte();
        body =
            new
                TaggedItem(reader);
        payload = reader.
            ReadAll();
    }
    public EncryptedKeyPacket(SymmetricAlgorithmId algorithm,
        TaggedItem body,
        byte[] payload)
    {
        // Packets built here always carry version 4. The reading constructor keeps whatever byte
        // it read.
        version = 4;
        this.algorithm = algorithm;
        this.body = body;
        this.payload = payload;
    }
    public SymmetricAlgorithmId GetAlgorithm()
    {
        return
            algorithm;
    }
    public TaggedItem GetBody()
    {
        return
            body;
    }
    public byte[]
    GetPayload()
    {
        return
            payload;
    }
    public int Version
    {
        get
        {
            return
                version;
        }
    }
    public override void
    WriteTo(PacketStream
        stream)
    {
        // The body is written to a memory buffer first, so its full length is known when the
        // packet is written.
        System.IO.
            MemoryStream
            outputStream =
            new
                System.IO.
                    MemoryStream
                    ();
        PacketStream
            packetStream =
                new
                    PacketStream(outputStream);
        packetStream.
            Write(new
                byte[]
                {
                    (byte)version,
                    (byte)algorithm
                });
        packetStream.
            WriteObject(body);
        // A null payload and an empty payload serialize identically, with nothing after body.
        if (payload != null)
        {
            if (payload.Length != 0)
            {
                packetStream.
                    Write(payload);
            }
        }
        stream.WritePacket(
            PacketTag.
            SymmetricKeyEncryptedSessionKey,
            outputStream.ToArray(),
            true);
    }
}
internal sealed class TextCipher
{
    /// <summary>
    /// The result is derived output, not ciphertext. text is the password input and the decoded
    /// passPhrase is the salt, with 2048 iterations. DecryptText cannot reverse it. Equal inputs
    /// always give the same string, and changing the count or digest changes every result.
    /// </summary>
    public static string EncryptText(string text,
        string passPhrase)
    {
        byte[]
            bytes =
                System.Text.Encoding.
                    UTF8.
                    GetBytes(text);
        HashDigest
            digest =
                new
                    HashDigest
                    ();
        Pbkdf2Generator
            generator =
                new
                    Pbkdf2Generator
                    (digest);
        generator.
            Init
            (bytes,
                Base64Helper.
                    FromBase64(passPhrase),
                2048);
        // The requested length is the digest size times 8, for example 256 for a 32-byte digest.
        return
            Base64Helper.
                ToBase64(((CipherParameters)generator.
                    GenerateBytes(digest.GetDigestSize() *
                        8)).
                    GetKey());
    }
    /// <summary>
    /// Reverses TransformText. str is Base64 ciphertext, and passPhrase and salt must be the same
    /// Base64 strings used to encrypt, including a null or empty salt.
    /// </summary>
    public static string DecryptText(string
        str,
        string
        passPhrase,
        string salt)
    {
        byte[]
            enc =
                CreateCipher(false,
                    passPhrase,
                    salt).
                    DoFinal
                    (Base64Helper.
                        FromBase64(str));
        return
            System.Text.Encoding.
                UTF8.
                GetString(enc,
                    0,
                    enc.Length);
    }
    public static string TransformText(string text,
        string passPhrase,
        string salt)
    {
        byte[]
            bytes =
                CreateCipher(true,
                    passPhrase,
                    salt).
                    DoFinal
                    (System.Text.
                        Encoding.
                        UTF8.
                        GetBytes(text));
        return
            Base64Helper.
                ToBase64(bytes);
    }
    /// <summary>
    /// Returns size random bytes as Base64, using 4 characters per started group of 3 bytes. For
    /// example, 16 bytes give 24 characters.
    /// </summary>
    public static string GenerateRandomString(int size)
    {
        byte[]
            randomBytes =
                new
                    byte[size];
        CipherEngine.
            GetInstance(StringTable.GetString(928636027), true).
            NextBytes(randomBytes);
        return
            Base64Helper.
                ToBase64(randomBytes);
    }
    private static IBufferedCipher
    CreateCipher(bool
        encrypt,
        string
        passPhrase,
        string
        salt)
    {
        IBufferedCipher
            cipher =
                new
                    PaddedBufferedCipher
                        (new
                            CipherWrapper
                            (new
                                BlockEngine
                                ()),
                        new
                            BlockPadding
                            ());
        // The decoded passPhrase is used directly as key bytes with no stretching, so its decoded
        // length must suit the block engine.
        CipherParameters
            keyParameter =
                new
                    CipherParameters
                        (Base64Helper.FromBase64(passPhrase));
        ICipherParameters
            key =
                keyParameter;
        // A null or empty salt means no IV parameter. Both directions must make the same choice,
        // or decryption yields different bytes.
        if (salt != null)
        {
            if (salt.
                    Length >=
                    1)
            {
                key =
                    new
                        IvParameters
                            (keyParameter,
                            Base64Helper.
                                FromBase64(salt));
            }
        }
        cipher.
            Init
            (encrypt,
                key);
        return
            cipher;
    }
}
