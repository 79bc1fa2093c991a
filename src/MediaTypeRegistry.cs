internal sealed class MediaTypeRegistry
{
    public static readonly Identifier BaseType = new Identifier(StringTable.GetString(928767788));
    /// <summary>
    /// Static initializers run in textual order, so BaseType is set before these concatenations use
    /// it.
    /// </summary>
    public static readonly Identifier AlternateType = new Identifier(BaseType + StringTable.GetString(928732500));
    public static readonly Identifier CombinedType = new Identifier(BaseType + StringTable.GetString(928732523));
}
