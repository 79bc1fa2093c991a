using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>
/// The field of a captured entry that an auto-download rule looks at.
/// </summary>
public enum RuleField
{
    Host,
    ContentType,
    Path,
    UrlKeywords,
    Protocol,
}

/// <summary>
/// One auto-download rule. Only its properties are saved, so a rule read back from JSON is a plain
/// PolicyRule: matching goes by RuleType, and the kinds below only preset it.
/// </summary>
public partial class PolicyRule : ObservableObject
{
    [ObservableProperty] public partial string Name { get; set; }

    [ObservableProperty] public partial string Pattern { get; set; }

    // A rule made without setting this (CreateDomainLevelFilter) takes part at once.
    [ObservableProperty] public partial bool IsEnabled { get; set; } = true;

    [ObservableProperty] public partial bool IsRegex { get; set; }

    [ObservableProperty] public partial RuleField RuleType { get; set; }

    /// <summary>
    /// A regex pattern is searched for in the value as it is. Otherwise the pattern is a
    /// comma-separated list of which any entry may match, '*' standing for any run of characters
    /// and case ignored; a host entry also matches its subdomains, a content type is compared
    /// without its parameters, URL keywords may stand anywhere in the URL, and a protocol may be
    /// written as "https://".
    /// </summary>
    public bool Matches(string value)
    {
        if (string.IsNullOrEmpty(Pattern) || value == null)
        {
            return false;
        }

        if (IsRegex)
        {
            return Regex.IsMatch(value, Pattern, RegexOptions.IgnoreCase);
        }

        return Pattern.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).Any(p => MatchesEntry(value, p));
    }

    private bool MatchesEntry(string value, string entry)
    {
        switch (RuleType)
        {
            case RuleField.Host:
                return IsWildcardMatch(value, entry) || IsWildcardMatch(value, "*." + entry);
            case RuleField.ContentType:
                return IsWildcardMatch(value.Split(';')[0].Trim(), entry);
            case RuleField.UrlKeywords:
                return IsWildcardMatch(value, "*" + entry + "*");
            case RuleField.Protocol:
                return IsWildcardMatch(value, entry.TrimEnd(':', '/'));
            default:
                return IsWildcardMatch(value, entry);
        }
    }

    private static bool IsWildcardMatch(string value, string wildcard)
    {
        string pattern = "^" + Regex.Escape(wildcard).Replace(@"\*", ".*") + "$";
        return Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
}

public sealed class HostRule : PolicyRule
{
    public HostRule()
    {
        RuleType = RuleField.Host;
    }
}

public sealed class ContentTypeRule : PolicyRule
{
    public ContentTypeRule()
    {
        RuleType = RuleField.ContentType;
    }
}

public sealed class PathRule : PolicyRule
{
    public PathRule()
    {
        RuleType = RuleField.Path;
    }
}

/// <summary>
/// Matches keywords anywhere in the full URL.
/// </summary>
public sealed class PatternRule : PolicyRule
{
    public PatternRule()
    {
        RuleType = RuleField.UrlKeywords;
    }
}

/// <summary>
/// Matches the protocol as a whole.
/// </summary>
public sealed class ExactRule : PolicyRule
{
    public ExactRule()
    {
        RuleType = RuleField.Protocol;
    }
}

/// <summary>
/// A rule field and the text the rule editor shows for it.
/// </summary>
public sealed class SourceDescriptor
{
    private readonly RuleField ruleField;

    public SourceDescriptor(RuleField ruleField, string description)
    {
        this.ruleField = ruleField;
        Description = description;
    }

    public string Description { get; }

    public RuleField GetRuleField() => ruleField;
}
