/*
 * Defines several separate pieces: a block-cipher factory, a binary-field elliptic curve of degree
 * 193 with a packed table of precomputed points, an event-argument holder, a writer for
 * literal-data packets, a key-material codec, and a generator of random secret keys. The curve
 * copies the affine x and y of each point into one flat ulong array, and its nested table rebuilds
 * points from that array, either by direct index or by a scan that reads every row. The
 * literal-data writer allows one open packet stream at a time, and Reset must clear it before the
 * next OpenWrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

/// <summary>
/// Factory whose engine is built from the requested size through three nested wrappers, and which
/// reports algorithm id 2.
/// </summary>
internal sealed class BaseFactory : BlockCipherBase
{
    protected override btc CreateEngine(int size)
    {
        return new ckp(new dax(aegk.__n34cb86b642e59755fa9cad93(size)));
    }

    [System.Runtime.CompilerServices.SpecialName]
    protected override short GetAlgorithmId()
    {
        return 2;
    }
}
/// <summary>
/// Curve over a binary field of degree 193; the base-constructor arguments (193, 15, 0, 0) match
/// the constants returned by GetBitLength, GetMiddleExponent, GetSeed and GetTrace.
/// </summary>
internal sealed class BinaryCurve193 : bgp
{
    protected readonly hn Root;
    public BinaryCurve193()
        : base(193, 15, 0, 0)
    {
        // Root is created with null coordinates and is the point that GetRootNode returns.
        Root = new hn(this, null, null);
        // The first two coefficients go through ConvertElement into field elements, the third is
        // kept as the raw number, and uvo is fixed at 6.
        uvk = ConvertElement(new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, ddb.afdn(StringTable.las(928744816))));
        uvl = ConvertElement(new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, ddb.afdn(StringTable.las(928744759))));
        uvm = new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, ddb.afdn(StringTable.las(928744879)));
        uvn = dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajaf;
        uvo = 6;
    }

    /// <summary>
    /// Single shared Z coordinate given to every point rebuilt from a precomputed table, so those
    /// points are built from stored affine x and y.
    /// </summary>
    private static readonly auu[] AffineZs = new auu[] { new crj(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajae) };

    protected override bov CloneCurve()
    {
        return new BinaryCurve193();
    }

    /// <summary>
    /// Only size 6 is accepted; every other value returns false.
    /// </summary>
    public override bool IsValidSize(int size)
    {
        if (size == 6)
        {
            return true;
        }
        return false;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override avs GetRootNode()
    {
        return Root;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override int GetFieldDegree()
    {
        return 193;
    }

    public override auu ConvertElement(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd value)
    {
        return new crj(value);
    }

    protected internal override avs CreatePoint(auu x, auu y, bool compressed)
    {
        return new hn(this, x, y, compressed);
    }

    protected internal override avs CreatePoint(auu x, auu y, auu[] zs, bool compressed)
    {
        return new hn(this, x, y, zs, compressed);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override bool IsPrime()
    {
        return false;
    }

    public int GetBitLength()
    {
        return 193;
    }

    public bool IsBinaryField()
    {
        return true;
    }

    public int GetMiddleExponent()
    {
        return 15;
    }

    public int GetSeed()
    {
        return 0;
    }

    public int GetTrace()
    {
        return 0;
    }

    /// <summary>
    /// Packs each point's x then y into 4 ulongs apiece, which is 256 bits and enough for 193-bit
    /// elements, so each point takes 8 slots; for length 3 the array holds 24 ulongs and point 2
    /// starts at slot 16.
    /// </summary>
    public override bpv CreatePrecomputedTable(avs[] points, int offset, int length)
    {
        ulong[] table = new ulong[length * 4 * 2];
        int position = 0;
        for (int i = 0; i < length; i++)
        {
            avs point = points[offset + i];
            aud.qhd(((crj)point.qqc()).abpe, 0, table, position);
            position += 4;
            aud.qhd(((crj)point.qqd()).abpe, 0, table, position);
            position += 4;
        }
        return new BinaryCurve193.PrecomputedTable(this, table, length);
    }

    /// <summary>
    /// Read-only view over the packed array built by CreatePrecomputedTable; count is the number of
    /// points, not the number of ulongs.
    /// </summary>
    private sealed class PrecomputedTable : dih
    {
        private readonly BinaryCurve193 curve;
        private readonly ulong[] table;
        private readonly int count;
        internal PrecomputedTable(BinaryCurve193 curve, ulong[] table, int count)
        {
            this.curve = curve;
            this.table = table;
            this.count = count;
        }

        public override int Size
        {
            get
            {
                return count;
            }
        }

        /// <summary>
        /// Visits every row whatever index is asked for, so the work done does not depend on the
        /// index; only the matching row is XORed into x and y.
        /// </summary>
        public override avs SelectConstantTime(int index)
        {
            int j, offset, i;
            ulong[] x = aud.qhf();
            ulong[] y = aud.qhf();
            offset = 0;
            for (i = 0; i < count; i++)
            {
                // When i equals index, (0 - 1) >> 31 is -1 and casts to all ones; otherwise, e.g.
                // i=2 and index=3, (1 - 1) >> 31 is 0, so that row adds nothing.
                ulong mask = (ulong)((i ^ index) - 1 >> 31);
                for (j = 0; j < 4; j++)
                {
                    x[j] ^= table[offset + j] & mask;
                    y[j] ^= table[offset + 4 + j] & mask;
                }
                offset += 8;
            }
            return BuildPoint(x, y);
        }

        /// <summary>
        /// Direct lookup: the row starts at 8 * index, e.g. index 2 reads slots 16 to 23, with x in
        /// the first four and y in the last four.
        /// </summary>
        public override avs LookupPoint(int index)
        {
            int offset = 4 * 2;
            ulong[] x = aud.qhf();
            ulong[] y = aud.qhf();
            offset *= index;
            for (int j = 0; j < 4; j++)
            {
                x[j] = table[offset + j];
                y[j] = table[offset + 4 + j];
            }
            return BuildPoint(x, y);
        }

        private avs BuildPoint(ulong[] x, ulong[] y)
        {
            // Rebuilt points get the shared AffineZs and are marked uncompressed.
            return curve.CreatePoint(new crj(x), new crj(y), AffineZs, false);
        }
    }
}
/// <summary>
/// Event data whose setters are internal, so code outside the assembly can only read payload, label
/// and source.
/// </summary>
public sealed class MessageEventArgs : EventArgs
{
    private CaptureStatus payload;
    private string label;
    private string source;

    public CaptureStatus GetPayload()
    {
        return payload;
    }

    internal void SetPayload(CaptureStatus value)
    {
        payload = value;
    }

    public string GetLabel()
    {
        return label;
    }

    internal void SetLabel(string value)
    {
        label = value;
    }

    public string GetSource()
    {
        return source;
    }

    internal void SetSource(string value)
    {
        source = value;
    }
}
/// <summary>
/// Only one packet stream can be open at a time; a second OpenWrite throws until Reset clears the
/// field.
/// </summary>
internal sealed class LiteralDataWriter : IResettable
{
    private PacketStream packetStream;
    private bool oldFormat;

    public LiteralDataWriter(bool oldFormat)
    {
        this.oldFormat = oldFormat;
    }

    /// <summary>
    /// Header layout is one format byte, one name-length byte, the name bytes, then the time as
    /// four big-endian bytes of whole seconds, e.g. 5000 ms gives 0,0,0,5.
    /// </summary>
    private void WriteHeader(PacketStream output, char format, byte[] name, long modificationTime)
    {
        output.Fuoyx6C0ONbbEhzubEAzBe9fXKDqg6(new byte[] { (byte)format, (byte)name.Length });
        output.Fuoyx6C0ONbbEhzubEAzBe9fXKDqg6(name);
        long seconds = modificationTime / 1000L;
        output.Fuoyx6C0ONbbEhzubEAzBe9fXKDqg6(new byte[] { (byte)(seconds >> 24), (byte)(seconds >> 16), (byte)(seconds >> 8), (byte)seconds });
    }

    public Stream OpenWrite(Stream output, char format, string name, long length, DateTime modificationTime)
    {
        if (packetStream != null)
        {
            throw new InvalidOperationException(StringTable.las(928657030));
        }
        if (output == null)
        {
            throw new ArgumentNullException(StringTable.las(928656247));
        }
        long time = TimeSource.kzz(modificationTime);
        byte[] encodedName = Base64Codec.afxg(name);
        // The packet length is the body length plus the 2 + name + 4 header bytes, e.g. a 100-byte
        // body with a 5-byte name gives 111.
        packetStream = new PacketStream(output, qx.LiteralData, length + 2L + encodedName.Length + 4L, oldFormat);
        WriteHeader(packetStream, format, encodedName, time);
        return new ReleasingStream(this, packetStream);
    }

    /// <summary>
    /// Same header as the length-based overload, but the packet stream is built from the caller's
    /// buffer and no total length is computed here.
    /// </summary>
    public Stream OpenWrite(Stream output, char format, string name, DateTime modificationTime, byte[] buffer)
    {
        if (packetStream != null)
        {
            throw new InvalidOperationException(StringTable.las(928657030));
        }
        if (output == null)
        {
            throw new ArgumentNullException(StringTable.las(928656140));
        }
        long time = TimeSource.kzz(modificationTime);
        byte[] encodedName = Base64Codec.afxg(name);
        packetStream = new PacketStream(output, qx.LiteralData, buffer);
        WriteHeader(packetStream, format, encodedName, time);
        return new ReleasingStream(this, packetStream);
    }

    /// <summary>
    /// Takes the name, length and last-write time from the file.
    /// </summary>
    public Stream OpenWrite(Stream output, char format, FileInfo file)
    {
        return OpenWrite(output, format, file.Name, file.Length, file.LastWriteTime);
    }

    /// <summary>
    /// Calls mR7WtvnJfNPBhewVDb8UFlUy4 and Flush on the open stream, then nulls it so a new
    /// OpenWrite can succeed; it does nothing when no stream is open.
    /// </summary>
    public void Reset()
    {
        if (packetStream != null)
        {
            packetStream.mR7WtvnJfNPBhewVDb8UFlUy4();
            packetStream.Flush();
            packetStream = null;
        }
    }
}
/// <summary>
/// CreateKeyParameters reads both Key and Parameters, so a certificate message and the cipher state
/// must be read first.
/// </summary>
internal sealed class KeyMaterialCodec : cov
{
    protected CertificateMessage Key;
    protected bys Parameters;
    private static int ValidateSize(int size)
    {
        if (size == 16 || size == 18)
        {
            return size;
        }
        throw new ArgumentException(StringTable.las(928696630), StringTable.las(928616213));
    }

    /// <summary>
    /// Both encode methods always throw, with codes 80 and 10.
    /// </summary>
    public override void EncodePrivateKey()
    {
        throw new CryptoFailure(80);
    }

    public override void __n16aae670438f4436e7cede3d(HandshakeMessage message)
    {
        Key = HandshakeHelper.RequireCertificateMessage(message);
    }

    /// <summary>
    /// ReadParameters and ReadAlgorithmParameters both take the same value from the first entry of
    /// the state.
    /// </summary>
    public override void ReadParameters(CipherState state)
    {
        Parameters = state.kvk(0).__nf7a134bf8b4a23b8f078c29d(2);
    }

    /// <summary>
    /// Tags returned in the order 66, 65.
    /// </summary>
    public override short[] GetEncodedTags()
    {
        return new short[] { 66, 65 };
    }

    public override void EncodePublicKey()
    {
        throw new CryptoFailure(10);
    }

    public override void ReadPublicKey(HandshakeMessage message)
    {
        Key = HandshakeHelper.RequireCertificateMessage(message);
    }

    public override void WritePrivateKeyData(Stream output)
    {
    }

    public override void ReadAlgorithmParameters(CipherState state)
    {
        Parameters = state.kvk(0).__nf7a134bf8b4a23b8f078c29d(2);
    }

    public override void WritePublicKeyData(Stream output)
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override bool IsReadOnly()
    {
        return false;
    }

    public override IBigNumber CreateKeyParameters()
    {
        return Key.__nf483d3fe525d4eb0fd7160b8(Parameters);
    }
}
/// <summary>
/// Picks a key form by algorithm identifier and fills it from the supplied random source.
/// </summary>
internal sealed class SecretKeyFactory
{
    public static readonly Identifier PrimaryAlgorithm;
    public static readonly Identifier SecondaryAlgorithm;

    private static readonly short[] SizeTable;

    /// <summary>
    /// size is used only by the SecondaryAlgorithm branch; an unrecognised identifier throws.
    /// </summary>
    public static CacheStrategy CreateSecretKey(Identifier algorithm, int size, CipherEngine random)
    {
        if (algorithm.Equals(cgl.yne) || algorithm.Equals(cgl.ynl) || algorithm.Equals(cgl.yns) || algorithm.Equals(deu.afjz) || algorithm.Equals(deu.afka) || algorithm.Equals(deu.afkb) || algorithm.Equals(ayz.rjc))
        {
            // The first group of identifiers gets 16 random bytes; the next branches use 8.
            byte[] key = new byte[16];
            random.NextBytes(key);
            return new CacheStrategy(algorithm, new MemoryByteSource(key));
        }
        else if (algorithm.Equals(KnownIds.zjd) || algorithm.Equals(PrimaryAlgorithm) || algorithm.Equals(amf.ofm))
        {
            byte[] key = new byte[8];
            random.NextBytes(key);
            return new CacheStrategy(algorithm, new MemoryByteSource(key));
        }
        else if (algorithm.Equals(SecondaryAlgorithm))
        {
            byte[] key = new byte[8];
            random.NextBytes(key);
            bkh keyNode = new bkh(key, size);
            return new CacheStrategy(algorithm, keyNode);
        }
        else if (algorithm.Equals(KnownIds.zjf))
        {
            // This identifier gets a fixed marker and draws no random bytes.
            return new CacheStrategy(algorithm, EmptyMarker.nwx);
        }
        else if (algorithm.Equals(KnownIds.zje))
        {
            byte[] key = new byte[8];
            random.NextBytes(key);
            // The 8 random bytes are paired with the SizeTable entry at 128, not with size.
            dos keyNode = new dos(SizeTable[128], key);
            return new CacheStrategy(algorithm, keyNode);
        }
        else
        {
            throw new InvalidOperationException(StringTable.las(928588496));
        }
    }
}
