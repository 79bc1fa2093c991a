/// <summary>
/// Holds one of two alternatives, a PrimarySource or a CertData, with each constructor setting
/// exactly one of them. FromObject chooses the alternative from the shape of its input, and
/// ToAsn1Object writes the PrimarySource unchanged or the CertData inside a tag 0 wrapper.
/// </summary>
internal sealed class Envelope : BaseNode, IChoiceValue
{
    private readonly PrimarySource primarySource;
    private readonly CertData certData;

    public Envelope(PrimarySource source)
    {
        primarySource = source;
    }

    public Envelope(CertData data)
    {
        certData = data;
    }

    public static Envelope FromCertificate(WireReader reader, bool explicitly)
    {
        return FromObject(ArrayValue.GetInstance(reader, explicitly));
    }

    /// <summary>
    /// Null and Envelope values pass through; an ArrayValue becomes a PrimarySource; a WireReader
    /// tagged 0 is read as CertData with explicitly false; anything else throws ArgumentException
    /// naming its type.
    /// </summary>
    public static Envelope FromObject(object value)
    {
        if (value == null || value is Envelope)
        {
            return (Envelope)value;
        }
        if (value is ArrayValue)
        {
            return new Envelope(PrimarySource.GetInstance(value));
        }
        if (value is WireReader && ((WireReader)value).GetTagNo() == 0)
        {
            return new Envelope(CertData.GetInstance((WireReader)value, false));
        }
        throw new System.ArgumentException(StringTable.GetString(928714213) + ListFactory.GetTypeName(value), StringTable.GetString(928714137));
    }

    public PrimarySource GetKeyHolder()
    {
        return primarySource;
    }

    public CertData GetCertHolder()
    {
        return certData;
    }

    public override Asn1Object ToAsn1Object()
    {
        if (primarySource != null)
        {
            return primarySource.ToAsn1Object();
        }
        // This tag 0 wrapper, built with false, mirrors the tag 0 case accepted by FromObject.
        return new WireValue(false, 0, (BaseNode)certData);
    }
}
