using System;

/// <summary>
/// Elements of the 233-bit binary field are four 64-bit words, with the top word holding 41 bits
/// (3*64+41 = 233). Double-width products use eight words.
/// </summary>
internal sealed class Sect233Field
{
    /// <summary>
    /// In characteristic 2, addition and subtraction are both XOR, so no carries cross between
    /// words.
    /// </summary>
    public static void Add(ulong[] A_0, ulong[] A_1, ulong[] A_2)
    {
        A_2[0] = A_0[0] ^ A_1[0];
        A_2[1] = A_0[1] ^ A_1[1];
        A_2[2] = A_0[2] ^ A_1[2];
        A_2[3] = A_0[3] ^ A_1[3];
    }

    /// <summary>
    /// Same XOR addition over the eight-word double-width form, used to accumulate products before
    /// reduction.
    /// </summary>
    public static void AddWide(ulong[] A_0, ulong[] A_1, ulong[] A_2)
    {
        A_2[0] = A_0[0] ^ A_1[0];
        A_2[1] = A_0[1] ^ A_1[1];
        A_2[2] = A_0[2] ^ A_1[2];
        A_2[3] = A_0[3] ^ A_1[3];
        A_2[4] = A_0[4] ^ A_1[4];
        A_2[5] = A_0[5] ^ A_1[5];
        A_2[6] = A_0[6] ^ A_1[6];
        A_2[7] = A_0[7] ^ A_1[7];
    }

    /// <summary>
    /// Adding one only flips bit 0. The other words are copied so the output can be a separate
    /// array.
    /// </summary>
    public static void AddOne(ulong[] A_0, ulong[] A_1)
    {
        A_1[0] = A_0[0] ^ 1ul;
        A_1[1] = A_0[1];
        A_1[2] = A_0[2];
        A_1[3] = A_0[3];
    }

    private static void AddTo(ulong[] A_0, ulong[] A_1)
    {
        A_1[0] ^= A_0[0];
        A_1[1] ^= A_0[1];
        A_1[2] ^= A_0[2];
        A_1[3] ^= A_0[3];
    }

    public static ulong[] FromBigInteger(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd value)
    {
        return BigIntHelper.nzi(233, value);
    }

    public static void SquareRoot(ulong[] A_0, ulong[] A_1)
    {
        ulong[] array = FieldOps.qhh();
        FieldOps.qhd(A_0, A_1);
        // The loop variable is only a counter. The body runs 116 times (i = 1, 3, ..., 231).
        for (int i = 1; i < 233; i += 2)
        {
            Copy(A_1, array);
            Reduce(array, A_1);
            Copy(A_1, array);
            Reduce(array, A_1);
            AddTo(A_0, A_1);
        }
    }

    /// <summary>
    /// A chain of squarings and multiplications. The run lengths double (3, 7, 14, 29, 58, 116), so
    /// only about a dozen multiplications are needed.
    /// </summary>
    public static void Invert(ulong[] A_0, ulong[] A_1)
    {
        if (FieldOps.qhq(A_0))
        {
            throw new InvalidOperationException();
        }
        ulong[] array = FieldOps.qhf();
        ulong[] array2 = FieldOps.qhf();
        Square(A_0, array);
        Multiply(array, A_0, array);
        Square(array, array);
        Multiply(array, A_0, array);
        SquareRepeatedly(array, 3, array2);
        Multiply(array2, array, array2);
        Square(array2, array2);
        Multiply(array2, A_0, array2);
        SquareRepeatedly(array2, 7, array);
        Multiply(array, array2, array);
        SquareRepeatedly(array, 14, array2);
        Multiply(array2, array, array2);
        Square(array2, array2);
        Multiply(array2, A_0, array2);
        SquareRepeatedly(array2, 29, array);
        Multiply(array, array2, array);
        SquareRepeatedly(array, 58, array2);
        Multiply(array2, array, array2);
        SquareRepeatedly(array2, 116, array);
        Multiply(array, array2, array);
        Square(array, A_1);
    }

    public static void Multiply(ulong[] A_0, ulong[] A_1, ulong[] A_2)
    {
        ulong[] array = FieldOps.qhh();
        MultiplyKaratsuba(A_0, A_1, array);
        Reduce(array, A_2);
    }

    /// <summary>
    /// Leaves the result unreduced in the eight-word accumulator. The caller must reduce it once
    /// all terms are summed.
    /// </summary>
    public static void MultiplyAdd(ulong[] A_0, ulong[] A_1, ulong[] A_2)
    {
        ulong[] array = FieldOps.qhh();
        MultiplyKaratsuba(A_0, A_1, array);
        AddWide(A_2, array, A_2);
    }

    /// <summary>
    /// Folds a double-width value back to 233 bits. Bits at 233 and above land again at bit 0 and
    /// bit 74. For example, the top 23 bits of word 3 go to bit 0 and to bit 10 of word 1 (64+10 =
    /// 74).
    /// </summary>
    public static void Reduce(ulong[] A_0, ulong[] A_1)
    {
        ulong num = A_0[0];
        ulong num2 = A_0[1];
        ulong num3 = A_0[2];
        ulong num4 = A_0[3];
        ulong num5 = A_0[4];
        ulong num6 = A_0[5];
        ulong num7 = A_0[6];
        ulong num8 = A_0[7];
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
        ulong num9 = num4 >> 41;
        A_1[0] = num ^ num9;
        A_1[1] = num2 ^ (num9 << 10);
        A_1[2] = num3;
        // 0x1FFFFFFFFFF keeps 41 bits, so the result stays below 2^233.
        A_1[3] = num4 & 0x1FFFFFFFFFF;
    }

    /// <summary>
    /// Does the same final fold in place on the four words starting at A_1. Only bits above 41 in
    /// word A_1+3 move.
    /// </summary>
    public static void ReduceAt(ulong[] A_0, int A_1)
    {
        ulong num = A_0[A_1 + 3];
        ulong num2 = num >> 41;
        A_0[A_1] ^= num2;
        A_0[A_1 + 1] ^= num2 << 10;
        A_0[A_1 + 3] = num & 0x1FFFFFFFFFF;
    }

    public static void ReduceFromBytes(ulong[] A_0, ulong[] A_1)
    {
        ulong num = BitOps2.fyc(A_0[0]);
        ulong num2 = BitOps2.fyc(A_0[1]);
        ulong num3 = (num & 0xFFFFFFFFu) | (num2 << 32);
        ulong num4 = (num >> 32) | (num2 & 0xFFFFFFFF00000000uL);
        ulong num5 = BitOps2.fyc(A_0[2]);
        ulong num6 = BitOps2.fyc(A_0[3]);
        ulong num7 = (num5 & 0xFFFFFFFFu) | (num6 << 32);
        ulong num8 = (num5 >> 32) | (num6 & 0xFFFFFFFF00000000uL);
        ulong num9 = num8 >> 27;
        num8 ^= (num4 >> 27) | (num8 << 37);
        num4 ^= num4 << 37;
        ulong[] array = FieldOps.qhh();
        // Offsets 32, 117 and 191 give word/shift pairs 0/32, 1/53 and 2/63. No shift is 0, which
        // matters because ">> -0" would not clear the term. The word index reaches at most 5.
        int[] array2 = new int[3] { 32, 117, 191 };
        for (int i = 0; i < array2.Length; i++)
        {
            int num10 = array2[i] >> 6;
            int num11 = array2[i] & 0x3F;
            array[num10] ^= num4 << num11;
            array[num10 + 1] ^= (num8 << num11) | (num4 >> -num11);
            array[num10 + 2] ^= (num9 << num11) | (num8 >> -num11);
            array[num10 + 3] ^= num9 >> -num11;
        }

        Reduce(array, A_1);
        A_1[0] ^= num3;
        A_1[1] ^= num7;
    }

    public static void Square(ulong[] A_0, ulong[] A_1)
    {
        ulong[] array = FieldOps.qhh();
        Copy(A_0, array);
        Reduce(array, A_1);
    }

    public static void SquareMultiply(ulong[] A_0, ulong[] A_1)
    {
        ulong[] array = FieldOps.qhh();
        Copy(A_0, array);
        AddWide(A_1, array, A_1);
    }

    public static void SquareRepeatedly(ulong[] A_0, int A_1, ulong[] A_2)
    {
        ulong[] array = FieldOps.qhh();
        Copy(A_0, array);
        Reduce(array, A_2);
        // Pre-decrement: a count of 1 squares once, and zero or a negative count still squares
        // once.
        while (--A_1 > 0)
        {
            Copy(A_2, array);
            Reduce(array, A_2);
        }
    }

    public static uint GetLowBit(ulong[] A_0)
    {
        // Combines bit 0 with bit 159 (word 2, bit 31), giving a single 0/1 result.
        return (uint)((int)(A_0[0] ^ (A_0[2] >> 31)) & 1);
    }

    protected static void ReduceWide(ulong[] A_0)
    {
        ulong num = A_0[0];
        ulong num2 = A_0[1];
        ulong num3 = A_0[2];
        ulong num4 = A_0[3];
        ulong num5 = A_0[4];
        ulong num6 = A_0[5];
        ulong num7 = A_0[6];
        ulong num8 = A_0[7];
        // Repacks eight 59-bit limbs into contiguous 64-bit words. Each shift grows by 5 because
        // 64-59 = 5.
        A_0[0] = num ^ (num2 << 59);
        A_0[1] = (num2 >> 5) ^ (num3 << 54);
        A_0[2] = (num3 >> 10) ^ (num4 << 49);
        A_0[3] = (num4 >> 15) ^ (num5 << 44);
        A_0[4] = (num5 >> 20) ^ (num6 << 39);
        A_0[5] = (num6 >> 25) ^ (num7 << 34);
        A_0[6] = (num7 >> 30) ^ (num8 << 29);
        A_0[7] = num8 >> 35;
    }

    /// <summary>
    /// Splits the 233 bits into limbs of 59 bits (0x07FF... is 59 ones). The last limb holds the
    /// remaining 56.
    /// </summary>
    protected static void Normalize(ulong[] A_0, ulong[] A_1)
    {
        ulong num = A_0[0];
        ulong num2 = A_0[1];
        ulong num3 = A_0[2];
        ulong num4 = A_0[3];
        A_1[0] = num & 0x07FFFFFFFFFFFFFFuL;
        A_1[1] = ((num >> 59) ^ (num2 << 5)) & 0x07FFFFFFFFFFFFFFuL;
        A_1[2] = ((num2 >> 54) ^ (num3 << 10)) & 0x07FFFFFFFFFFFFFFuL;
        A_1[3] = (num3 >> 49) ^ (num4 << 15);
    }

    /// <summary>
    /// Karatsuba over four 59-bit limbs. Every partial product is XORed into A_2, so A_2 must start
    /// zeroed.
    /// </summary>
    protected static void MultiplyKaratsuba(ulong[] A_0, ulong[] A_1, ulong[] A_2)
    {
        ulong[] array = new ulong[4];
        ulong[] array2 = new ulong[4];
        Normalize(A_0, array);
        Normalize(A_1, array2);
        // Slot 0 of this table is never written and must stay zero, because a zero digit looks it
        // up.
        ulong[] array3 = new ulong[8];
        MultiplyWindow(array3, array[0], array2[0], A_2, 0);
        MultiplyWindow(array3, array[1], array2[1], A_2, 1);
        MultiplyWindow(array3, array[2], array2[2], A_2, 2);
        MultiplyWindow(array3, array[3], array2[3], A_2, 3);
        for (int i = 5; i > 0; i--)
        {
            A_2[i] ^= A_2[i - 1];
        }
        MultiplyWindow(array3, array[0] ^ array[1], array2[0] ^ array2[1], A_2, 1);
        MultiplyWindow(array3, array[2] ^ array[3], array2[2] ^ array2[3], A_2, 3);
        for (int j = 7; j > 1; j--)
        {
            A_2[j] ^= A_2[j - 2];
        }
        ulong num = array[0] ^ array[2];
        ulong num2 = array[1] ^ array[3];
        ulong num3 = array2[0] ^ array2[2];
        ulong num4 = array2[1] ^ array2[3];
        MultiplyWindow(array3, num ^ num2, num3 ^ num4, A_2, 3);
        ulong[] array4 = new ulong[3];
        MultiplyWindow(array3, num, num3, array4, 0);
        MultiplyWindow(array3, num2, num4, array4, 1);
        ulong num5 = array4[0];
        ulong num6 = array4[1];
        ulong num7 = array4[2];
        A_2[2] ^= num5;
        A_2[3] ^= num5 ^ num6;
        A_2[4] ^= num7 ^ num6;
        A_2[5] ^= num7;
        ReduceWide(A_2);
    }

    /// <summary>
    /// Carry-less multiply of two limbs, two 3-bit digits per step via a table of A_2 times 0..7.
    /// The 118-bit result is split 59/59 across A_3[A_4] and A_3[A_4+1].
    /// </summary>
    protected static void MultiplyWindow(ulong[] A_0, ulong A_1, ulong A_2, ulong[] A_3, int A_4)
    {
        A_0[1] = A_2;
        A_0[2] = A_0[1] << 1;
        A_0[3] = A_0[2] ^ A_2;
        A_0[4] = A_0[2] << 1;
        A_0[5] = A_0[4] ^ A_2;
        A_0[6] = A_0[3] << 1;
        A_0[7] = A_0[6] ^ A_2;
        uint num = (uint)A_1;
        ulong num2 = 0uL;
        ulong num3 = A_0[(int)num & 7] ^ (A_0[(int)(num >> 3) & 7] << 3);
        int i = 54;
        do
        {
            num = (uint)(A_1 >> i);
            ulong num4 = A_0[(int)num & 7] ^ (A_0[(int)(num >> 3) & 7] << 3);
            num3 ^= num4 << i;
            // C# masks shift counts to six bits, so ">> -i" means ">> (64-i)" and picks up the
            // bits that "<< i" dropped.
            num2 ^= num4 >> -i;
            i -= 6;
        }
        while (i > 0);

        A_3[A_4] ^= num3 & 0x07FFFFFFFFFFFFFFuL;
        A_3[A_4 + 1] ^= (num3 >> 59) ^ (num2 << 5);
    }

    protected static void Copy(ulong[] A_0, ulong[] A_1)
    {
        BitOps2.fxy(A_0, 0, 4, A_1, 0);
    }
}
