internal sealed class ProtocolVersion
{

    public static readonly global::ProtocolVersion Code2074 = FromCode(2074);

    public static readonly global::ProtocolVersion Code2075 = FromCode(2075);

    public static readonly global::ProtocolVersion Code2076 = FromCode(2076);

    public static readonly global::ProtocolVersion Code2055 = FromCode(2055);

    public static readonly global::ProtocolVersion Code2056 = FromCode(2056);

    public static readonly global::ProtocolVersion Pair8x64 = Create(8, 64);

    public static readonly global::ProtocolVersion Pair8x65 = Create(8, 65);

    public static readonly global::ProtocolVersion Code2052 = FromCode(2052);

    public static readonly global::ProtocolVersion Code2053 = FromCode(2053);

    public static readonly global::ProtocolVersion Code2054 = FromCode(2054);

    public static readonly global::ProtocolVersion Code2057 = FromCode(2057);

    public static readonly global::ProtocolVersion Code2058 = FromCode(2058);

    public static readonly global::ProtocolVersion Code2059 = FromCode(2059);

    private readonly global::System.Int16 major;

    private readonly global::System.Int16 minor;

    public ProtocolVersion(global::System.Int16 major, global::System.Int16 minor)
    {
        if ((major & 255) != major)
        {
            throw new global::System.ArgumentException(global::StringTable.GetString(928595228), global::StringTable.GetString(928612463));
        }
        if ((minor & 255) != minor)
        {
            throw new global::System.ArgumentException(global::StringTable.GetString(928595228), global::StringTable.GetString(928612452));
        }
        this.major = major;
        this.minor = minor;
    }

    public static global::ProtocolVersion FromPair(
        global::System.Int16 major,
        global::System.Int16 minor)
    {
        if (major != 8)
        {
            return Create(
                major,
                minor);
        }
        return Lookup(minor);
    }

    private static global::ProtocolVersion Lookup(
        global::System.Int16 minor)
    {
        switch (minor)
        {
        case 4:
            return Code2052;

        case 5:
            return Code2053;

        case 6:
            return Code2054;

        case 7:
            return Code2055;

        case 8:
            return Code2056;

        case 9:
            return Code2057;

        case 10:
            return Code2058;

        case 11:
            return Code2059;

        case 26:
            return Code2074;

        case 27:
            return Code2075;

        case 28:
            return Code2076;

        case 64:
            return Pair8x64;

        case 65:
            return Pair8x65;

        default:
            return Create(
                8,
                minor);
        }
    }

    private static global::ProtocolVersion FromCode(
        global::System.Int32 code)
    {
        global::System.Int16 high = global::KeySizeChecker.GetHigh(code);
        global::System.Int16 low = global::KeySizeChecker.GetLow(code);
        return Create(
            high,
            low);
    }

    private static global::ProtocolVersion Create(
        global::System.Int16 major,
        global::System.Int16 minor)
    {
        return new global::ProtocolVersion(
            major,
            minor);
    }

    public global::System.Int16 Major()
    {
        return major;
    }

    public global::System.Int16 Minor()
    {
        return minor;
    }

    public void WriteTo(
        global::System.IO.Stream output)
    {
        global::HandshakeHelper.WriteUInt8(
            Major(),
            output);
        global::HandshakeHelper.WriteUInt8(
            Minor(),
            output);
    }

    public static global::ProtocolVersion ReadFrom(
        global::System.IO.Stream input)
    {
        global::System.Int16 major = global::HandshakeHelper.ReadUInt8(input);
        global::System.Int16 minor = global::HandshakeHelper.ReadUInt8(input);
        return FromPair(
            major,
            minor);
    }

    public override global::System.Boolean Equals(
        global::System.Object obj)
    {
        if (!(obj is global::ProtocolVersion))
        {
            return false;
        }
        global::ProtocolVersion other = (global::ProtocolVersion)obj;
        return other.Major() == Major() && other.Minor() == Minor();
    }

    public override global::System.Int32 GetHashCode()
    {
        return Major() << 16 | Minor();
    }

    public override global::System.String ToString()
    {
        global::System.String[] parts = new global::System.String[5];
        parts[0] = global::StringTable.GetString(
            928612473);
        parts[1] = global::MajorNames.GetText(
            Major());
        parts[2] = global::StringTable.GetString(
            928722562);
        parts[3] = global::MinorNames.GetText(
            Minor());
        parts[4] = global::StringTable.GetString(
            928612465);
        return global::System.String.Concat(
            parts);
    }
}
