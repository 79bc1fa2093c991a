/// <summary>
/// Holds a secret byte array and derives new secrets from it. Compute, GenerateStream, Transform
/// and WriteSalt lock the instance, so Transform, which clears Secret, cannot interleave with a
/// read of it.
/// </summary>
internal sealed class KeyDeriver : KeyDerivationBase
{
    public KeyDeriver(CryptoFactory factory,
        byte[] secret)
        : base(secret)
    {
        Owner = factory;
    }
    /// <summary>
    /// Returns source itself when it is already a KeyDeriver. Any other KeyDerivationBase is
    /// rebuilt from its secret bytes through factory. Every other type throws ArgumentException.
    /// </summary>
    public static KeyDeriver FromResult(
        CryptoFactory factory,
        IBigNumber source)
    {
        if (source is KeyDeriver)
        {
            return (KeyDeriver)source;
        }
        if (source is KeyDerivationBase)
        {
            KeyDerivationBase baseSecret = (KeyDerivationBase)source;
            return factory.CreateSecret(KeyDerivationBase.GetSecretBytes(baseSecret));
        }
        throw new System.ArgumentException(StringTable.GetString(928617667) + ListFactory.GetTypeName(source));
    }
    protected readonly CryptoFactory
     Owner;
    /// <summary>
    /// Built once per process. Run i (0 to 14) holds byte 65+i repeated i+1 times, so the table is
    /// 15*16/2 = 120 bytes. DeriveIterated consumes one run per output block.
    /// </summary>
    private static readonly byte[] LabelBytes = BuildLabelBytes();
    private static byte[]
    BuildLabelBytes()
    {
        int
            index0;
        int
            size = 15;
        int
            index1;
        byte[]
            table = new byte[size * (size + 1) / 2];
        int
            pos = 0;
        {
            for (
                index0 = 0;
                index0 < size;
                index0++)
            {
                byte
                    ch = (byte)(65 + index0);
                {
                    for (index1 = 0; index1 <= index0; ++index1)
                    {
                        table[pos++] = ch;
                    }
                }
            }
        }
        return
            table;
    }
    public override IBigNumber Compute(
        int mode,
        string password,
        byte[] keyVal,
        int keySize)
    {
        lock
            (this)
        {
            CheckAlive();
            switch (mode)
            {
            // Modes 4, 5 and 7 go to CipherModes. Mode 6 and every unlisted mode go through
            // ComputeKey, which branches again on 0 and 1.
            case 4:
                return CipherModes.Derive(this,
                    4,
                    password,
                    keyVal,
                    keySize);
            case 5:
                return CipherModes.Derive(this,
                    5,
                    password,
                    keyVal,
                    keySize);
            case 7:
                return CipherModes.Derive(this,
                    7,
                    password,
                    keyVal,
                    keySize);
            default:
            case 6:
                return Owner.CreateSecret(ComputeKey(mode,
                    password,
                    keyVal,
                    keySize));
            }
        }
    }
    public override IBigNumber GenerateStream(
        int mode,
        byte[] key,
        int size)
    {
        lock
            (this)
        {
            // This returns before CheckAlive, so a zero or negative size yields an empty secret
            // even when this instance's secret was already used up.
            if (size < 1)
            {
                return Owner.CreateSecret(HandshakeHelper.
                    EmptyBytes);
            }
            int
                blockSize = CipherModes.GetHashLength(mode);
            // The block counter is one byte starting at 1, so at most 255 blocks are possible. A
            // 32-byte hash allows up to 8160 bytes.
            if (size > 255 * blockSize)
            {
                throw new System.ArgumentException(StringTable.GetString(928616974),
                    StringTable.GetString(928617014));
            }
            CheckAlive();
            byte[]
                salt =
                Secret;
            StreamCipher3
                mac =
                new
                    StreamCipher3(Owner.CreateDigest(mode));
            mac.Init(new CipherParameters(salt));
            byte[]
                output =
                new byte[size];
            byte[]
                temp =
                new byte[blockSize];
            byte
                counter = 0;
            int
                outOff = 0;
            // Block n is the keyed hash of block n-1 (absent for n=1), then key, then the byte n.
            // The previous block is fed at the end of each pass, so it comes before key in the
            // next pass.
            while (true)
            {
                mac.Update
                    (key,
                        0,
                        key.Length);
                mac.UpdateByte(
                    counter = (byte)(counter + 1));
                mac.DoFinal(temp,
                    0);
                // With blockSize 32 and size 70, the blocks are 32, 32 and a final 6 bytes.
                int
                    number = size - outOff;
                if (number <= blockSize)
                {
                    System.Array.
                        Copy
                        (temp,
                            0,
                            output,
                            outOff,
                            number);
                    break;
                }
                System.Array.
                    Copy
                    (temp,
                        0,
                        output,
                        outOff,
                        blockSize);
                outOff += blockSize;
                mac.Update
                    (temp,
                        0,
                        temp.Length);
            }
            return
                Owner.CreateSecret(
                    output);
        }
    }
    public override IBigNumber Transform(
        int mode,
        IBigNumber sourceObj)
    {
        lock
            (this)
            {
                CheckAlive();
                byte[]
                    secret =
                        Secret;
                // Secret is cleared before hashing, so one Transform uses up this instance. The
                // local copy still keys the hash.
                Secret = null;
                StreamCipher3 mac =
                    new
                        StreamCipher3(Owner.CreateDigest(mode));
                mac.Init(new CipherParameters(secret));
                // The other secret's bytes are the hash input. WriteSalt takes that object's own
                // lock.
                FromResult(Owner,
                    sourceObj).
                    WriteSalt(mac);
                byte[]
                    output =
                        new byte[mac.GetMacSize()];
                mac.DoFinal(output,
                    0);
                return
                    Owner.CreateSecret(output);
            }
    }
    [
        System.Runtime.CompilerServices.
            SpecialName]
    protected override IFactoryProvider
    OwnerFactory()
    {
        return
            Owner;
    }
    /// <summary>
    /// The chain value starts as encryptedPassword, and each round first replaces it with the hash
    /// of itself. Each output block is then the hash of the chain value followed by
    /// encryptedPassword. For 48 output bytes and a 20-byte digest there are three rounds, and the
    /// last copies 8 bytes.
    /// </summary>
    protected void
     ProcessBlocks(
    KeyMaterial engine,
    byte[] data,
    int dataOff,
    int dataLen,
    byte[] encryptedPassword,
    byte[] output)
    {
        StreamCipher3
            w =
            new
                StreamCipher3(engine);
        w.Init(new CipherParameters(data,
            dataOff,
            dataLen));
        byte[]
            o =
            encryptedPassword;
        int
            i;
        int
            digestSize =
            w.GetMacSize();
        byte[]
            buf =
            new byte[digestSize];
        byte[]
            tmp =
            new byte[digestSize];
        i = 0;
        while (i < output.Length)
        {
            w.Update(o,
                0,
                o.Length);
            w.DoFinal(buf,
                0);
            o = buf;
            w.Update(o,
                0,
                o.Length);
            w.Update(encryptedPassword,
                0,
                encryptedPassword.Length);
            w.DoFinal(tmp,
                0);
            System.Array.Copy(tmp,
                0,
                output,
                i,
                System.Math.Min(digestSize,
                    output.Length - i));
            i = i + digestSize;
        }
    }
    /// <summary>
    /// Mode 0 ignores password. Other modes use password bytes followed by data as the seed. In
    /// every branch, dataLen is the output length.
    /// </summary>
    protected byte[]
    ComputeKey(
        int mode,
        string password,
        byte[] data,
        int dataLen)
    {
        if (mode == 0)
        {
            return
                DeriveIterated(data,
                    dataLen);
        }
        byte[]
            key =
            ArrayUtil.Concatenate(Base64Codec.
                ToByteArray(password),
                data);
        if (1 == mode)
        {
            return
                DeriveSplit(key,
                    dataLen);
        }
        return
            DeriveWithAlgorithm(mode,
                key,
                dataLen);
    }
    /// <summary>
    /// For each block, inner is the mode-2 digest of the next label run, Secret and data, and the
    /// block is the mode-1 digest of Secret and inner. Only 15 label runs exist, so dataLen must
    /// fit in 15 mode-1 blocks.
    /// </summary>
    protected byte[]
    DeriveIterated(byte[] data,
        int dataLen)
    {
        KeyMaterial
            d0 =
                Owner.
                    CreateDigest(1);
        KeyMaterial
            d1 =
                Owner.
                    CreateDigest(2);
        byte[]
            dig;
        int
            d0Blk =
            d0.
                GetDigestSize();
        byte[]
            output;
        int
            labelLength,
            labelOffset;
        int
            d1Blk =
            d1.
                GetDigestSize();
        // dig serves both digests, so it is sized for the larger one.
        dig =
            new
                byte[System.Math.
                    Max(d0Blk,
                        d1Blk)];
        output =
            new
                byte[dataLen];
        labelLength = 1;
        labelOffset = 0;
        {
            for (
                int outStart =
                    0;
                outStart < dataLen;
                outStart +=
                    d0Blk)
            {
                d1.
                    Update(LabelBytes,
                        labelOffset,
                        labelLength);
                labelOffset +=
                        labelLength++;
                d1.
                    Update(Secret,
                        0,
                        Secret.Length);
                d1.
                    Update(data,
                        0,
                        data.Length);
                d1.
                    DoFinal(dig,
                        0);
                d0.
                    Update(Secret,
                        0,
                        Secret.Length);
                d0.
                    Update(dig,
                        0,
                        d1Blk);
                int
                    number =
                        dataLen - outStart;
                // Only a short final block passes through dig. A full block, including an exact
                // fit, is written straight into output.
                if (number <
                        d0Blk)
                {
                    d0.
                        DoFinal(dig,
                            0);
                    System.Array.
                        Copy
                        (dig,
                            0,
                            output,
                            outStart,
                            number);
                }
                else
                {
                    d0.
                        DoFinal(output,
                            outStart);
                }
            }
        }
        return
            output;
    }
    protected byte[]
    DeriveSplit(byte[] encryptedPassword,
        int dataLen)
    {
        // The halves overlap by one byte when Secret has odd length. With 5 bytes, mid is 3 and
        // the halves are bytes 0..2 and 2..4.
        int
            mid =
            (Secret.Length + 1) / 2;
        byte[]
            o1,
            o2;
        KeyMaterial
            d0 =
                Owner.
                    CreateDigest(1);
        o1 =
            new
                byte[dataLen];
        ProcessBlocks(d0,
            Secret,
            0,
            mid,
            encryptedPassword,
            o1);
        KeyMaterial
            d1 =
                Owner.
                    CreateDigest(2);
        o2 =
            new
                byte[dataLen];
        ProcessBlocks(d1,
            Secret,
            Secret.Length - mid,
            mid,
            encryptedPassword,
            o2);
        {
            for (
                int i =
                    0;
                i < dataLen;
                i++)
            {
                // Both streams hold dataLen bytes, so the XOR covers every position.
                o1[i] ^= o2[i];
            }
        }
        return
            o1;
    }
    protected byte[]
    DeriveWithAlgorithm(int type,
        byte[] encryptedPassword,
        int dataLen)
    {
        KeyMaterial
            engine =
                Owner.
                    CreateDigest(CipherModes.
                        GetDigestAlgorithm(type));
        byte[]
            data =
            new byte[dataLen];
        ProcessBlocks(engine,
            Secret,
            0,
            Secret.Length,
            encryptedPassword,
            data);
        return
            data;
    }
    protected void
    WriteSalt(IOutputStream kdf)
    {
        lock (this)
        {
            CheckAlive();
            kdf.Write(Secret,
                0,
                Secret.Length);
        }
    }
}
