using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

/// <summary>
/// How the rules of a group combine. ExcludeAnyRule matches like AnyRule; PolicyManager.ShouldAllow
/// makes such a match deny instead of allow.
/// </summary>
public enum RuleMatchMode
{
    AllRules,
    AnyRule,
    ExcludeAnyRule,
}

/// <summary>
/// A named, switchable set of auto-download rules.
/// </summary>
public sealed partial class PolicyGroup : ObservableObject
{
    [ObservableProperty] public partial string Name { get; set; }

    [ObservableProperty] public partial bool IsEnabled { get; set; }

    [ObservableProperty] public partial RuleMatchMode MatchMode { get; set; }

    public ObservableCollection<PolicyRule> Rules { get; set; } = new ObservableCollection<PolicyRule>();

    /// <summary>
    /// Only enabled rules count, each against the field its RuleType names. AllRules needs all of
    /// them to match, the other modes one; a group without enabled rules matches nothing.
    /// </summary>
    public bool HasMatch(string url, string host, string path, string protocol, string contentType)
    {
        List<PolicyRule> rules = Rules.Where(r => r.IsEnabled).ToList();
        if (rules.Count == 0)
        {
            return false;
        }

        if (MatchMode == RuleMatchMode.AllRules)
        {
            return rules.All(r => r.Matches(SelectField(r.RuleType, url, host, path, protocol, contentType)));
        }

        return rules.Any(r => r.Matches(SelectField(r.RuleType, url, host, path, protocol, contentType)));
    }

    private static string SelectField(RuleField field, string url, string host, string path, string protocol, string contentType)
    {
        switch (field)
        {
            case RuleField.Host:
                return host;
            case RuleField.ContentType:
                return contentType;
            case RuleField.Path:
                return path;
            case RuleField.Protocol:
                return protocol;
            default:
                return url;
        }
    }
}
