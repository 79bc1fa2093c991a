/*
 * Holds the auto-download policy: a master switch, a mode, and an observable list of policy groups
 * whose rules decide whether a request may be downloaded automatically. ShouldAllow walks the
 * enabled groups twice, so any matching exclusion group vetoes a request before any other matching
 * group can grant it. Property and collection events are chained so that an edit inside any group
 * surfaces as a PolicyGroups change notification. The whole object round-trips as JSON to a
 * per-user settings file, and Load falls back to built-in default groups when that file is
 * missing, unreadable or has no groups.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using App.Shell;

public sealed class PolicyManager : INotifyPropertyChanged
{
    public bool IsAutoDownloadEnabled
    {
        get => _isAutoDownloadEnabled;
        // Raises PropertyChanged only when the value actually changes, so assigning the same value
        // again triggers no notification.
        set
        {
           if(_isAutoDownloadEnabled != value)
           {
               _isAutoDownloadEnabled = value;
               OnPropertyChanged(nameof(IsAutoDownloadEnabled));
           }
        }
    }

    public ProxyMode AutoDownloadMode
    {
        get => _autoDownloadMode;
        set
        {
           if(_autoDownloadMode != value)
           {
               _autoDownloadMode = value;
               OnPropertyChanged(nameof(AutoDownloadMode));
           }
        }
    }

    /// <summary>
    /// Created lazily on first read, so the getter never returns null, even after null is assigned;
    /// the lazily created list is already wired to the collection handler.
    /// </summary>
    public ObservableCollection<PolicyGroup> PolicyGroups
    {
        get => _policyGroups ??= CreateObservablePolicyGroupCollection();
        set
        {
            // Unhook the old list and each of its groups first; otherwise a replaced list would
            // keep forwarding its events into this manager.
            if (_policyGroups != null)
            {
                _policyGroups.CollectionChanged -= OnPolicyGroupsCollectionChanged;
                foreach (PolicyGroup group in _policyGroups)
                {
                    group.PropertyChanged -= OnPolicyGroupPropertyChanged;
                }
            }

            _policyGroups = value;
            
            // Groups already in the new list never raise CollectionChanged for their addition, so
            // each one is subscribed here by hand.
            if (_policyGroups != null)
            {
                _policyGroups.CollectionChanged += OnPolicyGroupsCollectionChanged;
                foreach (PolicyGroup group in _policyGroups)
                {
                    group.PropertyChanged += OnPolicyGroupPropertyChanged;
                }
            }
            
            OnPropertyChanged(nameof(PolicyGroups));
        }
    }

    /// <summary>
    /// Returns false when the master switch is off. Exclusion groups get a separate first pass so
    /// their veto does not depend on list order: with an including group A ahead of an
    /// ExcludeAnyRule group B and both matching, the first pass hits B and returns false before A
    /// is considered. A request that matches no enabled group is also refused.
    /// </summary>
    public bool ShouldAllow(string url, string host, string path, string protocol, string contentType)
    {
        if (!IsAutoDownloadEnabled)
        {
            return false;
        }

        foreach (PolicyGroup group in PolicyGroups) 
        {
            if(group.IsEnabled == false) continue;
            
            if(group.MatchMode == RuleMatchMode.ExcludeAnyRule && 
                group.HasMatch(url, host, path, protocol, contentType))
            {
                return false;
            }
        }

        // Every mode other than ExcludeAnyRule counts here; the first enabled group whose HasMatch
        // is true grants the request.
        foreach (PolicyGroup group in PolicyGroups)
        {
            if(group.IsEnabled == false) continue;
            
            if(group.MatchMode != RuleMatchMode.ExcludeAnyRule && 
               group.HasMatch(url, host, path, protocol, contentType))
            {
                return true;
            }
        }

        return false;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The delegate is copied to a local so that a subscriber removed on another thread between the
    /// null check and the call cannot cause a null invocation.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler? handler = PropertyChanged;
        if (handler == null)
        {
            return;
        }

        handler(this, new PropertyChangedEventArgs(propertyName));
    }

    private ObservableCollection<PolicyGroup> CreateObservablePolicyGroupCollection()
    {
        ObservableCollection<PolicyGroup> collection = new ObservableCollection<PolicyGroup>();
        collection.CollectionChanged += OnPolicyGroupsCollectionChanged;
        return collection;
    }

    /// <summary>
    /// Keeps group subscriptions in step with the list: added groups are subscribed and removed
    /// groups unsubscribed. A Replace action supplies both NewItems and OldItems and passes through
    /// both branches.
    /// </summary>
    private void OnPolicyGroupsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Handle added items
        if (e.NewItems != null)
        {
            foreach (PolicyGroup group in e.NewItems)
            {
                group.PropertyChanged += OnPolicyGroupPropertyChanged;
            }
        }

        // Handle removed items
        if (e.OldItems != null)
        {
            foreach (PolicyGroup group in e.OldItems)
            {
                group.PropertyChanged -= OnPolicyGroupPropertyChanged;
            }
        }
    }

    /// <summary>
    /// Any property name from any group collapses into one PolicyGroups notification; the sender
    /// and the changed name are not passed on.
    /// </summary>
    private void OnPolicyGroupPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Forward policy group property changes to update the UI
        OnPropertyChanged(nameof(PolicyGroups));
    }

    /// <summary>
    /// Computed once per process as a fixed file under the user's application data folder; Save and
    /// Load both use it.
    /// </summary>
    public static string SettingsFilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "CrazyURL",
        "auto-download-policy.json");

    /// <summary>
    /// Serialises this instance's public properties as indented JSON, with enums written by name.
    /// Any failure is logged rather than thrown, so the caller cannot tell from the call whether
    /// the file was written.
    /// </summary>
    public void Save()
    {
        try
        {
            string? directory = System.IO.Path.GetDirectoryName(SettingsFilePath);
            // Creates the settings folder on the first save; CreateDirectory also builds any
            // missing parent folders.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var serializerOptions = new JsonSerializerOptions()
            {
                WriteIndented = true,
                Converters = { new JsonStringEnumConverter() },
            };

            string jsonString = JsonSerializer.Serialize<PolicyManager>(this, serializerOptions);

            File.WriteAllText(SettingsFilePath, jsonString);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "[AutoDownloadPolicy]::Save");
        }
    }

    /// <summary>
    /// Uses the same string enum converter as Save, so enum names in the file parse back. A missing
    /// file, malformed JSON (caught and logged) or a JSON null all fall through to a new instance
    /// with default groups.
    /// </summary>
    public static PolicyManager Load()
    {   
        try
        {   
            if (File.Exists(SettingsFilePath))
            {
                string jsonString = File.ReadAllText(SettingsFilePath);
                var deserializerOptions = new JsonSerializerOptions()
                {
                    Converters = { new JsonStringEnumConverter() },
                };

                PolicyManager? policy = JsonSerializer.Deserialize<PolicyManager>(jsonString, deserializerOptions);
                if (policy != null)
                {
                    policy.EnsureDefaults();
                    return policy;
                }
            }
        }
        catch  (Exception e)
        {
            Serilog.Log.Error(e, "[AutoDownloadPolicy]::Load");
        }
        
        PolicyManager defaultPolicy = new PolicyManager();
        defaultPolicy.EnsureDefaults();
           
        return defaultPolicy;
    }

    /// <summary>
    /// Builds four new groups on every call, each one disabled, so restoring defaults never turns
    /// filtering on by itself and no group or rule object is shared between managers.
    /// </summary>
    public static ObservableCollection<PolicyGroup> CreateDefaultPolicyGroups()
    {
        ObservableCollection<PolicyGroup> policyGroups = new ObservableCollection<PolicyGroup>();

        policyGroups.Add(new PolicyGroup
        {
            Name = "Block Rules 1",
            IsEnabled = false,
            MatchMode = RuleMatchMode.AnyRule,
            Rules =
            {
                new ContentTypeRule() { Name = "Block Avast", Pattern = "https://sbx.wsc.avast.com:443/api/v1/submit?utm_medium=update", IsEnabled = true, IsRegex = false },
                new ContentTypeRule() { Name = "Block Chrome Safe Browsing", Pattern = "https://safebrowsing.googleapis.com/v4/threatListUpdates:fetch?$ct=application/x-protobuf&key=[API_KEY]", IsEnabled = true, IsRegex = false },
                new ContentTypeRule() { Name = "Block Chrome Certificate Renew", Pattern = "https://update.googleapis.com/service/update2/json?cup2key=", IsEnabled = true, IsRegex = false },
                new PathRule() { Name = "Google Patterns"            , Pattern = @"^https?://[^/]*?\.google(\.[^./:]{2,3}){1,2}(?::\d{1,5})?(/|$)", IsEnabled = true, IsRegex = true },
                new PathRule() { Name = "Google Patterns (Secondary)", Pattern = @"^https?://[^/]*?\.google(\.[^./:]{2,3}){1,2}(?::\d{1,5})?(/|$)", IsEnabled = true, IsRegex = true },
                new PathRule() { Name = "Google Patterns", Pattern = @"^https?://[^/]*?\.google(\.[^./:]{2,3}){1,2}(?::\d{1,5})?(/|$)", IsEnabled = true, IsRegex = true },
            }
        });

        policyGroups.Add(new PolicyGroup
        {
            Name = "Block Rules 2",
            IsEnabled = false,
            MatchMode = RuleMatchMode.AnyRule,
            Rules =
            {
                new ExactRule() { Name = "Block Chrome Certificate Renew", Pattern = "https://update.googleapis.com/service/update2/json?cup2key=", IsEnabled = true, IsRegex = false },
                new ExactRule() { Name = "Block Chrome Certificate Renew", Pattern = "https://update.googleapis.com/service/update2/json?cup2key=", IsEnabled = true, IsRegex = false },
                new PatternRule{ Name = "Block Chrome Certificate Renew2", Pattern = "https://update.googleapis.com/service/update2/json?cup2key=", IsEnabled = true, IsRegex = true },
            }
        });
        
        policyGroups.Add(new PolicyGroup
        {
            Name = "Disabled Group",
            IsEnabled = false,
            MatchMode = RuleMatchMode.AllRules,
            Rules =
            {
                new ExactRule() { Name = "Google Patterns", Pattern = @"^https?://[^/]*?\.google(\.[^./:]{2,3}){1,2}(?::\d{1,5})?(/|$)", IsEnabled = true, IsRegex = true },
                new ContentTypeRule() { Name = "Google Patterns (Tertiary)", Pattern = @"^https?://[^/]*?\.google(\.[^./:]{2,3}){1,2}(?::\d{1,5})?(/|$)", IsEnabled = true, IsRegex = true },
            }
        });

        policyGroups.Add(new PolicyGroup
        {
            Name = "Query Rules",
            IsEnabled = false,
            MatchMode = RuleMatchMode.AnyRule,
            Rules =
            {
                new PathRule() { Name = "Avast Referer", Pattern = "utm_medium=", IsEnabled = true, IsRegex = true },
                new PathRule() { Name = "Query Referer", Pattern = "referer=", IsEnabled = true, IsRegex = true },
                new PathRule() { Name = "Query Source", Pattern = "source="  , IsEnabled = true, IsRegex = true },
                new PathRule() { Name = "Query Param On", Pattern = @"[?&]on=[^&#?]*", IsEnabled = true, IsRegex = true },
                new ContentTypeRule() { Name = "Protobuf Updates", Pattern = @"[\?&#]\$ct=application/x-protobuf\b", IsEnabled = true, IsRegex = false }
            }
        });

        return policyGroups;
    }

    /// <summary>
    /// An empty list counts as missing, so a configuration saved with zero groups comes back from
    /// Load holding the defaults.
    /// </summary>
    public void EnsureDefaults()
    {
        if(PolicyGroups == null || !PolicyGroups.Any())
        {
            PolicyGroups = CreateDefaultPolicyGroups();
        }
    }

    /// <summary>
    /// Unlike EnsureDefaults, this always replaces the list and discards the user's groups; the
    /// assignment goes through the setter, which rewires handlers and raises PropertyChanged.
    /// </summary>
    public void ResetToDefaults()
    {
        PolicyGroups = CreateDefaultPolicyGroups();
    }

    /// <summary>
    /// False by default, so ShouldAllow refuses every request until the switch is turned on.
    /// </summary>
    private bool _isAutoDownloadEnabled = false;

    private ProxyMode _autoDownloadMode;

    private ObservableCollection<PolicyGroup>? _policyGroups;
}
