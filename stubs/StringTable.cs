// Stand-in for the obfuscator's hidden-string runtime, which the build lacks. It decodes nothing:
// every call returns the id as decimal text, so results that rest on a hidden string are not real.
public static class StringTable
{
    public static string las(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public static string Get(int id) => las(id);

    public static string GetString(int id) => las(id);

    public static string Decode(int id) => las(id);
}
