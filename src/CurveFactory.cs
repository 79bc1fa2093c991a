/// <summary>
/// Describes one prime-field elliptic curve. The modulus is ByteFieldElement.Prime, while
/// coefficients A and B and the group order are parsed from hex strings in the constructor, and the
/// cofactor is one. It creates field elements and CurveContext points for that curve.
/// BuildLookupTable packs chosen points into a flat word array, which the nested EncodedPointTable
/// reads back either directly or by scanning every entry. Points rebuilt from the table get the
/// shared DefaultZs value of one as their Z.
/// </summary>
internal sealed class CurveFactory : CurveSpecBase
{
    public static readonly BigNumber Modulus = ByteFieldElement.Prime;

    /// <summary>
    /// Shared by every point rebuilt from a lookup table, so a stored x, y pair comes back with Z
    /// equal to one.
    /// </summary>
    private static readonly FieldElement[] DefaultZs = new FieldElement[] { new ByteFieldElement(BigNumber.One) };

    protected readonly CurveContext Infinity;

    public CurveFactory()
        : base(Modulus)
    {
        // Built before the curve parameters are set, with null x and y; GetInfinity returns this
        // same instance every time.
        Infinity = new CurveContext(this, (FieldElement)null, (FieldElement)null);
        ParameterA = CreateElement(new BigNumber(1, BigNumberFactory.FromHex(StringTable.GetString(928755318))));
        ParameterB = CreateElement(new BigNumber(1, BigNumberFactory.FromHex(StringTable.GetString(928755239))));
        Order = new BigNumber(1, BigNumberFactory.FromHex(StringTable.GetString(928755337)));
        Cofactor = BigNumber.One;
        CoordinateSystem = 2;
    }

    protected override CurveDefinition CloneCurve()
    {
        return new CurveFactory();
    }

    public override bool IsValidCode(int code)
    {
        return code == 2;
    }

    public BigNumber GetModulus()
    {
        return Modulus;
    }

    public override ECPoint GetInfinity()
    {
        return Infinity;
    }

    public override int GetFieldSize()
    {
        return Modulus.GetBitLength();
    }

    public override FieldElement CreateElement(BigNumber value)
    {
        return new ByteFieldElement(value);
    }

    protected internal override ECPoint CreatePoint(FieldElement x, FieldElement y, bool withCompression)
    {
        return new CurveContext(this, x, y, withCompression);
    }

    protected internal override ECPoint CreatePoint(FieldElement x, FieldElement y, FieldElement[] zs, bool withCompression)
    {
        return new CurveContext(this, x, y, zs, withCompression);
    }

    public override PointTableProvider BuildLookupTable(ECPoint[] points, int offset, int length)
    {
        // Each point takes ten words, five for x then five for y, so point i starts at word 10 *
        // i; a length of 3 gives a 30-word table.
        uint[] table = new uint[length * 5 * 2];
        int position = 0;

        for (int i = 0; i < length; i++)
        {
            ECPoint point = points[offset + i];

            // The cast requires raw coordinates of type ByteFieldElement; any other element type
            // throws InvalidCastException.
            BitOps.Copy(((ByteFieldElement)point.GetRawX()).Words, 0, table, position);
            position += 5;

            BitOps.Copy(((ByteFieldElement)point.GetRawY()).Words, 0, table, position);
            position += 5;
        }

        return new EncodedPointTable(this, table, length);
    }

    public override FieldElement CreateRandomElement(CipherEngine random)
    {
        uint[] words = BitOps.Create();
        HashOps.FillRandom(random, words);
        return new ByteFieldElement(words);
    }

    public override FieldElement CreateRandomNonZeroElement(CipherEngine random)
    {
        uint[] words = BitOps.Create();
        HashOps.FillRandomNonZero(random, words);
        return new ByteFieldElement(words);
    }

    private sealed class EncodedPointTable : PointTableBase
    {
        private readonly CurveFactory _outer;
        private readonly uint[] _table;
        private readonly int _size;

        internal EncodedPointTable(CurveFactory outer, uint[] table, int size)
        {
            _outer = outer;
            _table = table;
            _size = size;
        }

        public override int Size
        {
            get { return _size; }
        }

        public override ECPoint GetPointConstantTime(int index)
        {
            uint[] x = BitOps.Create();
            uint[] y = BitOps.Create();
            int position = 0;

            for (int entry = 0; entry < _size; entry++)
            {
                // Subtraction binds before the shift, so the mask is all ones only when entry
                // equals index. For index 3, entry 3 gives (0 - 1) >> 31 = -1 and entry 2 gives (1
                // - 1) >> 31 = 0. Every entry is read whatever the index, and an index outside the
                // table leaves x and y at zero.
                uint mask = (uint)((entry ^ index) - 1 >> 31);

                for (int word = 0; word < 5; word++)
                {
                    x[word] ^= _table[position + word] & mask;
                    y[word] ^= _table[position + 5 + word] & mask;
                }

                position += 10;
            }

            return CreatePoint(x, y);
        }

        public override ECPoint GetPoint(int index)
        {
            uint[] x = BitOps.Create();
            uint[] y = BitOps.Create();
            // Index 2 starts at word 20; unlike the scan above, only that entry is read, and an
            // index outside the table throws.
            int start = index * 5 * 2;

            for (int word = 0; word < 5; word++)
            {
                x[word] = _table[start + word];
                y[word] = _table[start + 5 + word];
            }

            return CreatePoint(x, y);
        }

        private ECPoint CreatePoint(uint[] x, uint[] y)
        {
            return _outer.CreatePoint(new ByteFieldElement(x), new ByteFieldElement(y), DefaultZs, false);
        }
    }
}
