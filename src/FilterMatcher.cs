using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

public static class FilterMatcher
{
    public static bool MatchesRequest(NetworkData data, FilterExpression filter)
    {
        // Filters are ANDed across fields and ORed within a field. An empty list for a field
        // places no restriction on it.
        try
        {
            if (filter.Host.Any() && !MatchesAny(data.Host, filter.Host))
                return false;
            if (filter.Port.Any() && !MatchesAny(data.Port.ToString(), filter.Port))
                return false;
            if (filter.Type.Any() && !MatchesAny(data.ContentType, filter.Type))
                return false;
            if (filter.FullURL.Any() && !MatchesAny(data.Url, filter.FullURL))
                return false;
            if (filter.Protocol.Any() && !MatchesAny(data.Protocol, filter.Protocol))
                return false;
            return true;
        }
        catch(Exception ex)
        {
            Log.Error(ex, StringTable.las(928536754));
            return false;
        }
    }

    static bool MatchesAny(string value, IEnumerable<string> patterns)
    {
        // A null field never matches a non-empty pattern list.
        if (value == null)
            return false;

        try
        {
            // Each wildcard pattern is converted and compiled on every call, and matching ignores
            // case.
            return patterns.Any(pattern => Regex.IsMatch(value, ToRegexPattern(pattern), RegexOptions.IgnoreCase));
        }
        catch (Exception ex)
        {
            Log.Error(ex, StringTable.las(928536754));
            return false;
        }
    }

    static string ToRegexPattern(string pattern)
    {
        string prefix = StringTable.las(928630260);
        // The pattern is escaped first, so only the two replaced sequences act as wildcards. Every
        // other character matches literally.
        return prefix + Regex.Escape(pattern).Replace(StringTable.las(928532315), StringTable.las(928532306)).Replace(StringTable.las(928532329), StringTable.las(928724033)) + StringTable.las(928630156);
    }
}
