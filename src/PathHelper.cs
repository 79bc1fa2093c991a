/// <summary>
/// Derives a display name from the last path segment; for example, "/docs/report.final.pdf" gives
/// "report".
/// </summary>
public sealed class PathHelper
{
    public static string GetShortName(string path)
    {
        int slash = path.LastIndexOf('/');
        // A path without '/' gives an empty name, and so does one ending in '/'.
        if (slash == -1)
            return string.Empty;

        string name = path.Substring(slash + 1);
        // The name is cut at the first dot, so "a.tar.gz" gives "a"; the result is capped at 30
        // characters.
        int dot = name.IndexOf('.');
        if (dot != -1)
            name = name.Substring(0, dot);

        if (name.Length > 30)
            name = name.Substring(0, 30);

        return name;
    }
}
