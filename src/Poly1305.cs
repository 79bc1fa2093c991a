/*
 * Computes a 16-byte Poly1305 tag. The key is split into a clamped multiplier r and an additive
 * value s. Each 16-byte input block is added to an accumulator h, which is then multiplied by r
 * modulo 2^130 - 5. DoFinal reduces h fully and adds s. Values are kept as five 26-bit limbs so
 * products fit in 64 bits. Init must run before any input. With an optional 16-byte engine, s
 * comes from running a nonce through that engine instead of from the key.
 */
using System;

/// <summary>
/// Poly1305 message authentication code, optionally keyed through a 16-byte block engine.
/// </summary>
internal sealed class Poly1305 : IOutputStream
{
    #region Fields

    private const int BlockSize = 16;

    private readonly IHashEngine cipher;
    private readonly byte[] singleByte = new byte[1];

    // Clamped r part of the key
    private uint r0;
    private uint r1;
    private uint r2;
    private uint r3;
    private uint r4;

    // Precomputed 5 * r1..r4
    private uint s1;
    private uint s2;
    private uint s3;
    private uint s4;

    // s part of the key
    private uint k0;
    private uint k1;
    private uint k2;
    private uint k3;

    private byte[] currentBlock = new byte[BlockSize];
    private int currentBlockOffset;

    // Accumulator
    private uint h0;
    private uint h1;
    private uint h2;
    private uint h3;
    private uint h4;

    #endregion

    #region Constructor

    public Poly1305()
    {
        cipher = null;
    }

    public Poly1305(IHashEngine cipher)
    {
        // Only engines with a 16-byte output are accepted, because that output becomes the 16-byte
        // s.
        if (cipher.GetDigestLength() != BlockSize)
        {
            throw new ArgumentException(StringTable.GetString(928704004));
        }
        this.cipher = cipher;
    }

    #endregion

    #region Lifecycle

    public void Init(ICipherParameters parameters)
    {
        byte[] nonce = null;
        if (cipher != null)
        {
            // With an engine set, the parameters must carry a nonce; their two parts become the
            // nonce and the key parameters checked below.
            if (!(parameters is IvParameters))
            {
                throw new ArgumentException(StringTable.GetString(928704052), StringTable.GetString(928704247));
            }
            IvParameters ivParameters = (IvParameters)parameters;
            nonce = ivParameters.gpm();
            parameters = ivParameters.gpn();
        }
        if (!(parameters is CipherParameters))
        {
            throw new ArgumentException(StringTable.GetString(928704140));
        }
        CipherParameters keyParameters = (CipherParameters)parameters;
        SetKey(keyParameters.agtx(), nonce);
        // Reset after SetKey clears any accumulator and buffered bytes from an earlier message.
        Reset();
    }

    private void SetKey(byte[] key, byte[] nonce)
    {
        // The key must be exactly 32 bytes. The first 16 give r, and without an engine the last 16
        // are s.
        if (key.Length != 32)
        {
            throw new ArgumentException(StringTable.GetString(928709622));
        }
        if (cipher != null && (nonce == null || nonce.Length != BlockSize))
        {
            throw new ArgumentException(StringTable.GetString(928704173));
        }

        uint t0 = ByteOrder.nml(key, 0);
        uint t1 = ByteOrder.nml(key, 4);
        uint t2 = ByteOrder.nml(key, 8);
        uint t3 = ByteOrder.nml(key, 12);

        // Splits the first 128 key bits into 26-bit limbs while clearing the clamped bits. r4
        // takes bits 104 to 127 but its mask keeps only 20 of them, dropping the top four bits of
        // key byte 15.
        r0 = t0 & 0x03FFFFFFu;
        r1 = ((t0 >> 26) | (t1 << 6)) & 0x03FFFF03u;
        r2 = ((t1 >> 20) | (t2 << 12)) & 0x03FFC0FFu;
        r3 = ((t2 >> 14) | (t3 << 18)) & 0x03F03FFFu;
        r4 = (t3 >> 8) & 0x000FFFFFu;

        // Since 2^130 is congruent to 5 modulo 2^130 - 5, a product at weight 2^130 or above folds
        // back multiplied by 5. Keeping 5 * r here saves that multiply on every block.
        s1 = r1 * 5u;
        s2 = r2 * 5u;
        s3 = r3 * 5u;
        s4 = r4 * 5u;

        byte[] sourceBytes;
        int sourceOffset;
        if (cipher == null)
        {
            sourceBytes = key;
            sourceOffset = BlockSize;
        }
        else
        {
            sourceBytes = new byte[BlockSize];
            sourceOffset = 0;
            // The engine is configured from the key array and then run over the nonce. Its 16-byte
            // output replaces the key's second half as s.
            cipher.Configure(true, new CipherParameters(key, BlockSize, BlockSize));
            cipher.Hash(nonce, 0, sourceBytes, 0);
        }

        k0 = ByteOrder.nml(sourceBytes, sourceOffset);
        k1 = ByteOrder.nml(sourceBytes, sourceOffset + 4);
        k2 = ByteOrder.nml(sourceBytes, sourceOffset + 8);
        k3 = ByteOrder.nml(sourceBytes, sourceOffset + 12);
    }

    #endregion

    #region Mac

    public string AlgorithmName
    {
        get
        {
            if (cipher == null)
            {
                return StringTable.GetString(928703831);
            }
            return StringTable.GetString(928703815) + cipher.GetName();
        }
    }

    public int GetMacSize()
    {
        return BlockSize;
    }

    public void Update(byte input)
    {
        // Reuses a one-byte field so single-byte updates allocate nothing.
        singleByte[0] = input;
        BlockUpdate(singleByte, 0, 1);
    }

    public void BlockUpdate(byte[] input, int inOff, int len)
    {
        int copied = 0;
        while (len > copied)
        {
            // A full buffer is processed only when more input arrives, so the last block, even a
            // full one, stays buffered for DoFinal. For example, after 16 bytes the offset stays
            // 16 until a 17th byte arrives or DoFinal runs.
            if (currentBlockOffset == BlockSize)
            {
                ProcessBlock();
                currentBlockOffset = 0;
            }
            int toCopy = Math.Min(len - copied, BlockSize - currentBlockOffset);
            Array.Copy(input, inOff + copied, currentBlock, currentBlockOffset, toCopy);
            copied += toCopy;
            currentBlockOffset += toCopy;
        }
    }

    private void ProcessBlock()
    {
        if (currentBlockOffset < BlockSize)
        {
            // A short final block gets a 0x01 byte after its data and zeros after that. For
            // example, 3 data bytes put 1 at index 3 and zero indices 4 to 15.
            currentBlock[currentBlockOffset] = 1;
            for (int i = currentBlockOffset + 1; i < BlockSize; i++)
            {
                currentBlock[i] = 0;
            }
        }

        ulong t0 = ByteOrder.nml(currentBlock, 0);
        ulong t1 = ByteOrder.nml(currentBlock, 4);
        ulong t2 = ByteOrder.nml(currentBlock, 8);
        ulong t3 = ByteOrder.nml(currentBlock, 12);

        // Adds the block as limbs at bit offsets 0, 26, 52, 78 and 104; the top limb takes the
        // last 24 bits unmasked.
        h0 += (uint)(t0 & 0x03FFFFFFul);
        h1 += (uint)((((t1 << 32) | t0) >> 26) & 0x03FFFFFFul);
        h2 += (uint)((((t2 << 32) | t1) >> 20) & 0x03FFFFFFul);
        h3 += (uint)((((t3 << 32) | t2) >> 14) & 0x03FFFFFFul);
        h4 += (uint)(t3 >> 8);

        if (currentBlockOffset == BlockSize)
        {
            // Full blocks add 2^128: limb 4 has weight 2^104, so 1 << 24 in it is 2^104 * 2^24.
            h4 += 1u << 24;
        }

        // Schoolbook product of h and r. For example, h1 * r4 has weight 2^26 * 2^104 = 2^130, so
        // it enters d0 as h1 * s4.
        ulong d0 = Multiply(h0, r0) + Multiply(h1, s4) + Multiply(h2, s3) + Multiply(h3, s2) + Multiply(h4, s1);
        ulong d1 = Multiply(h0, r1) + Multiply(h1, r0) + Multiply(h2, s4) + Multiply(h3, s3) + Multiply(h4, s2);
        ulong d2 = Multiply(h0, r2) + Multiply(h1, r1) + Multiply(h2, r0) + Multiply(h3, s4) + Multiply(h4, s3);
        ulong d3 = Multiply(h0, r3) + Multiply(h1, r2) + Multiply(h2, r1) + Multiply(h3, r0) + Multiply(h4, s4);
        ulong d4 = Multiply(h0, r4) + Multiply(h1, r3) + Multiply(h2, r2) + Multiply(h3, r1) + Multiply(h4, r0);

        // The carry chain brings each limb back to 26 bits. The carry out of d4 is worth 2^130, so
        // it goes into h0 multiplied by 5, and h0's own overflow moves into h1.
        h0 = (uint)d0 & 0x03FFFFFFu;
        d1 += d0 >> 26;
        h1 = (uint)d1 & 0x03FFFFFFu;
        d2 += d1 >> 26;
        h2 = (uint)d2 & 0x03FFFFFFu;
        d3 += d2 >> 26;
        h3 = (uint)d3 & 0x03FFFFFFu;
        d4 += d3 >> 26;
        h4 = (uint)d4 & 0x03FFFFFFu;

        h0 += (uint)(d4 >> 26) * 5u;
        h1 += h0 >> 26;
        h0 &= 0x03FFFFFFu;
    }

    public int DoFinal(byte[] output, int outOff)
    {
        ArrayUtil2.aclr(output, outOff, BlockSize, StringTable.GetString(928703848));

        // The offset is zero only if no input arrived since the last reset; then h stays zero and
        // the tag equals s.
        if (currentBlockOffset > 0)
        {
            ProcessBlock();
        }

        // A full carry pass leaves every limb below 2^26 before h is compared with the modulus.
        h1 += h0 >> 26;
        h0 &= 0x03FFFFFFu;
        h2 += h1 >> 26;
        h1 &= 0x03FFFFFFu;
        h3 += h2 >> 26;
        h2 &= 0x03FFFFFFu;
        h4 += h3 >> 26;
        h3 &= 0x03FFFFFFu;
        h0 += (h4 >> 26) * 5u;
        h4 &= 0x03FFFFFFu;
        h1 += h0 >> 26;
        h0 &= 0x03FFFFFFu;

        uint carry;
        // Computes g = h + 5 - 2^130, which is h minus the modulus. If h is below the modulus, g4
        // underflows and its top bit is set.
        uint g0 = h0 + 5u;
        carry = g0 >> 26;
        g0 &= 0x03FFFFFFu;
        uint g1 = h1 + carry;
        carry = g1 >> 26;
        g1 &= 0x03FFFFFFu;
        uint g2 = h2 + carry;
        carry = g2 >> 26;
        g2 &= 0x03FFFFFFu;
        uint g3 = h3 + carry;
        carry = g3 >> 26;
        g3 &= 0x03FFFFFFu;
        uint g4 = h4 + carry - (1u << 26);

        // Branch-free choice: a set top bit gives 1 - 1 = 0 and keeps h, while a clear top bit
        // gives 0 - 1 = all ones and takes the reduced g.
        uint selectG = (g4 >> 31) - 1u;
        uint selectH = ~selectG;
        h0 = (h0 & selectH) | (g0 & selectG);
        h1 = (h1 & selectH) | (g1 & selectG);
        h2 = (h2 & selectH) | (g2 & selectG);
        h3 = (h3 & selectH) | (g3 & selectG);
        h4 = (h4 & selectH) | (g4 & selectG);

        // Repacks the five 26-bit limbs into four 32-bit words and adds s. Carries pass between
        // the words and the carry out of the last word is dropped, giving the sum mod 2^128.
        ulong f0 = (ulong)(h0 | (h1 << 26)) + (ulong)k0;
        ulong f1 = (ulong)((h1 >> 6) | (h2 << 20)) + (ulong)k1;
        ulong f2 = (ulong)((h2 >> 12) | (h3 << 14)) + (ulong)k2;
        ulong f3 = (ulong)((h3 >> 18) | (h4 << 8)) + (ulong)k3;

        ByteOrder.nmk((uint)f0, output, outOff);
        f1 += f0 >> 32;
        ByteOrder.nmk((uint)f1, output, outOff + 4);
        f2 += f1 >> 32;
        ByteOrder.nmk((uint)f2, output, outOff + 8);
        ByteOrder.nmk((uint)(f3 + (f2 >> 32)), output, outOff + 12);

        // The reset keeps r and s, so the next message reuses the same key without another Init.
        Reset();
        return BlockSize;
    }

    public void Reset()
    {
        // Only the buffer position and accumulator are cleared; the key values stay until the next
        // Init.
        currentBlockOffset = 0;
        h0 = 0;
        h1 = 0;
        h2 = 0;
        h3 = 0;
        h4 = 0;
    }

    private static ulong Multiply(uint a, uint b)
    {
        return (ulong)a * b;
    }

    #endregion
}
