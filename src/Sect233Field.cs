/*
 * Arithmetic in GF(2^233) with reduction polynomial x^233 + x^74 + 1, as the shifts in Reduce
 * show. An element is four ulong words, least significant first, and uses only the low 41 bits of
 * the last word (3·64 + 41 = 233); unreduced products and squares take eight words. Multiply and
 * Square build a wide value and then call Reduce, and Invert, HalfTrace and SquareRepeated chain
 * these calls. Multiplication works on four 59-bit limbs per operand, produced by Unpack, and
 * repacks the result with PackLimbs.
 */
using System;

internal sealed class Sect233Field
{
    /// <summary>
    /// Addition is word-wise XOR with no carries. Each index is read before it is written, so z may
    /// be the same array as x or y.
    /// </summary>
    public static void Add(ulong[] x, ulong[] y, ulong[] z)
    {
        z[0] = x[0] ^ y[0];
        z[1] = x[1] ^ y[1];
        z[2] = x[2] ^ y[2];
        z[3] = x[3] ^ y[3];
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
    }

    public static void AddOne(ulong[] x, ulong[] z)
    {
        z[0] = x[0] ^ 1ul;
        z[1] = x[1];
        z[2] = x[2];
        z[3] = x[3];
    }

    private static void AddTo(ulong[] x, ulong[] z)
    {
        z[0] ^= x[0];
        z[1] ^= x[1];
        z[2] ^= x[2];
        z[3] ^= x[3];
    }

    public static ulong[] FromBigInteger(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd value)
    {
        return BigIntHelper.nzi(233, value);
    }

    /// <summary>
    /// Each of the 116 passes (i = 1, 3, ..., 231) replaces z by z^4 + x, using two
    /// square-and-reduce steps and one XOR.
    /// </summary>
    public static void HalfTrace(ulong[] x, ulong[] z)
    {
        ulong[] tt = FieldOps.qhh();
        FieldOps.qhd(x, z);
        for (int i = 1; i < 233; i += 2)
        {
            ToWide(z, tt);
            Reduce(tt, z);
            ToWide(z, tt);
            Reduce(tt, z);
            AddTo(x, z);
        }
    }

    /// <summary>
    /// The chain computes x^(2^233 − 2), which is the inverse of a nonzero x. The exponents of the
    /// form 2^k − 1 grow through k = 2, 3, 6, 7, 14, 28, 29, 58, 116 and 232, and the final Square
    /// doubles the exponent.
    /// </summary>
    public static void Invert(ulong[] x, ulong[] z)
    {
        if (FieldOps.qhq(x))
        {
            throw new InvalidOperationException();
        }
        ulong[] t0 = FieldOps.qhf();
        ulong[] t1 = FieldOps.qhf();
        Square(x, t0);
        Multiply(t0, x, t0);
        Square(t0, t0);
        Multiply(t0, x, t0);
        SquareRepeated(t0, 3, t1);
        Multiply(t1, t0, t1);
        Square(t1, t1);
        Multiply(t1, x, t1);
        SquareRepeated(t1, 7, t0);
        Multiply(t0, t1, t0);
        SquareRepeated(t0, 14, t1);
        Multiply(t1, t0, t1);
        Square(t1, t1);
        Multiply(t1, x, t1);
        SquareRepeated(t1, 29, t0);
        Multiply(t0, t1, t0);
        SquareRepeated(t0, 58, t1);
        Multiply(t1, t0, t1);
        SquareRepeated(t1, 116, t0);
        Multiply(t0, t1, t0);
        Square(t0, z);
    }

    public static void Multiply(ulong[] x, ulong[] y, ulong[] z)
    {
        ulong[] tt = FieldOps.qhh();
        MultiplyKaratsuba(x, y, tt);
        Reduce(tt, z);
    }

    /// <summary>
    /// The product stays unreduced and is XORed into zz, so several products can be summed before a
    /// single Reduce.
    /// </summary>
    public static void MultiplyAdd(ulong[] x, ulong[] y, ulong[] zz)
    {
        ulong[] tt = FieldOps.qhh();
        MultiplyKaratsuba(x, y, tt);
        AddWide(zz, tt, zz);
    }

    /// <summary>
    /// Folds with x^233 = x^74 + 1. Word 7 starts at bit 448 = 233 + 215, so it lands at bit 215
    /// (word 3, shift 23) and at bit 289 (word 4, shift 33); shifts 41 and 31 carry the spill into
    /// the next word. Words 7 down to 4 are folded in that order because each fold feeds lower
    /// words that are folded next.
    /// </summary>
    public static void Reduce(ulong[] xx, ulong[] z)
    {
        ulong num = xx[0];
        ulong num2 = xx[1];
        ulong num3 = xx[2];
        ulong num4 = xx[3];
        ulong num5 = xx[4];
        ulong num6 = xx[5];
        ulong num7 = xx[6];
        ulong num8 = xx[7];
        num4 ^= num8 << 23;
        num5 ^= num8 >> 41 ^ num8 << 33;
        num6 ^= num8 >> 31;
        num3 ^= num7 << 23;
        num4 ^= num7 >> 41 ^ num7 << 33;
        num5 ^= num7 >> 31;
        num2 ^= num6 << 23;
        num3 ^= num6 >> 41 ^ num6 << 33;
        num4 ^= num6 >> 31;
        num ^= num5 << 23;
        num2 ^= num5 >> 41 ^ num5 << 33;
        num3 ^= num5 >> 31;
        // Bits 233 and up left in word 3 fold to bit 0 and to bit 74 (word 1, shift 10), and the
        // mask keeps the 41 valid bits.
        ulong num9 = num4 >> 41;
        z[0] = num ^ num9;
        z[1] = num2 ^ (num9 << 10);
        z[2] = num3;
        z[3] = num4 & 0x1FFFFFFFFFF;
    }

    /// <summary>
    /// Does the same final fold in place on the four words starting at offset. Only bits above 41 in
    /// word offset+3 move.
    /// </summary>
    public static void FoldTop(ulong[] z, int offset)
    {
        ulong num = z[offset + 3];
        ulong num2 = num >> 41;
        z[offset] ^= num2;
        z[offset + 1] ^= num2 << 10;
        z[offset + 3] = num & 0x1FFFFFFFFFF;
    }

    public static void SquareRoot(ulong[] x, ulong[] z)
    {
        ulong num = BitOps2.fyc(x[0]);
        ulong num2 = BitOps2.fyc(x[1]);
        ulong num3 = (num & 0xFFFFFFFFu) | (num2 << 32);
        ulong num4 = (num >> 32) | (num2 & 0xFFFFFFFF00000000uL);
        ulong num5 = BitOps2.fyc(x[2]);
        ulong num6 = BitOps2.fyc(x[3]);
        ulong num7 = (num5 & 0xFFFFFFFFu) | (num6 << 32);
        ulong num8 = (num5 >> 32) | (num6 & 0xFFFFFFFF00000000uL);
        ulong num9 = num8 >> 27;
        num8 ^= (num4 >> 27) | (num8 << 37);
        num4 ^= num4 << 37;
        ulong[] tt = FieldOps.qhh();
        int[] shifts = new int[3] { 32, 117, 191 };
        for (int i = 0; i < shifts.Length; i++)
        {
            int num10 = shifts[i] >> 6;
            int num11 = shifts[i] & 0x3F;
            tt[num10] ^= num4 << num11;
            // C# takes shift counts mod 64, so >> -num11 is >> (64 − num11); offset 117 gives word
            // 1 with shifts 53 and 11. No offset is a multiple of 64, which matters because such
            // an offset would make this a shift by 0.
            tt[num10 + 1] ^= (num8 << num11) | (num4 >> -num11);
            tt[num10 + 2] ^= (num9 << num11) | (num8 >> -num11);
            tt[num10 + 3] ^= num9 >> -num11;
        }

        Reduce(tt, z);
        z[0] ^= num3;
        z[1] ^= num7;
    }

    public static void Square(ulong[] x, ulong[] z)
    {
        ulong[] tt = FieldOps.qhh();
        ToWide(x, tt);
        Reduce(tt, z);
    }

    public static void SquareAdd(ulong[] x, ulong[] zz)
    {
        ulong[] tt = FieldOps.qhh();
        ToWide(x, tt);
        AddWide(zz, tt, zz);
    }

    /// <summary>
    /// The first squaring sits outside the loop, so count 3 yields x^8, and a count of 0 or less
    /// still squares once.
    /// </summary>
    public static void SquareRepeated(ulong[] x, int count, ulong[] z)
    {
        ulong[] tt = FieldOps.qhh();
        ToWide(x, tt);
        Reduce(tt, z);
        while (--count > 0)
        {
            ToWide(z, tt);
            Reduce(tt, z);
        }
    }

    /// <summary>
    /// Returns bit 0 XOR bit 159 (word 2, bit 31), as 0 or 1.
    /// </summary>
    public static uint Trace(ulong[] x)
    {
        return (uint)((int)(x[0] ^ (x[2] >> 31)) & 1);
    }

    /// <summary>
    /// Undoes the limb split. Limb i starts at bit 59i, so limb 1 puts 5 bits atop word 0 and the
    /// rest in word 1, and the split point moves 5 bits per word; limb 7 starts at bit 413.
    /// </summary>
    protected static void PackLimbs(ulong[] zz)
    {
        ulong num = zz[0];
        ulong num2 = zz[1];
        ulong num3 = zz[2];
        ulong num4 = zz[3];
        ulong num5 = zz[4];
        ulong num6 = zz[5];
        ulong num7 = zz[6];
        ulong num8 = zz[7];
        zz[0] = num ^ (num2 << 59);
        zz[1] = (num2 >> 5) ^ (num3 << 54);
        zz[2] = (num3 >> 10) ^ (num4 << 49);
        zz[3] = (num4 >> 15) ^ (num5 << 44);
        zz[4] = (num5 >> 20) ^ (num6 << 39);
        zz[5] = (num6 >> 25) ^ (num7 << 34);
        zz[6] = (num7 >> 30) ^ (num8 << 29);
        zz[7] = num8 >> 35;
    }

    /// <summary>
    /// Limbs start at bits 0, 59, 118 and 177. The first three are masked to 59 bits, and the last
    /// holds the remaining 56 bits.
    /// </summary>
    protected static void Unpack(ulong[] x, ulong[] z)
    {
        ulong num = x[0];
        ulong num2 = x[1];
        ulong num3 = x[2];
        ulong num4 = x[3];
        z[0] = num & 0x07FFFFFFFFFFFFFFuL;
        z[1] = ((num >> 59) ^ (num2 << 5)) & 0x07FFFFFFFFFFFFFFuL;
        z[2] = ((num2 >> 54) ^ (num3 << 10)) & 0x07FFFFFFFFFFFFFFuL;
        z[3] = (num3 >> 49) ^ (num4 << 15);
    }

    /// <summary>
    /// Karatsuba over four 59-bit limbs. Every partial product is XORed into zz, so zz must start
    /// zeroed.
    /// </summary>
    protected static void MultiplyKaratsuba(ulong[] x, ulong[] y, ulong[] zz)
    {
        ulong[] array = new ulong[4];
        ulong[] array2 = new ulong[4];
        Unpack(x, array);
        Unpack(y, array2);
        ulong[] array3 = new ulong[8];
        MultiplyWindow(array3, array[0], array2[0], zz, 0);
        MultiplyWindow(array3, array[1], array2[1], zz, 1);
        MultiplyWindow(array3, array[2], array2[2], zz, 2);
        MultiplyWindow(array3, array[3], array2[3], zz, 3);
        for (int i = 5; i > 0; i--)
        {
            zz[i] ^= zz[i - 1];
        }
        MultiplyWindow(array3, array[0] ^ array[1], array2[0] ^ array2[1], zz, 1);
        MultiplyWindow(array3, array[2] ^ array[3], array2[2] ^ array2[3], zz, 3);
        for (int j = 7; j > 1; j--)
        {
            zz[j] ^= zz[j - 2];
        }
        // At the second level, the product of the summed limb pairs goes in at limb 3, and the
        // product of the summed halves, built in array4, is added over limbs 2 to 5.
        ulong num = array[0] ^ array[2];
        ulong num2 = array[1] ^ array[3];
        ulong num3 = array2[0] ^ array2[2];
        ulong num4 = array2[1] ^ array2[3];
        MultiplyWindow(array3, num ^ num2, num3 ^ num4, zz, 3);
        ulong[] array4 = new ulong[3];
        MultiplyWindow(array3, num, num3, array4, 0);
        MultiplyWindow(array3, num2, num4, array4, 1);
        ulong num5 = array4[0];
        ulong num6 = array4[1];
        ulong num7 = array4[2];
        zz[2] ^= num5;
        zz[3] ^= num5 ^ num6;
        zz[4] ^= num7 ^ num6;
        zz[5] ^= num7;
        PackLimbs(zz);
    }

    /// <summary>
    /// Carry-less multiply of two limbs, two 3-bit digits per step via a table of y times 0..7.
    /// The 118-bit result is split 59/59 across z[zOff] and z[zOff+1].
    /// </summary>
    protected static void MultiplyWindow(ulong[] table, ulong x, ulong y, ulong[] z, int zOff)
    {
        table[1] = y;
        table[2] = table[1] << 1;
        table[3] = table[2] ^ y;
        table[4] = table[2] << 1;
        table[5] = table[4] ^ y;
        table[6] = table[3] << 1;
        table[7] = table[6] ^ y;
        // Six bits of x are read per step as two 3-bit table indexes. Bits 0..5 come first, and i
        // = 54, 48, ..., 6 covers the rest of the 59-bit limb.
        uint num = (uint)x;
        ulong num2 = 0uL;
        ulong num3 = table[(int)num & 7] ^ (table[(int)(num >> 3) & 7] << 3);
        int i = 54;
        do
        {
            num = (uint)(x >> i);
            ulong num4 = table[(int)num & 7] ^ (table[(int)(num >> 3) & 7] << 3);
            num3 ^= num4 << i;
            // Bits pushed past 64 collect in num2, since >> -i is >> (64 − i); at i = 54 that
            // keeps the top 10 bits. The 128-bit result is then cut at bit 59.
            num2 ^= num4 >> -i;
            i -= 6;
        }
        while (i > 0);

        z[zOff] ^= num3 & 0x07FFFFFFFFFFFFFFuL;
        z[zOff + 1] ^= (num3 >> 59) ^ (num2 << 5);
    }

    protected static void ToWide(ulong[] x, ulong[] zz)
    {
        BitOps2.fxy(x, 0, 4, zz, 0);
    }
}
