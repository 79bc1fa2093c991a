
internal sealed class SecP192K1Field
{
  internal static readonly uint[] Modulus;
  private static readonly uint[] ModulusWide;
  private static readonly uint[] ModulusWideComplement;

  public static void AddModulus(uint[] x, uint[] y, uint[] z)
  {
    if (BigIntCore.qja(x, y, z) != 0U || z[5] == uint.MaxValue && BigIntCore.qjo(z, SecP192K1Field.Modulus))
      BigIntHelper.nym(6, 4553U, z);
  }

  public static void AddWideModulus(uint[] xx, uint[] yy, uint[] zz)
  {
    if (BigIntHelper.nyk(12, xx, yy, zz) != 0U || zz[11] == uint.MaxValue && BigIntHelper.nzk(12, zz, SecP192K1Field.ModulusWide))
    {
      if (BigIntHelper.nyq(SecP192K1Field.ModulusWideComplement.Length, SecP192K1Field.ModulusWideComplement, zz) != 0U)
        BigIntHelper.nzm(12, zz, SecP192K1Field.ModulusWideComplement.Length);
    }
  }

  public static void ReduceOnce(uint[] x, uint[] z)
  {
    if (BigIntHelper.nzl(6, x, z) != 0U || z[5] == uint.MaxValue && BigIntCore.qjo(z, SecP192K1Field.Modulus))
      BigIntHelper.nym(6, 4553U, z);
  }

  public static uint[] DecodeScalar(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd value)
  {
    uint[] numArray = BigIntHelper.nzh(192, value);
    if (numArray[5] == uint.MaxValue && BigIntCore.qjo(numArray, SecP192K1Field.Modulus))
      BigIntCore.qke(SecP192K1Field.Modulus, numArray);
    return numArray;
  }

  public static void Halve(uint[] a, uint[] z)
  {
    if ((a[0] & 1U) == 0U)
    {
      BigIntHelper.nzw(6, a, 0U, z);
    }
    else
    {
      uint num = BigIntCore.qja(a, SecP192K1Field.Modulus, z);
      BigIntHelper.nzw(6, z, num);
    }
  }

  public static void Negate(uint[] x, uint[] z) => ModularMultiplier.pec(SecP192K1Field.Modulus, x, z);

  public static int IsZero(uint[] x)
  {
    uint num1 = 0;
    for (int index = 0; index < 6; ++index)
      num1 |= x[index];
    // Folding the lowest bit into the shifted value keeps num2 below 2^31 but non-zero whenever
    // any limb is non-zero, so the sign test cannot be fooled by a top bit. For example, num1 =
    // 0x80000000 gives num2 = 0x40000000 and a result of 0, while num1 = 0 gives -1 >> 31 = -1.
    uint num2 = num1 >> 1 | num1 & 1U;
    // Returns -1 for zero and 0 otherwise, with no branch on the value.
    return (int) num2 - 1 >> 31;
  }

  public static void MultiplyModulus(uint[] w, uint[] x, uint[] z)
  {
    // The double-width product is reduced back to six words by ReduceProduct, which reads it from
    // offsets 0 and 6.
    uint[] zz = BigIntCore.qji();
    BigIntCore.qjt(w, x, zz);
    SecP192K1Field.ReduceProduct(zz, z);
  }

  public static void MultiplyWide(uint[] xx, uint[] yy, uint[] zz)
  {
    if (BigIntCore.qju(xx, yy, zz) != 0U || zz[11] == uint.MaxValue && BigIntHelper.nzk(12, zz, SecP192K1Field.ModulusWide))
    {
      if (BigIntHelper.nyq(SecP192K1Field.ModulusWideComplement.Length, SecP192K1Field.ModulusWideComplement, zz) != 0U)
        BigIntHelper.nzm(12, zz, SecP192K1Field.ModulusWideComplement.Length);
    }
  }

  public static void NegateOrZero(uint[] x, uint[] z)
  {
    if (SecP192K1Field.IsZero(x) != 0)
      BigIntCore.qkc(SecP192K1Field.Modulus, SecP192K1Field.Modulus, z);
    else
      BigIntCore.qkc(SecP192K1Field.Modulus, x, z);
  }

  public static void RandomizeScalar(CipherEngine random, uint[] z)
  {
    byte[] numArray = new byte[24];
    // Draws 24 bytes (6 words of 32 bits) and redraws until the check against Modulus passes.
    // There is no limit on the number of attempts.
    do
    {
      random.NextBytes(numArray);
      ByteOrder.nml(numArray, 0, z, 0, 6);
    }
    while (BigIntHelper.nzp(6, z, SecP192K1Field.Modulus) == 0);
  }

  public static void RandomNonZero(CipherEngine random, uint[] x)
  {
    // Repeats whole draws until the value is non-zero, so zero is never returned.
    do
    {
      SecP192K1Field.RandomizeScalar(random, x);
    }
    while (SecP192K1Field.IsZero(x) != 0);
  }

  public static void ReduceProduct(uint[] xx, uint[] z)
  {
    ulong num = BigIntCore.qjv(4553U, xx, 6, xx, 0, z, 0);
    if (BigIntCore.qjx(4553U, num, z, 0) != 0U || z[5] == uint.MaxValue && BigIntCore.qjo(z, SecP192K1Field.Modulus))
      BigIntHelper.nym(6, 4553U, z);
  }

  public static void SetFromUInt(uint x, uint[] z)
  {
    if (x != 0U && BigIntCore.qjy(4553U, x, z, 0) != 0U || z[5] == uint.MaxValue && BigIntCore.qjo(z, SecP192K1Field.Modulus))
      BigIntHelper.nym(6, 4553U, z);
  }

  public static void Square(uint[] x, uint[] z)
  {
    uint[] zz = BigIntCore.qji();
    BigIntCore.qkb(x, zz);
    SecP192K1Field.ReduceProduct(zz, z);
  }

  public static void SquareRepeated(uint[] x, int count, uint[] z)
  {
    uint[] numArray = BigIntCore.qji();
    BigIntCore.qkb(x, numArray);
    // The first squaring runs before the count test, so count = 3 yields x^8 and any count below 1
    // still squares once.
    for (SecP192K1Field.ReduceProduct(numArray, z); --count > 0; SecP192K1Field.ReduceProduct(numArray, z))
      BigIntCore.qkb(z, numArray);
  }

  public static void ConditionalSubtract(uint[] x, uint[] y, uint[] z)
  {
    if (BigIntCore.qkc(x, y, z) != 0)
      BigIntHelper.oai(6, 4553U, z);
  }

  public static void ConditionalSubtractWide(uint[] xx, uint[] yy, uint[] zz)
  {
    if (BigIntHelper.oag(12, xx, yy, zz) != 0)
    {
      if (BigIntHelper.oam(SecP192K1Field.ModulusWideComplement.Length, SecP192K1Field.ModulusWideComplement, zz) != 0)
        BigIntHelper.nzd(12, zz, SecP192K1Field.ModulusWideComplement.Length);
    }
  }

  public static void ClearAndNormalize(uint[] x, uint[] z)
  {
    if (BigIntHelper.nzz(6, x, 0U, z) != 0U || z[5] == uint.MaxValue && BigIntCore.qjo(z, SecP192K1Field.Modulus))
      BigIntHelper.nym(6, 4553U, z);
  }
}

internal sealed class BerOctetStringParser : ReaderBase, IStreamReader
{
  private readonly Asn1InputStream source;

  internal BerOctetStringParser(Asn1InputStream source) => this.source = source;

  public Stream OpenStream() => new ResponseStream(this.source);

  public Asn1Object ToAsn1Object()
  {
    try
    {
      return BerOctetStringParser.ParseSource(this.source);
    }
    catch (IOException ex)
    {
      // IOException is rewrapped with its message appended and kept as the inner exception.
      throw new ResponseException(StringTable.GetString(928712261) + ex.Message, ex);
    }
  }

  internal static AttributeSequence ParseSource(Asn1InputStream source) => new AttributeSequence(StreamCopier.aeec(new ResponseStream(source)));
}
