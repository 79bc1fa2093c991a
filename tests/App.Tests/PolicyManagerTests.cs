using System.Collections.ObjectModel;
using Xunit;

public class PolicyManagerTests
{
    static PolicyManager Manager(params PolicyGroup[] groups) =>
        new PolicyManager { IsAutoDownloadEnabled = true, PolicyGroups = new ObservableCollection<PolicyGroup>(groups) };

    static PolicyGroup Group(RuleMatchMode mode, params PolicyRule[] rules)
    {
        var group = new PolicyGroup { Name = "g", IsEnabled = true, MatchMode = mode };
        foreach (PolicyRule rule in rules)
        {
            group.Rules.Add(rule);
        }
        return group;
    }

    static bool Allow(PolicyManager manager, string url, string host, string contentType) =>
        manager.ShouldAllow(url, host, new Uri(url).PathAndQuery, new Uri(url).Scheme, contentType);

    [Fact]
    public void DecidesByMatchMode()
    {
        const string video = "https://cdn.example.com/v/a.mp4?token=1";
        const string page = "https://www.other.org/index.html";

        var all = Manager(Group(RuleMatchMode.AllRules,
            new HostRule { Pattern = "example.com" },
            new ContentTypeRule { Pattern = "video/*" }));
        Assert.True(Allow(all, video, "cdn.example.com", "video/mp4"));
        Assert.False(Allow(all, video, "cdn.example.com", "text/html"));

        var any = Manager(Group(RuleMatchMode.AnyRule,
            new PatternRule { Pattern = "nothing=, token=" },
            new PathRule { Pattern = @"\.html$", IsRegex = true }));
        Assert.True(Allow(any, video, "cdn.example.com", "video/mp4"));
        Assert.True(Allow(any, page, "www.other.org", "text/html"));
        Assert.False(Allow(any, "https://x.net/a.css", "x.net", "text/css"));

        var exclude = Group(RuleMatchMode.ExcludeAnyRule, new HostRule { Pattern = "cdn.*.com" });
        Assert.False(Allow(Manager(Group(RuleMatchMode.AnyRule, new ExactRule { Pattern = "https://" }), exclude), video, "cdn.example.com", "video/mp4"));
        Assert.True(Allow(Manager(Group(RuleMatchMode.AnyRule, new ExactRule { Pattern = "https://" }), exclude), page, "www.other.org", "text/html"));

        exclude.IsEnabled = false;
        var skipped = Manager(exclude, Group(RuleMatchMode.AnyRule, new HostRule { Pattern = "example.com", IsEnabled = false }));
        Assert.False(Allow(skipped, video, "cdn.example.com", "video/mp4"));

        any.IsAutoDownloadEnabled = false;
        Assert.False(Allow(any, video, "cdn.example.com", "video/mp4"));
    }

    static string[] Describe(PolicyManager manager) =>
        manager.PolicyGroups.SelectMany(g => g.Rules.Select(r => $"{g.Name} {g.IsEnabled} {g.MatchMode}: {r.Name} {r.Pattern} {r.IsEnabled} {r.IsRegex} {r.RuleType}")).ToArray();

    [Fact]
    public void SavedRulesLoadBackTheSame()
    {
        PolicyManager saved = Manager(
            Group(RuleMatchMode.ExcludeAnyRule, new HostRule { Name = "h", Pattern = "a.com,b.com" }),
            Group(RuleMatchMode.AllRules, new PathRule { Name = "p", Pattern = "^/x", IsRegex = true, IsEnabled = false }, new ExactRule { Pattern = "https" }));
        saved.AutoDownloadMode = ProxyMode.RuleBased;
        saved.PolicyGroups[1].IsEnabled = false;
        saved.Save();

        PolicyManager loaded = PolicyManager.Load();

        Assert.True(loaded.IsAutoDownloadEnabled);
        Assert.Equal(ProxyMode.RuleBased, loaded.AutoDownloadMode);
        Assert.Equal(Describe(saved), Describe(loaded));
    }
}
