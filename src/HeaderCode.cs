/// <summary>
/// Represents a 16-bit code whose high byte is the family and low byte the level, with named
/// singletons for the known codes and FromCodes mapping a family and level to them. Comparisons
/// look at levels only within one family, and family 254 reverses the order; Normalize maps family
/// 254 codes onto family 3 ones.
/// </summary>
internal sealed class HeaderCode
{
    private readonly int code;
    private readonly string name;

    private HeaderCode(int code, string name)
    {
        // Masking to 16 bits keeps GetFamily and GetLevel within 0-255.
        this.code = code & 65535;
        this.name = name;
    }

    /// <summary>
    /// 768 is family 3, level 0; 65279 is family 254, level 255; 65277 is family 254, level 253.
    /// </summary>
    public static readonly HeaderCode Zero = new HeaderCode(768, StringTable.GetString(928595533));
    public static readonly HeaderCode One = new HeaderCode(769, StringTable.GetString(928595551));
    public static readonly HeaderCode Two = new HeaderCode(770, StringTable.GetString(928595537));
    public static readonly HeaderCode Three = new HeaderCode(771, StringTable.GetString(928595555));
    public static readonly HeaderCode Terminator = new HeaderCode(65279, StringTable.GetString(928595573));
    public static readonly HeaderCode Filler = new HeaderCode(65277, StringTable.GetString(928595462));

    public int GetCode()
    {
        return code;
    }

    public int GetFamily()
    {
        return code >> 8;
    }

    public int GetLevel()
    {
        return code & 255;
    }

    public bool IsSpecialFamily()
    {
        return GetFamily() == 254;
    }

    /// <summary>
    /// A reference comparison; it holds for FromCodes(3, 0), which returns this singleton.
    /// </summary>
    public bool IsZero()
    {
        return this == Zero;
    }

    public bool IsThreeFamily()
    {
        return GetFamily() == 3;
    }

    /// <summary>
    /// Terminator maps to Two; every other family 254 code, Filler or an unknown one, maps to
    /// Three.
    /// </summary>
    public HeaderCode Normalize()
    {
        if (!IsSpecialFamily())
        {
            return this;
        }
        if (this == Terminator)
        {
            return Two;
        }
        return Three;
    }

    /// <summary>
    /// True when other's level is at least this level, or at most in family 254: One.IsAtLeast(Two)
    /// gives 2-1=1, true; Terminator.IsAtLeast(Filler) gives 253-255=-2, true. Different families
    /// give false.
    /// </summary>
    public bool IsAtLeast(HeaderCode other)
    {
        if (GetFamily() != other.GetFamily())
        {
            return false;
        }

        int difference = other.GetLevel() - GetLevel();

        if (!IsSpecialFamily())
        {
            return difference >= 0;
        }

        return difference <= 0;
    }

    /// <summary>
    /// The strict counterpart of IsAtLeast with the same family rule; codes of different families
    /// are neither.
    /// </summary>
    public bool IsBelow(HeaderCode other)
    {
        if (GetFamily() != other.GetFamily())
        {
            return false;
        }

        int difference = other.GetLevel() - GetLevel();

        if (!IsSpecialFamily())
        {
            return difference < 0;
        }

        return difference > 0;
    }

    public override bool Equals(object other)
    {
        if (this == other)
        {
            return true;
        }
        if (!(other is HeaderCode))
        {
            return false;
        }
        return EqualsCode((HeaderCode)other);
    }

    public bool EqualsCode(HeaderCode other)
    {
        if (other == null)
        {
            return false;
        }
        return code == other.code;
    }

    public override int GetHashCode()
    {
        return code;
    }

    /// <summary>
    /// Known pairs return singletons; other levels in family 3 or 254 create a new code, while
    /// level 254 in family 254 and every other family throw FormatError.
    /// </summary>
    public static HeaderCode FromCodes(int major, int minor)
    {
        switch (major)
        {
            case 3:
                switch (minor)
                {
                    case 0:
                        return Zero;
                    case 1:
                        return One;
                    case 2:
                        return Two;
                    case 3:
                        return Three;
                    default:
                        return CreateUnknown(major, minor, StringTable.GetString(928595479));
                }
            case 254:
                switch (minor)
                {
                    case 255:
                        return Terminator;
                    case 254:
                        throw new FormatError((byte)47);
                    case 253:
                        return Filler;
                    default:
                        return CreateUnknown(major, minor, StringTable.GetString(928595501));
                }
            default:
                throw new FormatError((byte)47);
        }
    }

    public override string ToString()
    {
        return name;
    }

    private static HeaderCode CreateUnknown(int major, int minor, string prefix)
    {
        Serializer.CheckUint8(major);
        Serializer.CheckUint8(minor);
        int value = major << 8 | minor;
        // Setting bit 16 and dropping the first digit gives four zero-padded hex digits: family 3,
        // level 5 is 773, and 65536|773 prints as 10305, leaving 0305.
        string hex = ListFactory.ToUpperInvariant(System.Convert.ToString(65536 | value, 16).Substring(1));
        return new HeaderCode(value, prefix + StringTable.GetString(928595490) + hex);
    }
}
