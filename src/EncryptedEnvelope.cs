/*
 * Holds a byte payload, an integer algorithm value and an optional atg, and converts them to and
 * from an ordered ArrayValue. Positions 0 and 1 are required, and position 2 is read only when the
 * sequence has more than two elements. FromObject accepts an existing instance or an ArrayValue
 * and throws ArgumentException for anything else, null included.
 */
using System;

internal sealed class EncryptedEnvelope : BaseNode
{
    private readonly ByteSource2 data;
    private readonly IntegerValue algorithm;
    private readonly atg extra;

    private EncryptedEnvelope(ArrayValue sequence)
    {
        data = ByteSource2.FromObject(sequence[0]);
        algorithm = IntegerValue.plk(sequence[1]);
        if (sequence.__nd65f186a27e95efe31bf52f7() > 2)
        {
            extra = atg.pxs(sequence[2]);
        }
    }

    /// <summary>
    /// data is wrapped in a MemoryByteSource and algorithm in an IntegerValue; this overload leaves
    /// extra null.
    /// </summary>
    public EncryptedEnvelope(byte[] data, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd algorithm)
    {
        this.data = new MemoryByteSource(data);
        this.algorithm = new IntegerValue(algorithm);
    }

    public EncryptedEnvelope(byte[] data, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd algorithm, atg extra)
    {
        this.data = new MemoryByteSource(data);
        this.algorithm = new IntegerValue(algorithm);
        this.extra = extra;
    }

    public static EncryptedEnvelope FromObject(object obj)
    {
        if (obj is EncryptedEnvelope envelope)
        {
            return envelope;
        }
        if (obj is ArrayValue sequence)
        {
            return new EncryptedEnvelope(sequence);
        }
        throw new ArgumentException(StringTable.GetString(928712021) + ListFactory.whv(obj), StringTable.GetString(928712177));
    }

    public ByteSource2 GetData()
    {
        return data;
    }

    public IntegerValue GetAlgorithm()
    {
        return algorithm;
    }

    public atg GetExtra()
    {
        return extra;
    }

    public override Asn1Object ToAsn1Object()
    {
        // data comes first, then algorithm, which is the order the private constructor reads them
        // back.
        ChunkBuilder builder = new ChunkBuilder(new BaseNode[] { data, algorithm });
        builder.xix(new BaseNode[] { extra });
        return new BufferAdapter(builder);
    }
}
