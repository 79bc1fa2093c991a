using System;

/// <summary>
/// Core of SHA-512. Input is gathered into 8-byte words, 16 words form a block, and subclasses
/// supply the initial H values and the output.
/// </summary>
internal abstract class Sha512Base : KeyMaterial, IDigest
{
    private byte[] buffer;
    private int bufferOffset;
    private long byteCount1;
    private long byteCount2;
    internal ulong H0;
    internal ulong H1;
    internal ulong H2;
    internal ulong H3;
    internal ulong H4;
    internal ulong H5;
    internal ulong H6;
    internal ulong H7;
    private int wordOffset;
    internal static readonly ulong[] RoundConstants;

    public abstract string AlgorithmName();
    public abstract int GetDigestSize();
    public abstract int DoFinal(byte[] output, int offset);
    public abstract IDigest Copy();
    public abstract void Reset(IDigest other);

    private int byteLength = 128;
    private ulong[] words = new ulong[80];

    internal Sha512Base()
    {
        // Holds one 64-bit word, not a whole block; ProcessBlock consumes 8 bytes at a time.
        buffer = new byte[8];
        Reset();
    }

    internal Sha512Base(Sha512Base other)
    {
        buffer = new byte[other.buffer.Length];
        CopyState(other);
    }

    protected void CopyState(Sha512Base other)
    {
        Array.Copy(other.buffer, 0, buffer, 0, other.buffer.Length);
        bufferOffset = other.bufferOffset;
        byteCount1 = other.byteCount1;
        byteCount2 = other.byteCount2;
        H0 = other.H0;
        H1 = other.H1;
        H2 = other.H2;
        H3 = other.H3;
        H4 = other.H4;
        H5 = other.H5;
        H6 = other.H6;
        H7 = other.H7;
        Array.Copy(other.words, 0, words, 0, other.words.Length);
        wordOffset = other.wordOffset;
    }

    public void Update(byte input)
    {
        buffer[bufferOffset++] = input;
        if (bufferOffset == buffer.Length)
        {
            ProcessBlock(buffer, 0);
            bufferOffset = 0;
        }
        byteCount1++;
    }

    public void Update(byte[] input, int offset, int length)
    {
        // Finish a partly filled word byte by byte, so that whole words can then be read straight
        // from the input.
        while (bufferOffset != 0 && length > 0)
        {
            Update(input[offset]);
            offset++;
            length--;
        }

        // The strict '>' leaves the final word's bytes to the byte-wise path, which passes a full
        // word to ProcessBlock on its own.
        while (length > buffer.Length)
        {
            ProcessBlock(input, offset);
            offset += buffer.Length;
            length -= buffer.Length;
            byteCount1 += buffer.Length;
        }

        while (length > 0)
        {
            Update(input[offset]);
            offset++;
            length--;
        }
    }

    public void Finish()
    {
        AdjustByteCounts();
        // The total is kept in bytes; shifting by 3 turns it into the bit length.
        long lowBits = byteCount1 << 3;
        long highBits = byteCount2;

        // Appends the 0x80 padding byte, then zeros up to the next word boundary.
        Update(128);
        while (bufferOffset != 0)
            Update(0);

        WriteLengthBits(lowBits, highBits);
        Transform();
    }

    public virtual void Reset()
    {
        byteCount1 = 0L;
        byteCount2 = 0L;
        bufferOffset = 0;
        for (int i = 0; i < buffer.Length; i++)
            buffer[i] = 0;
        wordOffset = 0;
        Array.Clear(words, 0, words.Length);
    }

    internal void ProcessBlock(byte[] input, int offset)
    {
        words[wordOffset] = ByteOrder.ToUInt64(input, offset);
        if (++wordOffset == 16)
            Transform();
    }

    private void AdjustByteCounts()
    {
        // 2^61 - 1. Bits above 61 move into byteCount2, so that the later shift by 3 cannot
        // overflow.
        if (byteCount1 > 2305843009213693951L)
        {
            byteCount2 += byteCount1 >>> 61;
            byteCount1 &= 2305843009213693951L;
        }
    }

    internal void WriteLengthBits(long lowBits, long highBits)
    {
        // Words 14 and 15 must be free for the 128-bit length; with more than 14 words used, the
        // current block is processed first.
        if (wordOffset > 14)
            Transform();

        words[14] = (ulong)highBits;
        words[15] = (ulong)lowBits;
    }

    internal void Transform()
    {
        AdjustByteCounts();

        // Expands the 16 block words to 80 for the 80 steps.
        for (int t = 16; t <= 79; t++)
            words[t] = Sigma1(words[t - 2]) + words[t - 7] + Sigma0(words[t - 15]) + words[t - 16];

        ulong a = H0;
        ulong b = H1;
        ulong c = H2;
        ulong d = H3;
        ulong e = H4;
        ulong f = H5;
        ulong g = H6;
        ulong h = H7;

        int k = 0;
        // 10 passes of 8 unrolled steps give 80 steps. The working variables rotate roles instead
        // of being shifted.
        for (int round = 0; round < 10; round++)
        {
            h += Sum1(e) + Ch(e, f, g) + RoundConstants[k] + words[k++];
            d += h;
            h += Sum0(a) + Maj(a, b, c);

            g += Sum1(d) + Ch(d, e, f) + RoundConstants[k] + words[k++];
            c += g;
            g += Sum0(h) + Maj(h, a, b);

            f += Sum1(c) + Ch(c, d, e) + RoundConstants[k] + words[k++];
            b += f;
            f += Sum0(g) + Maj(g, h, a);

            e += Sum1(b) + Ch(b, c, d) + RoundConstants[k] + words[k++];
            a += e;
            e += Sum0(f) + Maj(f, g, h);

            d += Sum1(a) + Ch(a, b, c) + RoundConstants[k] + words[k++];
            h += d;
            d += Sum0(e) + Maj(e, f, g);

            c += Sum1(h) + Ch(h, a, b) + RoundConstants[k] + words[k++];
            g += c;
            c += Sum0(d) + Maj(d, e, f);

            b += Sum1(g) + Ch(g, h, a) + RoundConstants[k] + words[k++];
            f += b;
            b += Sum0(c) + Maj(c, d, e);

            a += Sum1(f) + Ch(f, g, h) + RoundConstants[k] + words[k++];
            e += a;
            a += Sum0(b) + Maj(b, c, d);
        }

        H0 += a;
        H1 += b;
        H2 += c;
        H3 += d;
        H4 += e;
        H5 += f;
        H6 += g;
        H7 += h;

        wordOffset = 0;
        // Clearing the block words means the padding relies on zeros already being in place.
        Array.Clear(words, 0, 16);
    }

    private static ulong Ch(ulong x, ulong y, ulong z)
    {
        return (x & y) ^ (~x & z);
    }

    private static ulong Maj(ulong x, ulong y, ulong z)
    {
        return (x & y) ^ (x & z) ^ (y & z);
    }

    private static ulong Sum0(ulong x)
    {
        // Each pair of shifts is a right rotation, here by 28, 34 and 39.
        return (x << 36 | x >> 28) ^ (x << 30 | x >> 34) ^ (x << 25 | x >> 39);
    }

    private static ulong Sum1(ulong x)
    {
        return (x << 50 | x >> 14) ^ (x << 46 | x >> 18) ^ (x << 23 | x >> 41);
    }

    private static ulong Sigma0(ulong x)
    {
        return (x << 63 | x >> 1) ^ (x << 56 | x >> 8) ^ (x >> 7);
    }

    private static ulong Sigma1(ulong x)
    {
        return (x << 45 | x >> 19) ^ (x << 3 | x >> 61) ^ (x >> 6);
    }

    public int GetBlockSize()
    {
        return byteLength;
    }
}
