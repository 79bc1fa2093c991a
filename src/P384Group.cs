/// <summary>
/// Two curve classes build field elements and points over a 12-word and a 6-word prime field. Each
/// one packs the qqc and qqd values of a run of points into one flat uint array. A nested table
/// class reads an entry back either directly or by a masked pass over every entry, and rebuilds a
/// point with the shared unitZ array. EcKeyWrapper pairs an octet source with an integer and
/// converts to and from a two-element array. ModularArithmetic forms a 32-word result in zz from
/// two 16-word inputs using split halves, and TransferEventArgs carries two endpoints and two byte
/// counts.
/// </summary>
sealed class P384Group : CurveSpecBase {
	/// <summary>
	/// One instance, built with null coordinates, serves as the value GetInfinity returns for the
	/// life of this curve.
	/// </summary>
	protected readonly dmw infinity;
	public P384Group() : base(Modulus) {
		this.infinity = new dmw((CurveDefinition)this, (FieldElement)null, (FieldElement)null);
		uvk = CreateElement(new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, BigNumberFactory.afdn(StringTable.GetString(928748211))));
		uvl = CreateElement(new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, BigNumberFactory.afdn(StringTable.GetString(928747903))));
		uvm = new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, BigNumberFactory.afdn(StringTable.GetString(928747913)));
		uvn = dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajae;
		// IsValidCode accepts only this same value, 2.
		uvo = 2;
	}
	public static readonly dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd Modulus = Field384Element.Prime;
	/// <summary>
	/// This static array is shared by every point that a P384PointTable rebuilds. Code that changes
	/// a point's Z array in place would affect all of those points.
	/// </summary>
	static readonly FieldElement[] unitZ = new FieldElement[] {new Field384Element(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajae)};
	protected override CurveDefinition CloneCurve() {
		return new P384Group();
	}
	public override bool IsValidCode(int code) {
		return code == 2;
	}
	public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd GetModulus() {
		return Modulus;
	}
	public override ECPoint GetInfinity() {
		return this.infinity;
	}
	public override int GetFieldSize() {
		return Modulus.ajbg();
	}
	public override FieldElement CreateElement(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd value) {
		return new Field384Element(value);
	}
	protected internal override ECPoint CreatePoint(FieldElement x, FieldElement y, bool compressed) {
		return new dmw((CurveDefinition)this, x, y, compressed);
	}
	protected internal override ECPoint CreatePoint(FieldElement x, FieldElement y, FieldElement[] zs, bool compressed) {
		return new dmw((CurveDefinition)this, x, y, zs, compressed);
	}
	/// <summary>
	/// Entry i takes 24 words: x in table[24i..24i+12) and y in table[24i+12..24i+24). The source
	/// points are points[offset..offset+count), so for count 4 the array holds 96 words.
	/// </summary>
	public override PointTableProvider BuildLookupTable(ECPoint[] points, int offset, int count) {
		uint[] table = new uint[count * 12 * 2];
		int position = 0;
		for (int i = 0; i < count; i++) {
			ECPoint point = points[offset + i];
			// The casts throw InvalidCastException unless both values are Field384Element
			// instances.
			BigIntHelper.nyx(12, ((Field384Element)(object)point.qqc()).limbs, 0, table, position);
			position += 12;
			BigIntHelper.nyx(12, ((Field384Element)(object)point.qqd()).limbs, 0, table, position);
			position += 12;
		}
		return new P384PointTable(this, table, count);
	}
	public override FieldElement CreateRandomElement(CipherEngine engine) {
		uint[] words = BigIntHelper.nyz(12);
		FieldArithmetic3.kkf(engine, words);
		return new Field384Element(words);
	}
	public override FieldElement CreateRandomNonZeroElement(CipherEngine engine) {
		uint[] words = BigIntHelper.nyz(12);
		FieldArithmetic3.kkg(engine, words);
		return new Field384Element(words);
	}
	sealed class P384PointTable : PointTableBase {
		readonly P384Group owner;
		readonly uint[] table;
		readonly int size;
		internal P384PointTable(P384Group owner, uint[] table, int size) {
			this.owner = owner;
			this.table = table;
			this.size = size;
		}
		public override int Size {
			get {
				return this.size;
			}
		}
		/// <summary>
		/// Every entry is visited and masked whatever the index, so the work done does not depend
		/// on which entry is wanted. For an index in 0..size-1 exactly one entry passes its mask.
		/// An index of size or more matches nothing and leaves x and y all zero.
		/// </summary>
		public override ECPoint GetPointConstantTime(int index) {
			int offset, i, j;

			uint[] x = BigIntHelper.nyz(12);
			uint[] y = BigIntHelper.nyz(12);
			offset = 0;
			for (i = 0; i < this.size; i++) {
				// The shift binds after the subtraction. For index 3 and i 3, (0 - 1) >> 31 is -1,
				// giving the mask 0xFFFFFFFF. For i 5, (6 - 1) >> 31 is 0, giving the mask 0.
				uint mask = (uint)((i ^ index) - 1 >> 31);
				for (j = 0; j < 12; j++) {
					x[j] ^= this.table[offset + j] & mask;
					y[j] ^= this.table[offset + 12 + j] & mask;
				}
				offset += 24;
			}
			return CreateTablePoint(x, y);
		}
		/// <summary>
		/// This is a direct indexed copy with no masking, so its timing and memory access depend on
		/// the index. An index outside the table throws from the array access.
		/// </summary>
		public override ECPoint GetPoint(int index) {
			uint[] x = BigIntHelper.nyz(12);
			uint[] y = BigIntHelper.nyz(12);
			int offset = index * 12 * 2;
			for (int i = 0; i < 12; i++) {
				x[i] = this.table[offset + i];
				y[i] = this.table[offset + 12 + i];
			}
			return CreateTablePoint(x, y);
		}
		/// <summary>
		/// Each table point gets new x and y elements but shares unitZ, and it is created with
		/// compressed set to false.
		/// </summary>
		private ECPoint CreateTablePoint(uint[] x, uint[] y) {
			return this.owner.CreatePoint((FieldElement)new Field384Element(x), (FieldElement)new Field384Element(y), P384Group.unitZ, false);
		}
	}
}
/// <summary>
/// This class mirrors P384Group with 6-word elements and PrimeFieldElement. In the constructor, uvk
/// and uvl come straight from values rather than from a string table.
/// </summary>
sealed class P192Group : CurveSpecBase {
	protected readonly ajj infinity;
	public P192Group() : base(Modulus) {
		this.infinity = new ajj((CurveDefinition)this, (FieldElement)null, (FieldElement)null);
		uvk = CreateElement(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajad);
		uvl = CreateElement(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajdq(3L));
		uvm = new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, BigNumberFactory.afdn(StringTable.GetString(928755144)));
		uvn = dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajae;
		uvo = 2;
	}
	public static readonly dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd Modulus = PrimeFieldElement.Prime;
	static readonly FieldElement[] unitZ = new FieldElement[] {new PrimeFieldElement(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajae)};
	protected override CurveDefinition CloneCurve() {
		return new P192Group();
	}
	public override bool IsValidCode(int code) {
		return code == 2;
	}
	public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd GetModulus() {
		return Modulus;
	}
	public override ECPoint GetInfinity() {
		return this.infinity;
	}
	public override int GetFieldSize() {
		return Modulus.ajbg();
	}
	public override FieldElement CreateElement(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd value) {
		return new PrimeFieldElement(value);
	}
	protected internal override ECPoint CreatePoint(FieldElement x, FieldElement y, bool compressed) {
		return new ajj((CurveDefinition)this, x, y, compressed);
	}
	protected internal override ECPoint CreatePoint(FieldElement x, FieldElement y, FieldElement[] zs, bool compressed) {
		return new ajj((CurveDefinition)this, x, y, zs, compressed);
	}
	public override PointTableProvider BuildLookupTable(ECPoint[] points, int offset, int count) {
		// Entry i takes 12 words here: x in table[12i..12i+6) and y in table[12i+6..12i+12).
		uint[] table = new uint[count * 6 * 2];
		int position = 0;
		for (int i = 0; i < count; i++) {
			ECPoint point = points[offset + i];
			BigIntCore.qje(((PrimeFieldElement)(object)point.qqc()).words, 0, table, position);
			position += 6;
			BigIntCore.qje(((PrimeFieldElement)(object)point.qqd()).words, 0, table, position);
			position += 6;
		}
		return new P192PointTable(this, table, count);
	}
	public override FieldElement CreateRandomElement(CipherEngine engine) {
		uint[] words = BigIntCore.qjg();
		SecP192K1Field.RandomizeScalar(engine, words);
		return new PrimeFieldElement(words);
	}
	public override FieldElement CreateRandomNonZeroElement(CipherEngine engine) {
		uint[] words = BigIntCore.qjg();
		SecP192K1Field.RandomNonZero(engine, words);
		return new PrimeFieldElement(words);
	}
	sealed class P192PointTable : PointTableBase {
		readonly P192Group owner;
		readonly uint[] table;
		readonly int size;
		internal P192PointTable(P192Group owner, uint[] table, int size) {
			this.owner = owner;
			this.table = table;
			this.size = size;
		}
		public override int Size {
			get {
				return this.size;
			}
		}
		public override ECPoint GetPointConstantTime(int index) {
			int offset, i, j;

			uint[] x = BigIntCore.qjg();
			uint[] y = BigIntCore.qjg();
			offset = 0;
			for (i = 0; i < this.size; i++) {
				// This uses the same mask as in P384PointTable, but the step between entries is 12
				// words instead of 24.
				uint mask = (uint)((i ^ index) - 1 >> 31);
				for (j = 0; j < 6; j++) {
					x[j] ^= this.table[offset + j] & mask;
					y[j] ^= this.table[offset + 6 + j] & mask;
				}
				offset += 12;
			}
			return CreateTablePoint(x, y);
		}
		public override ECPoint GetPoint(int index) {
			uint[] x = BigIntCore.qjg();
			uint[] y = BigIntCore.qjg();
			int offset = index * 6 * 2;
			for (int i = 0; i < 6; i++) {
				x[i] = this.table[offset + i];
				y[i] = this.table[offset + 6 + i];
			}
			return CreateTablePoint(x, y);
		}
		private ECPoint CreateTablePoint(uint[] x, uint[] y) {
			return this.owner.CreatePoint((FieldElement)new PrimeFieldElement(x), (FieldElement)new PrimeFieldElement(y), P192Group.unitZ, false);
		}
	}
}
/// <summary>
/// The octets are kept at position 0 and the integer at position 1. Both the array constructor and
/// ToAsn1Object use this order, so a converted object reads back the same way.
/// </summary>
sealed class EcKeyWrapper : BaseNode {
	readonly IntegerValue value;
	readonly ByteSource2 octets;
	public EcKeyWrapper(byte[] data, int number) {
		this.octets = new MemoryByteSource(data);
		this.value = new IntegerValue(number);
	}
	private EcKeyWrapper(ArrayValue array) {
		// Any array that does not hold exactly two items is rejected with ArgumentException before
		// either item is read.
		if (array.__nd65f186a27e95efe31bf52f7() != 2) {
			throw new ArgumentException(StringTable.GetString(928737091), StringTable.GetString(928756277));
		}
		octets = ByteSource2.FromObject((object)array[0]);
		value = IntegerValue.plk((object)array[1]);
	}
	/// <summary>
	/// An existing wrapper is returned as the same instance, and an ArrayValue is parsed. Anything
	/// else, null included, throws ArgumentException.
	/// </summary>
	public static EcKeyWrapper FromObject(object obj) {
		if (obj is EcKeyWrapper wrapper) {
			return wrapper;
		}
		if (obj is ArrayValue array) {
			return new EcKeyWrapper(array);
		}
		throw new ArgumentException(StringTable.GetString(928711053) + ListFactory.whv(obj), StringTable.GetString(928756426));
	}
	public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd GetBasePoint() {
		return this.value.plm();
	}
	public byte[] GetEncodedKey() {
		return this.octets.GetOctets();
	}
	public override Asn1Object ToAsn1Object() {
		BaseNode[] nodes = new BaseNode[2];
		nodes[0] = this.octets;
		nodes[1] = this.value;
		return new BufferAdapter(nodes);
	}
}
/// <summary>
/// Both methods read x (and y) as two 8-word halves at offsets 0 and 8, and write 32 words into zz.
/// </summary>
abstract class ModularArithmetic {
	public static void MultiplyMod(uint[] x, uint[] y, uint[] zz) {
		aud.qhr(x, y, zz);
		// By this point the low halves' product fills zz[0..16) and the high halves' product fills
		// zz[16..32).
		aud.qhr(x, 8, y, 8, zz, 16);
		// These additions fold the two half products into the middle of zz. The carries that
		// overflow past word 24 are collected in carry and added back at the end.
		uint carry = aud.qhb(zz, 8, zz, 16);
		uint lowCarry = carry + aud.qha(zz, 0, zz, 8, 0u);
		carry += aud.qha(zz, 24, zz, 16, lowCarry);
		uint[] diffX = aud.qhe();
		uint[] diffY = aud.qhe();
		// Each half difference is stored as a magnitude. The two results are compared, so negative
		// is true when the signs of the two differences are unequal, which makes the true cross
		// product negative.
		bool negative = !(aud.qhi(x, 8, x, 0, diffX, 0) == aud.qhi(y, 8, y, 0, diffY, 0));
		uint[] product = aud.qhg();
		aud.qhr(diffX, diffY, product);
		// The product of the magnitudes is added to or subtracted from zz[8..24) depending on that
		// sign. This supplies the middle term.
		carry += (uint)(negative ? (int)BigIntHelper.nyq(16, product, 0, zz, 8) : BigIntHelper.oam(16, product, 0, zz, 8));
		// The carries gathered above are pushed into zz from word 24 upward.
		BigIntHelper.nys(32, carry, zz, 24);
	}
	/// <summary>
	/// This follows the same steps as MultiplyMod, with x taking the place of both inputs.
	/// </summary>
	public static void SquareMod(uint[] x, uint[] zz) {
		aud.qib(x, zz);
		aud.qib(x, 8, zz, 16);
		uint carry = aud.qhb(zz, 8, zz, 16);
		uint lowCarry = carry + aud.qha(zz, 0, zz, 8, 0u);
		carry += aud.qha(zz, 24, zz, 16, lowCarry);
		uint[] diff = aud.qhe();
		aud.qhi(x, 8, x, 0, diff, 0);
		uint[] square = aud.qhg();
		aud.qib(diff, square);
		// A square of the difference can never be negative, so the sign test from MultiplyMod is
		// dropped and only the non-negative branch's call is used.
		carry += (uint)BigIntHelper.oam(16, square, 0, zz, 8);
		BigIntHelper.nys(32, carry, zz, 24);
	}
}
/// <summary>
/// This class is immutable: all four values are fixed at construction and exposed only through
/// getters.
/// </summary>
sealed class TransferEventArgs : EventArgs {
	readonly dgv source;
	readonly bje target;
	readonly long bytesSent;
	readonly long bytesReceived;
	internal TransferEventArgs(dgv source, bje target, long bytesSent, long bytesReceived) {
		this.source = source;
		this.target = target;
		this.bytesSent = bytesSent;
		this.bytesReceived = bytesReceived;
	}
	public dgv GetSource() {
		return this.source;
	}
	public bje GetTarget() {
		return this.target;
	}
	public long GetBytesSent() {
		return this.bytesSent;
	}
	public long GetBytesReceived() {
		return this.bytesReceived;
	}
}
