/// <summary>
/// Performs modular arithmetic on values stored as eight 32-bit words, with 16-word arrays for
/// double-width products; most operations call a helper and then apply a correction with
/// ReductionWord when the helper returns nonzero or, with the top word all ones, qhm holds against
/// FieldModulus. Multiplications and squarings fill a double-width temporary that Reduce brings
/// back to eight words.
/// </summary>
internal sealed class FieldArithmetic
{
	private const uint ReductionWord = 977u;

	internal static readonly uint[] FieldModulus;

	private static readonly uint[] ExtendedModulus;

	private static readonly uint[] ExtendedComplement;

	public static void Add(uint[] a, uint[] b, uint[] z)
	{
		// The costlier comparison with FieldModulus is only made when word 7 is 0xFFFFFFFF; the
		// same test recurs in Subtract, RandomElement, Reduce, ReduceFromWord and ShiftLeft.
		if (aud.qgy(a, b, z) != 0 || (z[7] == uint.MaxValue && aud.qhm(z, FieldModulus)))
		{
			BigIntHelper.nym(8, ReductionWord, z);
		}
	}

	public static void MultiplyFull(uint[] X, uint[] Y, uint[] Z)
	{
		if (BigIntHelper.nyk(16, X, Y, Z) != 0 || (Z[15] == uint.MaxValue && BigIntHelper.nzk(16, Z, ExtendedModulus)))
		{
			if (BigIntHelper.nyq(ExtendedComplement.Length, ExtendedComplement, Z) != 0)
			{
				BigIntHelper.nzm(16, Z, ExtendedComplement.Length);
			}
		}
	}

	public static void Subtract(uint[] x, uint[] z)
	{
		if (BigIntHelper.nzl(8, x, z) != 0 || (z[7] == uint.MaxValue && aud.qhm(z, FieldModulus)))
		{
			BigIntHelper.nym(8, ReductionWord, z);
		}
	}

	public static uint[] RandomElement(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd random)
	{
		uint[] array = BigIntHelper.nzh(256, random);
		if (array[7] == uint.MaxValue && aud.qhm(array, FieldModulus))
		{
			aud.qie(FieldModulus, array);
		}
		return array;
	}

	public static void Halve(uint[] x, uint[] z)
	{
		if ((x[0] & 1) == 0)
		{
			// Even input is shifted directly with a zero carry-in; odd input is first combined
			// with FieldModulus through the qgy call that Add uses, and the word qgy returns is
			// fed into the shift.
			BigIntHelper.nzw(8, x, 0u, z);
		}
		else
		{
			uint num = aud.qgy(x, FieldModulus, z);
			BigIntHelper.nzw(8, z, num);
		}
	}

	public static void Invert(uint[] x, uint[] z)
	{
		ModularMultiplier.pec(FieldModulus, x, z);
	}

	public static int IsZero(uint[] z)
	{
		uint num = 0u;
		for (int i = 0; i < 8; i++)
		{
			num |= z[i];
		}
		// Folding bit 0 into the shifted value keeps the OR below 2^31 while keeping it nonzero,
		// so the subtract-and-shift gives -1 for zero and 0 otherwise; without it 0xFFFFFFFF would
		// become -2 and read as zero.
		num = (num >> 1) | (num & 1);
		return ((int)num - 1) >> 31;
	}

	public static void MultiplyMod(uint[] x, uint[] y, uint[] z)
	{
		uint[] array = aud.qhg();
		aud.qhr(x, y, array);
		Reduce(array, z);
	}

	public static void MultiplyAccumulate(uint[] x, uint[] y, uint[] z)
	{
		if (aud.qhs(x, y, z) != 0 || (z[15] == uint.MaxValue && BigIntHelper.nzk(16, z, ExtendedModulus)))
		{
			if (BigIntHelper.nyq(ExtendedComplement.Length, ExtendedComplement, z) != 0)
			{
				BigIntHelper.nzm(16, z, ExtendedComplement.Length);
			}
		}
	}

	public static void Negate(uint[] x, uint[] z)
	{
		if (IsZero(x) != 0)
		{
			aud.qic(FieldModulus, FieldModulus, z);
		}
		else
		{
			aud.qic(FieldModulus, x, z);
		}
	}

	public static void FillRandom(CipherEngine random, uint[] z)
	{
		byte[] array = new byte[32];
		// Rejection sampling: 32 fresh bytes refill all eight words until nzp against FieldModulus
		// returns nonzero.
		do
		{
			random.NextBytes(array);
			ByteOrder.nml(array, 0, z, 0, 8);
		}
		while (BigIntHelper.nzp(8, z, FieldModulus) == 0);
	}

	public static void FillRandomNonZero(CipherEngine random, uint[] z)
	{
		do
		{
			FillRandom(random, z);
		}
		while (IsZero(z) != 0);
	}

	public static void Reduce(uint[] xx, uint[] z)
	{
		// Passes the upper half of xx (offset 8) and the lower half (offset 0) with ReductionWord;
		// the high word returned is folded in again by qhx before the final correction.
		ulong num = aud.qht(ReductionWord, xx, 8, xx, 0, z, 0);
		if (aud.qhx(ReductionWord, num, z, 0) != 0 || (z[7] == uint.MaxValue && aud.qhm(z, FieldModulus)))
		{
			BigIntHelper.nym(8, ReductionWord, z);
		}
	}

	public static void ReduceFromWord(uint x, uint[] z)
	{
		if ((x != 0 && aud.qhy(ReductionWord, x, z, 0) != 0) || (z[7] == uint.MaxValue && aud.qhm(z, FieldModulus)))
		{
			BigIntHelper.nym(8, ReductionWord, z);
		}
	}

	public static void Square(uint[] x, uint[] z)
	{
		uint[] array = aud.qhg();
		aud.qib(x, array);
		Reduce(array, z);
	}

	public static void SquareRepeated(uint[] x, int count, uint[] z)
	{
		uint[] array = aud.qhg();
		aud.qib(x, array);
		Reduce(array, z);
		// count is the total number of squarings: 3 gives one before the loop and two inside it,
		// and 1 or less gives one.
		while (--count > 0)
		{
			aud.qib(z, array);
			Reduce(array, z);
		}
	}

	public static void AddTo(uint[] a, uint[] b, uint[] z)
	{
		if (aud.qic(a, b, z) != 0)
		{
			BigIntHelper.oai(8, ReductionWord, z);
		}
	}

	public static void MultiplyReduced(uint[] X, uint[] Y, uint[] Z)
	{
		// Unlike MultiplyFull, the follow-up step runs only when both calls return nonzero, with
		// no check against ExtendedModulus.
		if (BigIntHelper.oag(16, X, Y, Z) != 0 && BigIntHelper.oam(ExtendedComplement.Length, ExtendedComplement, Z) != 0)
		{
			BigIntHelper.nzd(16, Z, ExtendedComplement.Length);
		}
	}

	public static void ShiftLeft(uint[] x, uint[] z)
	{
		if (BigIntHelper.nzz(8, x, 0u, z) != 0 || (z[7] == uint.MaxValue && aud.qhm(z, FieldModulus)))
		{
			BigIntHelper.nym(8, ReductionWord, z);
		}
	}
}
