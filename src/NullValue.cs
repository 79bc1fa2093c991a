internal abstract class NullValue
{
    /// <summary>
    /// Never assigned in this class, so it stays null unless set elsewhere.
    /// </summary>
    public static readonly NullValue Empty;
}
