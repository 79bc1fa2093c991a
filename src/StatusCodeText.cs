/// <summary>
/// Turns a short status code into text from the string table: codes 1 and 2 get their own names and
/// all others share one default. The formatted form adds the number between two more table strings.
/// </summary>
internal abstract class StatusCodeText
{
    public static string GetStatusName(short code)
    {
        switch (code)
        {
            case 1:
                return StringTable.las(928579763);
            case 2:
                return StringTable.las(928622742);
            default:
                return StringTable.las(928593236);
        }
    }

    public static string FormatStatus(short code)
    {
        return GetStatusName(code) + StringTable.las(928724057) + code + StringTable.las(928724049);
    }
}
