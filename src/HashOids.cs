/// <summary>
/// Holds twelve shared Identifier values, each created once in the static constructor by passing a
/// StringTable lookup to the Identifier constructor. The runtime runs that constructor before any
/// of the fields is first accessed, so callers always find them set. The fields are readonly, so
/// the references cannot be reassigned after initialization. The class is abstract and has only
/// static members, so it acts as a holder and is never instantiated.
/// </summary>
internal abstract class HashOids
{
    public static readonly Identifier Identifier1;

    public static readonly Identifier Identifier2;

    public static readonly Identifier Identifier3;

    public static readonly Identifier Identifier4;

    public static readonly Identifier Identifier5;

    public static readonly Identifier Identifier6;

    public static readonly Identifier Identifier7;

    public static readonly Identifier Identifier8;

    public static readonly Identifier Identifier9;

    public static readonly Identifier Identifier10;

    public static readonly Identifier Identifier11;

    public static readonly Identifier Identifier12;

    static HashOids()
    {
        Identifier1 = new Identifier(StringTable.GetString(928756823));
        Identifier2 = new Identifier(StringTable.GetString(928756836));
        Identifier3 = new Identifier(StringTable.GetString(928756849));
        Identifier4 = new Identifier(StringTable.GetString(928756766));
        Identifier5 = new Identifier(StringTable.GetString(928756779));
        Identifier6 = new Identifier(StringTable.GetString(928756792));
        Identifier7 = new Identifier(StringTable.GetString(928756933));
        Identifier8 = new Identifier(StringTable.GetString(928756946));
        Identifier9 = new Identifier(StringTable.GetString(928756990));
        Identifier10 = new Identifier(StringTable.GetString(928756874));
        Identifier11 = new Identifier(StringTable.GetString(928756886));
        Identifier12 = new Identifier(StringTable.GetString(928756898));
    }
}
