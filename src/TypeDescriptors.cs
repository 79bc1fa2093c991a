/// <summary>
/// Publishes a fixed set of Identifier values that the static constructor builds once. Descriptor01
/// comes from its own string-table entry, Descriptor02 to Descriptor32 each append a separate
/// suffix entry to Descriptor01's text, and the two aliases are taken over from akt. The class is
/// abstract and has only static members, so callers read the fields directly and never create an
/// instance.
/// </summary>
internal abstract class TypeDescriptors
{
    /// <summary>
    /// This is the base for every numbered descriptor after it: its string form is the prefix that
    /// all 31 others share.
    /// </summary>
    public static readonly Identifier Descriptor01;
    /// <summary>
    /// Each of these has a text made of Descriptor01's string form followed by its own suffix, so
    /// changing Descriptor01's table entry changes all of them.
    /// </summary>
    public static readonly Identifier Descriptor02;
    public static readonly Identifier Descriptor03;
    public static readonly Identifier Descriptor04;
    public static readonly Identifier Descriptor05;
    public static readonly Identifier Descriptor06;
    public static readonly Identifier Descriptor07;
    public static readonly Identifier Descriptor08;
    public static readonly Identifier Descriptor09;
    public static readonly Identifier Descriptor10;
    public static readonly Identifier Descriptor11;
    public static readonly Identifier Descriptor12;
    public static readonly Identifier Descriptor13;
    public static readonly Identifier Descriptor14;
    public static readonly Identifier Descriptor15;
    public static readonly Identifier Descriptor16;
    public static readonly Identifier Descriptor17;
    public static readonly Identifier Descriptor18;
    public static readonly Identifier Descriptor19;
    public static readonly Identifier Descriptor20;
    public static readonly Identifier Descriptor21;
    public static readonly Identifier Descriptor22;
    public static readonly Identifier Descriptor23;
    public static readonly Identifier Descriptor24;
    public static readonly Identifier Descriptor25;
    public static readonly Identifier Descriptor26;
    public static readonly Identifier Descriptor27;
    public static readonly Identifier Descriptor28;
    public static readonly Identifier Descriptor29;
    public static readonly Identifier Descriptor30;
    public static readonly Identifier Descriptor31;
    public static readonly Identifier Descriptor32;
    /// <summary>
    /// These two are not built here. They hold the same references as akt.nvf and akt.nvl, so they
    /// are equal to those by reference as well.
    /// </summary>
    public static readonly Identifier AliasedDescriptorOne;
    public static readonly Identifier AliasedDescriptorTwo;

    /// <summary>
    /// Fields are assigned in the order written here. Descriptor01 has to come first because every
    /// later numbered line reads its ToString.
    /// </summary>
    static TypeDescriptors()
    {
        // The StringTable.las arguments are lookup keys, and the text itself comes from the table
        // at run time.
        Descriptor01 = new Identifier(StringTable.las(928773752));
        // The null-conditional operator has no effect here, since Descriptor01 was just set with
        // new and cannot be null.
        Descriptor02 = new Identifier(Descriptor01?.ToString() + StringTable.las(928732500));
        Descriptor03 = new Identifier(Descriptor01?.ToString() + StringTable.las(928732523));
        Descriptor04 = new Identifier(Descriptor01?.ToString() + StringTable.las(928732424));
        Descriptor05 = new Identifier(Descriptor01?.ToString() + StringTable.las(928732447));
        Descriptor06 = new Identifier(Descriptor01?.ToString() + StringTable.las(928732438));
        Descriptor07 = new Identifier(Descriptor01?.ToString() + StringTable.las(928730735));
        Descriptor08 = new Identifier(Descriptor01?.ToString() + StringTable.las(928730726));
        Descriptor09 = new Identifier(Descriptor01?.ToString() + StringTable.las(928730749));
        Descriptor10 = new Identifier(Descriptor01?.ToString() + StringTable.las(928730740));
        Descriptor11 = new Identifier(Descriptor01?.ToString() + StringTable.las(928730635));
        Descriptor12 = new Identifier(Descriptor01?.ToString() + StringTable.las(928730681));
        Descriptor13 = new Identifier(Descriptor01?.ToString() + StringTable.las(928730612));
        Descriptor14 = new Identifier(Descriptor01?.ToString() + StringTable.las(928730506));
        Descriptor15 = new Identifier(Descriptor01?.ToString() + StringTable.las(928729285));
        Descriptor16 = new Identifier(Descriptor01?.ToString() + StringTable.las(928729307));
        Descriptor17 = new Identifier(Descriptor01?.ToString() + StringTable.las(928729297));
        Descriptor18 = new Identifier(Descriptor01?.ToString() + StringTable.las(928729319));
        Descriptor19 = new Identifier(Descriptor01?.ToString() + StringTable.las(928729341));
        Descriptor20 = new Identifier(Descriptor01?.ToString() + StringTable.las(928729331));
        Descriptor21 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773640));
        Descriptor22 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773662));
        Descriptor23 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773652));
        Descriptor24 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773674));
        Descriptor25 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773664));
        Descriptor26 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773686));
        Descriptor27 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773836));
        Descriptor28 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773826));
        Descriptor29 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773848));
        Descriptor30 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773870));
        Descriptor31 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773860));
        // Nothing iterates over these fields, so adding another descriptor needs both a new field
        // and a new line here.
        Descriptor32 = new Identifier(Descriptor01?.ToString() + StringTable.las(928773882));
        AliasedDescriptorOne = akt.nvf;
        AliasedDescriptorTwo = akt.nvl;
    }
}
