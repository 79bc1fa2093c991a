using System;

/// <summary>
/// Holds either a profile or a context, depending on which constructor ran; the other field stays
/// null.
/// </summary>
internal sealed class ConfigWrapper : BaseNode, IChoiceValue
{
    private readonly ProtocolSerializer profile;
    private readonly SignedEnvelope context;

    public ConfigWrapper(SignedEnvelope context)
    {
        this.context = context;
    }

    public ConfigWrapper(ProtocolSerializer profile)
    {
        // Only version 3 profiles are accepted. A null profile throws NullReferenceException here.
        if (profile.Version != 3)
            throw new ArgumentException(StringTable.GetString(928712101), StringTable.GetString(928711771));
        this.profile = profile;
    }

    public static ConfigWrapper FromObject(object obj)
    {
        // An existing wrapper is returned as is, not copied.
        if (obj is ConfigWrapper wrapper)
            return wrapper;

        if (obj is ArrayValue)
            return new ConfigWrapper(ProtocolSerializer.GetInstance(obj));

        if (obj is WireReader reader)
            return new ConfigWrapper(SignedEnvelope.FromObject(reader.GetObject()));

        throw new ArgumentException(StringTable.GetString(928712021) + ListFactory.GetTypeName(obj), StringTable.GetString(928711760));
    }

    public bool HasProfile()
    {
        return profile != null;
    }

    public ProtocolSerializer GetProfile()
    {
        return profile;
    }

    public SignedEnvelope GetContext()
    {
        return context;
    }

    public override Asn1Object ToAsn1Object()
    {
        // The context form wins when set and is wrapped in a WireValue; otherwise the profile
        // encodes itself.
        if (context != null)
            return new WireValue(true, 1, context);

        return profile.ToAsn1Object();
    }
}
