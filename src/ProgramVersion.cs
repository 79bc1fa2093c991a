using System;
using System.Reflection;
using System.Text.RegularExpressions;

public static class ProgramVersion
{
    /// <summary>
    /// Gets the current assembly version from the executing assembly.
    /// </summary>
    /// <returns>The informational version string of the assembly.</returns>
    public static string GetInformationalVersion()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        // Used when the assembly carries no informational version attribute; GetVersionNumber then
        // fails to match and also returns "x.x.x".
        return informationalVersion ?? "x.x.x";
    }

    /// <summary>
    /// Gets the base version without git hash from the executing assembly.
    /// </summary>
    /// <returns>The base version string without git hash.</returns>
    public static string GetVersionNumber()
    {
        // Takes three or four numeric parts and an optional hex suffix after "+", e.g.
        // "1.2.3+abc12" gives "1.2.3"; anything after a non-hex character is ignored.
        var match = Regex.Match(GetInformationalVersion(), @"^(\d+\.\d+\.\d+(?:\.\d+)?)(?:\+([a-fA-F0-9]+))?");
        return match.Success ? match.Groups[1].Value : "x.x.x";
    }

    /// <summary>
    /// Extracts the git hash from the assembly version.
    /// </summary>
    /// <returns>The git hash string, or empty string if no hash found.</returns>
    public static string GetVersionSuffix()
    {
        var match = Regex.Match(GetInformationalVersion(), @"^(\d+\.\d+\.\d+(?:\.\d+)?)(?:\+([a-fA-F0-9]+))?");
        // Group 2 is empty when no "+hash" follows, so "1.2.3" yields an empty string rather than
        // failing.
        return match.Success ? match.Groups[2].Value : string.Empty;
    }

    /// <summary>
    /// Checks if the assembly version contains a git hash.
    /// </summary>
    /// <returns>True if the assembly version includes a git hash, false otherwise.</returns>
    public static bool HasVersionSuffix()
    {
        return !string.IsNullOrEmpty(GetVersionSuffix());
    }

    /// <summary>
    /// Appends the base version and git hash to a string if a git hash is available.
    /// </summary>
    /// <param name="versionString">The string to extend.</param>
    /// <returns>The string with base version and git hash appended if available.</returns>
    public static string FormatWithVersion(string versionString)
    {
        var baseVersion = GetVersionNumber();
        var gitHash = GetVersionSuffix();
        // With "1.2.3+abc12", "App" becomes "App v1.2.3-abc12"; without a hash the input is
        // returned unchanged.
        return string.IsNullOrEmpty(gitHash) ? versionString : $"{versionString} v{baseVersion}-{gitHash}";
    }

    /// <summary>
    /// Formats the base version by appending git hash if available.
    /// </summary>
    /// <returns>The base version string with git hash appended if available.</returns>
    public static string GetFullVersionString()
    {
        var gitHash = GetVersionSuffix();
        return string.IsNullOrEmpty(gitHash) ? GetVersionNumber() : $"{GetVersionNumber()}-{gitHash}";
    }

    /// <summary>
    /// Parses the base version into a System.Version.
    /// </summary>
    /// <returns>A System.Version object representing the base version, or default if parsing fails.</returns>
    public static System.Version GetVersion()
    {
        var baseVersionString = GetVersionNumber();
        // Fails for the "x.x.x" fallback, which then becomes 1.0.0.
        if (System.Version.TryParse(baseVersionString, out var version))
        {
            return version;
        }

        // Default fallback
        return new System.Version(1, 0, 0);
    }
}
