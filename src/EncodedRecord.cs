/*
 * Holds a four-part record made of version, origin, destination and seal. It can be built from its
 * parts or read back from a decoded sequence, and ToAsn1Object writes the same four parts out
 * again. The sequence constructor reads elements by position, so it and ToAsn1Object must keep the
 * same order for a round trip to work.
 */
using System;

internal sealed class EncodedRecord : BaseNode
{
    private IntegerValue version;
    private dhx origin;
    private CacheStrategy destination;
    private ByteSource2 seal;

    public EncodedRecord(dhx origin, CacheStrategy destination, ByteSource2 seal)
    {
        // Records built from parts always carry version 4, while the sequence constructor keeps
        // whatever version was decoded.
        version = new IntegerValue(4);
        this.origin = origin;
        this.destination = destination;
        this.seal = seal;
    }

    public EncodedRecord(ArrayValue sequence)
    {
        version = (IntegerValue)sequence[0];
        origin = dhx.agbt(sequence[1]);
        destination = CacheStrategy.qfd(sequence[2]);
        seal = (ByteSource2)sequence[3];
    }

    public static EncodedRecord FromRecord(WireReader reader, bool explicitly)
    {
        return FromObject(ArrayValue.ueo(reader, explicitly));
    }

    public static EncodedRecord FromObject(object value)
    {
        // Null comes back as null and an existing instance is returned as is; anything that is not
        // an ArrayValue throws.
        if (value == null || value is EncodedRecord)
        {
            return (EncodedRecord)value;
        }
        if (value is ArrayValue)
        {
            return new EncodedRecord((ArrayValue)value);
        }
        throw new ArgumentException(StringTable.las(928714182) + ListFactory.whv(value));
    }

    public IntegerValue Version
    {
        get
        {
            return version;
        }
    }

    public dhx GetOrigin()
    {
        return origin;
    }

    public CacheStrategy GetDestination()
    {
        return destination;
    }

    public ByteSource2 GetSeal()
    {
        return seal;
    }

    public override Asn1Object ToAsn1Object()
    {
        BaseNode[] parts = new BaseNode[4];
        parts[0] = version;
        parts[1] = origin;
        parts[2] = destination;
        parts[3] = seal;
        return new BufferAdapter(parts);
    }
}
