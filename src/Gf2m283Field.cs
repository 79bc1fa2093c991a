/// <summary>
/// Arithmetic in the binary field GF(2^283), on elements held as five 64-bit words where bit i is
/// the coefficient of t^i. The code reduces by t^283 + t^12 + t^7 + t^5 + 1. Addition is XOR.
/// Multiplication and squaring first build an unreduced product of nine or more words, which Reduce
/// folds back into five words. MultiplyAdd and SquareAdd let callers accumulate several such
/// products before a single reduction. Inversion, half-trace and repeated squaring are built from
/// Square, Multiply and Reduce.
/// </summary>
internal sealed class Gf2m283Field
{
    /// <summary>
    /// Constant multiplier that SquareRoot applies to the odd-bit half of its input.
    /// </summary>
    private static readonly ulong[] RootFactor;

    public static void Add(ulong[] x, ulong[] y, ulong[] z)
    {
        z[0] = x[0] ^ y[0];
        z[1] = x[1] ^ y[1];
        z[2] = x[2] ^ y[2];
        z[3] = x[3] ^ y[3];
        z[4] = x[4] ^ y[4];
    }

    public static void AddWide(ulong[] xx, ulong[] yy, ulong[] zz)
    {
        zz[0] = xx[0] ^ yy[0];
        zz[1] = xx[1] ^ yy[1];
        zz[2] = xx[2] ^ yy[2];
        zz[3] = xx[3] ^ yy[3];
        zz[4] = xx[4] ^ yy[4];
        zz[5] = xx[5] ^ yy[5];
        zz[6] = xx[6] ^ yy[6];
        zz[7] = xx[7] ^ yy[7];
        zz[8] = xx[8] ^ yy[8];
    }

    /// <summary>
    /// Adding one flips only bit 0, because field addition is XOR.
    /// </summary>
    public static void AddOne(ulong[] x, ulong[] z)
    {
        z[0] = x[0] ^ 1UL;
        z[1] = x[1];
        z[2] = x[2];
        z[3] = x[3];
        z[4] = x[4];
    }

    private static void AddTo(ulong[] x, ulong[] z)
    {
        z[0] ^= x[0];
        z[1] ^= x[1];
        z[2] ^= x[2];
        z[3] ^= x[3];
        z[4] ^= x[4];
    }

    public static ulong[] CreateElement(BigNumber value)
    {
        return BigIntHelper.FromBigInteger(283, value);
    }

    public static void HalfTrace(ulong[] x, ulong[] z)
    {
        // Each of the 141 passes (i = 1, 3, ..., 281) squares z twice and then adds x, so z ends
        // as the sum of x^(4^j) for j = 0 to 141.
        ulong[] tt = BigIntHelper.Create(9);
        WordArray320.Copy(x, z);
        for (int i = 1; i < 283; i += 2)
        {
            ToWide(z, tt);
            Reduce(tt, z);
            ToWide(z, tt);
            Reduce(tt, z);
            AddTo(x, z);
        }
    }

    public static void Invert(ulong[] x, ulong[] z)
    {
        // Zero has no inverse, so it is rejected before the chain starts.
        if (WordArray320.IsZero(x))
        {
            throw new System.InvalidOperationException();
        }

        ulong[] t0 = WordArray320.Create();
        ulong[] t1 = WordArray320.Create();

        // Addition chain for x^(2^283 - 2), which equals x^-1. The temporaries hold x^(2^k - 1),
        // with k going 2, 4, 8, 16, 17, 34, 35, 70, 140, 141, 282; the final squaring appends the
        // trailing zero bit.
        Square(x, t0);
        Multiply(t0, x, t0);
        SquareRepeated(t0, 2, t1);
        Multiply(t1, t0, t1);
        SquareRepeated(t1, 4, t0);
        Multiply(t0, t1, t0);
        SquareRepeated(t0, 8, t1);
        Multiply(t1, t0, t1);
        Square(t1, t1);
        Multiply(t1, x, t1);
        SquareRepeated(t1, 17, t0);
        Multiply(t0, t1, t0);
        Square(t0, t0);
        Multiply(t0, x, t0);
        SquareRepeated(t0, 35, t1);
        Multiply(t1, t0, t1);
        SquareRepeated(t1, 70, t0);
        Multiply(t0, t1, t0);
        Square(t0, t0);
        Multiply(t0, x, t0);
        SquareRepeated(t0, 141, t1);
        Multiply(t1, t0, t1);
        Square(t1, z);
    }

    public static void Multiply(ulong[] x, ulong[] y, ulong[] z)
    {
        // The unreduced product can reach 565 bits, so it is formed in a wide buffer and then
        // reduced.
        ulong[] tt = WordArray320.CreateExt();
        MultiplyCore(x, y, tt);
        Reduce(tt, z);
    }

    public static void MultiplyAdd(ulong[] x, ulong[] y, ulong[] zz)
    {
        // The sum is left unreduced in zz, so several products can be accumulated and reduced
        // once.
        ulong[] tt = WordArray320.CreateExt();
        MultiplyCore(x, y, tt);
        AddWide(zz, tt, zz);
    }

    public static void Reduce(ulong[] xx, ulong[] z)
    {
        ulong x0 = xx[0], x1 = xx[1], x2 = xx[2], x3 = xx[3], x4 = xx[4];
        ulong x5 = xx[5], x6 = xx[6], x7 = xx[7], x8 = xx[8];

        // Word k starts at bit 64k, and 64k - 283 = 64(k-5) + 37. So words 8 down to 5 fold into
        // words k-5 and k-4 at shifts 37, 42, 44 and 49, the polynomial's low-term offsets 0, 5, 7
        // and 12 plus 37. Going downward leaves the excess in x4 to the final carry step.
        x3 ^= (x8 << 37) ^ (x8 << 42) ^ (x8 << 44) ^ (x8 << 49);
        x4 ^= (x8 >> 27) ^ (x8 >> 22) ^ (x8 >> 20) ^ (x8 >> 15);

        x2 ^= (x7 << 37) ^ (x7 << 42) ^ (x7 << 44) ^ (x7 << 49);
        x3 ^= (x7 >> 27) ^ (x7 >> 22) ^ (x7 >> 20) ^ (x7 >> 15);

        x1 ^= (x6 << 37) ^ (x6 << 42) ^ (x6 << 44) ^ (x6 << 49);
        x2 ^= (x6 >> 27) ^ (x6 >> 22) ^ (x6 >> 20) ^ (x6 >> 15);

        x0 ^= (x5 << 37) ^ (x5 << 42) ^ (x5 << 44) ^ (x5 << 49);
        x1 ^= (x5 >> 27) ^ (x5 >> 22) ^ (x5 >> 20) ^ (x5 >> 15);

        // Bits 27 and up of word 4 are positions 283 and above; they fold into word 0 by the same
        // offsets, and the mask then clears them.
        ulong carry = x4 >> 27;
        z[0] = x0 ^ carry ^ (carry << 5) ^ (carry << 7) ^ (carry << 12);
        z[1] = x1;
        z[2] = x2;
        z[3] = x3;
        z[4] = x4 & 0x0000000007FFFFFFUL;
    }

    public static void FoldTop(ulong[] z, int offset)
    {
        // Applies only Reduce's final carry step to the five words starting at offset, for values
        // whose only excess lies in word offset+4.
        ulong top = z[offset + 4];
        ulong carry = top >> 27;
        z[offset] ^= carry ^ (carry << 5) ^ (carry << 7) ^ (carry << 12);
        z[offset + 4] = top & 0x0000000007FFFFFFUL;
    }

    public static void SquareRoot(ulong[] x, ulong[] z)
    {
        ulong[] odd = WordArray320.Create();

        // The low 32 bits of each unshuffled word pair form the even half (bit 2i becomes bit i,
        // the square root of t^(2i)). The high bits form the odd half, which is multiplied by
        // RootFactor before the even half is XORed in.
        ulong u0 = BitInterleave.Unshuffle(x[0]);
        ulong u1 = BitInterleave.Unshuffle(x[1]);
        ulong even0 = (u0 & 0x00000000FFFFFFFFUL) | (u1 << 32);
        odd[0] = (u0 >> 32) | (u1 & 0xFFFFFFFF00000000UL);

        u0 = BitInterleave.Unshuffle(x[2]);
        u1 = BitInterleave.Unshuffle(x[3]);
        ulong even1 = (u0 & 0x00000000FFFFFFFFUL) | (u1 << 32);
        odd[1] = (u0 >> 32) | (u1 & 0xFFFFFFFF00000000UL);

        u0 = BitInterleave.Unshuffle(x[4]);
        ulong even2 = u0 & 0x00000000FFFFFFFFUL;
        odd[2] = u0 >> 32;

        Multiply(odd, RootFactor, z);

        z[0] ^= even0;
        z[1] ^= even1;
        z[2] ^= even2;
    }

    public static void Square(ulong[] x, ulong[] z)
    {
        ulong[] tt = BigIntHelper.Create(9);
        // Squaring over GF(2) only spreads the bits, moving bit i to bit 2i, so word 4's 27 bits
        // become word 8's 54 bits and no multiplication is needed before reduction.
        ToWide(x, tt);
        Reduce(tt, z);
    }

    public static void SquareAdd(ulong[] x, ulong[] zz)
    {
        ulong[] tt = BigIntHelper.Create(9);
        ToWide(x, tt);
        AddWide(zz, tt, zz);
    }

    /// <summary>
    /// Squares count times into z; a count of zero or less still squares once, because the first
    /// squaring comes before the loop test.
    /// </summary>
    public static void SquareRepeated(ulong[] x, int count, ulong[] z)
    {
        ulong[] tt = BigIntHelper.Create(9);
        ToWide(x, tt);
        Reduce(tt, z);

        while (--count > 0)
        {
            ToWide(z, tt);
            Reduce(tt, z);
        }
    }

    public static uint Trace(ulong[] x)
    {
        // The trace is taken as the XOR of bit 0 and bit 271 (word 4, bit 15), giving 0 or 1.
        return (uint)(x[0] ^ (x[4] >> 15)) & 1U;
    }

    protected static void PackLimbs(ulong[] zz)
    {
        ulong z0 = zz[0], z1 = zz[1], z2 = zz[2], z3 = zz[3], z4 = zz[4];
        ulong z5 = zz[5], z6 = zz[6], z7 = zz[7], z8 = zz[8], z9 = zz[9];
        // Turns ten 57-bit limbs back into 64-bit words: limb i starts at bit 57i, so for example
        // limb 1 puts its low 7 bits at the top of word 0 and the rest at the bottom of word 1.
        zz[0] = z0 ^ (z1 << 57);
        zz[1] = (z1 >> 7) ^ (z2 << 50);
        zz[2] = (z2 >> 14) ^ (z3 << 43);
        zz[3] = (z3 >> 21) ^ (z4 << 36);
        zz[4] = (z4 >> 28) ^ (z5 << 29);
        zz[5] = (z5 >> 35) ^ (z6 << 22);
        zz[6] = (z6 >> 42) ^ (z7 << 15);
        zz[7] = (z7 >> 49) ^ (z8 << 8);
        zz[8] = (z8 >> 56) ^ (z9 << 1);
        zz[9] = z9 >> 63;
    }

    protected static void Unpack(ulong[] x, ulong[] z)
    {
        ulong x0 = x[0], x1 = x[1], x2 = x[2], x3 = x[3], x4 = x[4];
        // Splits 283 bits into five 57-bit limbs (5 × 57 = 285); the last limb is not masked and
        // holds 55 bits from a reduced input.
        z[0] = x0 & 0x01FFFFFFFFFFFFFFUL;
        z[1] = ((x0 >> 57) ^ (x1 << 7)) & 0x01FFFFFFFFFFFFFFUL;
        z[2] = ((x1 >> 50) ^ (x2 << 14)) & 0x01FFFFFFFFFFFFFFUL;
        z[3] = ((x2 >> 43) ^ (x3 << 21)) & 0x01FFFFFFFFFFFFFFUL;
        z[4] = (x3 >> 36) ^ (x4 << 28);
    }

    protected static void MultiplyCore(ulong[] x, ulong[] y, ulong[] zz)
    {
        ulong[] f = new ulong[5];
        ulong[] g = new ulong[5];
        Unpack(x, f);
        Unpack(y, g);

        // zz doubles as the table scratch for MultiplyPrecomputed. Its entry 0 is never written
        // there but is read as the zero multiple of y, so zz[0] must be zero on entry.
        ulong[] table = zz;
        ulong[] h = new ulong[26];

        // Thirteen limb products: first the five diagonal products f[i]·g[i], then products of
        // XORed limb sums. Each is stored as two 57-bit limbs in h at its offset, and the XOR
        // combinations below recover the ten result limbs.
        MultiplyPrecomputed(table, f[0], g[0], h, 0);
        MultiplyPrecomputed(table, f[1], g[1], h, 2);
        MultiplyPrecomputed(table, f[2], g[2], h, 4);
        MultiplyPrecomputed(table, f[3], g[3], h, 6);
        MultiplyPrecomputed(table, f[4], g[4], h, 8);

        ulong f01 = f[0] ^ f[1], g01 = g[0] ^ g[1];
        ulong f02 = f[0] ^ f[2], g02 = g[0] ^ g[2];
        ulong f24 = f[2] ^ f[4], g24 = g[2] ^ g[4];
        ulong f34 = f[3] ^ f[4], g34 = g[3] ^ g[4];

        MultiplyPrecomputed(table, f02 ^ f[3], g02 ^ g[3], h, 18);
        MultiplyPrecomputed(table, f24 ^ f[1], g24 ^ g[1], h, 20);

        ulong fSum = f01 ^ f34, gSum = g01 ^ g34;
        ulong fAll = fSum ^ f[2], gAll = gSum ^ g[2];

        MultiplyPrecomputed(table, fSum, gSum, h, 22);
        MultiplyPrecomputed(table, fAll, gAll, h, 24);

        MultiplyPrecomputed(table, f01, g01, h, 10);
        MultiplyPrecomputed(table, f02, g02, h, 12);
        MultiplyPrecomputed(table, f24, g24, h, 14);
        MultiplyPrecomputed(table, f34, g34, h, 16);

        // Limb 0 is just the low half of f0·g0 and limb 9 the high half of f4·g4; the other limbs
        // reuse shared partial sums of h.
        zz[0] = h[0];
        zz[9] = h[9];

        ulong h01 = h[0] ^ h[1];
        ulong h012 = h01 ^ h[2];
        ulong r1 = h012 ^ h[10];
        zz[1] = r1;

        ulong h34 = h[3] ^ h[4];
        ulong h1112 = h[11] ^ h[12];
        ulong h3412 = h34 ^ h1112;
        ulong r2 = h012 ^ h3412;
        zz[2] = r2;

        ulong h0134 = h01 ^ h34;
        ulong h56 = h[5] ^ h[6];
        ulong lower = h0134 ^ h56 ^ h[8];
        ulong h1314 = h[13] ^ h[14];
        ulong middle = lower ^ h1314;
        ulong h182224 = h[18] ^ h[22] ^ h[24];
        ulong r3 = middle ^ h182224;
        zz[3] = r3;

        ulong h789 = h[7] ^ h[8] ^ h[9];
        ulong r8 = h789 ^ h[17];
        zz[8] = r8;

        ulong upper = h789 ^ h56;
        ulong h1516 = h[15] ^ h[16];
        ulong r7 = upper ^ h1516;
        zz[7] = r7;

        ulong r71 = r7 ^ r1;
        ulong h1920 = h[19] ^ h[20];
        ulong h2524 = h[25] ^ h[24];
        ulong h1823 = h[18] ^ h[23];
        ulong outer = h1920 ^ h2524;
        ulong r4 = outer ^ h1823 ^ r71;
        zz[4] = r4;

        ulong r28 = r2 ^ r8;
        ulong outer28 = outer ^ r28;
        ulong h2122 = h[21] ^ h[22];
        ulong r5 = outer28 ^ h2122;
        zz[5] = r5;

        ulong r6 = lower ^ h[0] ^ h[9] ^ h1314 ^ h[21] ^ h[23] ^ h[25];
        zz[6] = r6;

        PackLimbs(zz);
    }

    protected static void MultiplyPrecomputed(ulong[] table, ulong x, ulong y, ulong[] z, int offset)
    {
        // table[k] holds the carry-less product k·y for k = 1 to 7, built by shifts and XORs;
        // table[0] is left as found.
        table[1] = y;
        table[2] = table[1] << 1;
        table[3] = table[2] ^ y;
        table[4] = table[2] << 1;
        table[5] = table[4] ^ y;
        table[6] = table[3] << 1;
        table[7] = table[6] ^ y;

        // x is consumed as bits 0–2 first, then as 9-bit windows at shifts 48, 39, 30, 21, 12 and
        // 3, covering all 57 bits. high collects what each shifted part pushes past bit 63,
        // because a C# shift by -shift acts as a shift by 64 - shift.
        uint bits = (uint)x;
        ulong high = 0UL;
        ulong low = table[bits & 7];
        int shift = 48;
        do
        {
            bits = (uint)(x >> shift);
            ulong part = table[bits & 7]
                ^ (table[(bits >> 3) & 7] << 3)
                ^ (table[(bits >> 6) & 7] << 6);
            low ^= part << shift;
            high ^= part >> -shift;
        }
        while ((shift -= 9) > 0);

        // A window's top lookup, shifted by 6, loses y's bit 56 for entries 4 to 7. Where x has a
        // set bit at 11, 20, 29, 38, 47 or 56 and y bit 56 is set, this adds the missing bit to
        // high; for example, x bit 11 gives product bit 67, which is high bit 3.
        high ^= (x & 0x0100804020100800UL & (ulong)((long)(y << 7) >> 63)) >> 8;

        // The 114-bit product is stored as two 57-bit limbs: bits 57–63 of low join high shifted
        // up by 7.
        z[offset] = low & 0x01FFFFFFFFFFFFFFUL;
        z[offset + 1] = (low >> 57) ^ (high << 7);
    }

    protected static void ToWide(ulong[] x, ulong[] zz)
    {
        BitInterleave.Expand64To128(x, 0, 4, zz, 0);
        zz[8] = BitInterleave.Expand32To64((uint)x[4]);
    }
}
