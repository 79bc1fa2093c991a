internal abstract class ByteSource2 : global::Asn1Object, global::ReaderBase, global::IStreamReader
{

    internal global::System.Byte[] Octets;

    internal static readonly global::System.Byte[] EmptyOctets = global::System.Array.Empty<global::System.Byte>();

    internal ByteSource2(
        global::System.Byte[] octets)
    {
        if (octets == null)
        {
            throw new global::System.ArgumentNullException(
                global::StringTable.GetString(
                    928717792));
        }
        Octets = octets;
    }

    public static global::ByteSource2 FromEncoded(
        global::WireReader reader,
        global::System.Boolean isExplicit)
    {
        global::Asn1Object obj = reader.ReadObject();
        if (isExplicit || obj is global::ByteSource2)
        {
            return FromObject(
                obj);
        }
        return global::AttributeSequence.FromSequence(
            global::ArrayValue.GetInstance(
                obj));
    }

    public static global::ByteSource2 FromObject(
        global::System.Object obj)
    {
        if (obj == null || obj is global::ByteSource2)
        {
            return (global::ByteSource2)obj;
        }
        if (obj is global::System.Byte[])
        {
            global::System.Byte[] bytes = (global::System.Byte[])obj;
            try
            {
                return FromObject(
                    global::Asn1Object.FromByteArray(
                        bytes));
            }
            catch (global::System.IO.IOException ex)
            {
                throw new global::System.ArgumentException(
                    global::StringTable.GetString(
                        928717813) + ex.Message);
            }
        }
        if (obj is global::WireReader)
        {
            return FromObject(
                ((global::WireReader)obj).ReadObject());
        }
        if (obj is global::BaseNode)
        {
            global::Asn1Object inner = ((global::BaseNode)obj).ToAsn1Object();
            if (inner is global::ByteSource2)
            {
                return (global::ByteSource2)inner;
            }
        }
        throw new global::System.ArgumentException(
            global::StringTable.GetString(
                928717728) + global::ListFactory.GetTypeName(
                    obj));
    }

    public global::System.IO.Stream OpenStream()
    {
        return new global::System.IO.MemoryStream(
            Octets,
            false);
    }

    public global::ReaderBase ToCanonical()
    {
        return this;
    }

    public virtual global::System.Byte[] GetOctets()
    {
        return Octets;
    }

    protected override global::System.Int32 ComputeHashCode()
    {
        return global::ArrayUtil.GetHashCode(
            GetOctets());
    }

    protected override global::System.Boolean EqualsCore(
        global::Asn1Object obj)
    {
        global::MemoryByteSource other = obj as global::MemoryByteSource;
        if (other == null)
        {
            return false;
        }
        return global::ArrayUtil.AreEqual(
            GetOctets(),
            other.GetOctets());
    }

    public override global::System.String ToString()
    {
        global::System.String prefix = global::StringTable.GetString(
            928717402);
        return prefix + global::BigNumberFactory.ToHex(
            Octets);
    }
}
