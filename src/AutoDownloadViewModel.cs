/*
 * Backs the auto-download settings window. It keeps an editable working copy of the capture view
 * model's policy groups and rules, and its commands add, delete, reset, import and export them;
 * nothing reaches the capture view model until ApplyChanges runs. The constructor, import and
 * export all rebuild each rule as the concrete class that matches its RuleType, so a rule with any
 * other type is dropped. Change events from the group collection, from each group, from each
 * group's Rules collection and from each rule all lead into RefreshAllCollectionProperties, which
 * keeps the four count properties current. A handler on the view model's own PropertyChanged keeps
 * Rules in step with SelectedPolicyGroup and stops the global and rule-based flags from both being
 * true.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;

/// <summary>
/// 自动下载设置窗口的ViewModel
/// </summary>
public sealed partial class AutoDownloadViewModel : ObservableObject
{
    /// <summary>
    /// Supplies the starting settings in the constructor and receives them in ApplyChanges;
    /// OpenConfigFile also saves through its AutoDownloadConfig.
    /// </summary>
    private readonly CaptureViewModel _captureViewModel;
    // 自动下载开关（原有）

    [ObservableProperty] public partial bool IsAutoDownloadEnabled { get; set; }

    // 全局模式功能开关
    [ObservableProperty] public partial bool IsGlobalMode { get; set; }

    // 规则策略模式开关（默认选中）
    [ObservableProperty] public partial bool IsRuleBased { get; set; } = true;


    // 策略组列表
    [ObservableProperty] public partial ObservableCollection<PolicyGroup> PolicyGroups { get; set; } = new();

    // 当前选中的策略组
    [ObservableProperty] public partial PolicyGroup? SelectedPolicyGroup { get; set; }

    // 快捷属性：当前策略组是否为等于所有规则
    public bool IsAllRulesMode
    {
        // Reads true only when a group is selected and its MatchMode is AllRules, so with no
        // selection all three mode properties read false.
        get => SelectedPolicyGroup?.MatchMode == RuleMatchMode.AllRules;
        set
        {
            // Writing false does nothing and only a true write changes the mode. All three mode
            // properties are raised so that bound controls see the other two turn false.
            if (SelectedPolicyGroup != null && value)
            {
                SelectedPolicyGroup.MatchMode = RuleMatchMode.AllRules;
                OnPropertyChanged(nameof(IsAllRulesMode));
                OnPropertyChanged(nameof(IsAnyRuleMode));
                OnPropertyChanged(nameof(IsExcludeAnyRuleMode));
            }
        }
    }

    // 快捷属性：当前策略组是否为任意（符合任一规则）
    public bool IsAnyRuleMode
    {
        get => SelectedPolicyGroup?.MatchMode == RuleMatchMode.AnyRule;
        set
        {
            // MatchMode is stored on the group, not here, so switching groups relies on the
            // explicit raises in OnPropertyChanged to refresh these three bindings.
            if (SelectedPolicyGroup != null && value)
            {
                SelectedPolicyGroup.MatchMode = RuleMatchMode.AnyRule;
                OnPropertyChanged(nameof(IsAnyRuleMode));
                OnPropertyChanged(nameof(IsAllRulesMode));
                OnPropertyChanged(nameof(IsExcludeAnyRuleMode));
            }
        }
    }

    // 快捷属性：当前策略组是否为不在
    public bool IsExcludeAnyRuleMode
    {
        get => SelectedPolicyGroup?.MatchMode == RuleMatchMode.ExcludeAnyRule;
        set
        {
            // Same pattern as the two properties above, for ExcludeAnyRule.
            if (SelectedPolicyGroup != null && value)
            {
                SelectedPolicyGroup.MatchMode = RuleMatchMode.ExcludeAnyRule;
                OnPropertyChanged(nameof(IsExcludeAnyRuleMode));
                OnPropertyChanged(nameof(IsAllRulesMode));
                OnPropertyChanged(nameof(IsAnyRuleMode));
            }
        }
    }

    // 当前选中策略组的规则列表
    [ObservableProperty] public partial ObservableCollection<PolicyRule> Rules { get; set; } = new();

    // 规则类型列表
    [ObservableProperty] public partial List<SourceDescriptor> RuleTypes { get; set; } = new();

    // 当前选中的规则类型
    [ObservableProperty] public partial SourceDescriptor? SelectedRuleType { get; set; }
    /// <summary>
    /// 是否已选择策略组（用于控制右侧详情面板显隐）
    /// </summary>
    public bool HasSelectedPolicyGroup => SelectedPolicyGroup != null;
    /// <summary>
    /// 策略总数
    /// </summary>
    public int TotalPolicyGroupCount => PolicyGroups?.Count ?? 0;

    /// <summary>
    /// 已启用策略数
    /// </summary>
    public int EnabledPolicyGroupCount => PolicyGroups?.Count(p => p.IsEnabled) ?? 0;

    /// <summary>
    /// 规则总数（所有策略下的规则数之和）
    /// </summary>
    public int TotalRuleCount => PolicyGroups?.Sum(p => p.Rules?.Count ?? 0) ?? 0;

    /// <summary>
    /// 已启用规则数（所有启用策略下的已启用规则数之和）
    /// </summary>
    public int EnabledRuleCount => PolicyGroups?.Where(p => p.IsEnabled)
                                                 .Sum(p => p.Rules?.Count(r => r.IsEnabled) ?? 0) ?? 0;

    /// <summary>
    /// 是否显示说明
    /// </summary>
    [ObservableProperty] public partial bool IsHelpExpanded { get; set; }

    /// <summary>
    /// 重置配置
    /// </summary>
    [RelayCommand]
    private void RestoreDefaultConfig()
    {
        // The dialog's default button is No, so pressing Enter cancels. Only Yes replaces every
        // group with PolicyManager.CreateDefaultPolicyGroups(), and the change stays in this
        // window until ApplyChanges.
        if (MessageBox.Show("确定要重置为当前的默认配置吗？这将清除所有自定义设置和策略组。", "重置确认", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
        {
            try
            {
                // Clear and each Add raise CollectionChanged, which the constructor's handler
                // turns into a count refresh, so the counts also update during the loop.
                PolicyGroups.Clear();

                // 重新添加默认策略组
                foreach (var defaultGroup in PolicyManager.CreateDefaultPolicyGroups())
                {
                    PolicyGroups.Add(defaultGroup);
                    // Listeners let later IsEnabled toggles and rule edits on a default group
                    // update the counts.
                    RegisterGroupListeners(defaultGroup);
                }

                if (PolicyGroups.Any())
                {
                    // Assigning the selection runs OnPropertyChanged, which reloads Rules and
                    // raises the mode properties.
                    SelectedPolicyGroup = PolicyGroups.First();
                }
                else
                {
                    SelectedPolicyGroup = null;
                }
                // 刷新所有状态属性
                RefreshAllCollectionProperties();
                MessageBox.Show("配置已重置，历史操作记录已清空。", "已重置", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any exception from building the defaults is shown in a message box and logged
                // rather than rethrown.
                MessageBox.Show($"重置失败: {ex.Message}", "I即刻下载 - 错误", MessageBoxButton.OK, MessageBoxImage.Error);
                Serilog.Log.Error(ex, "重置配置失败");
            }
        }
    }
    /// <summary>
    /// 切换帮助面板
    /// </summary>
    [RelayCommand]
    private void ToggleHelp()
    {
        IsHelpExpanded = !IsHelpExpanded;
    }


    /// <summary>
    /// InitializeRuleTypes runs before the PropertyChanged handler is attached, so its
    /// SelectedRuleType assignment does not trigger a count refresh.
    /// </summary>
    public AutoDownloadViewModel(CaptureViewModel captureViewModel)
    {
        _captureViewModel = captureViewModel;

        // 初始化规则类型选项
        InitializeRuleTypes();

        // 从 CaptureViewModel 加载当前配置
        IsAutoDownloadEnabled = captureViewModel.IsAutoDownloadEnabled;
        //CaptureViewModel中的AutoDownloadMode属性，同步到ui上
        IsGlobalMode = captureViewModel.AutoDownloadMode == ProxyMode.Global;
        // If the current mode is neither Global nor RuleBased, both flags end up false. The field
        // initialiser sets IsRuleBased to true, but this line overrides it.
        IsRuleBased = captureViewModel.AutoDownloadMode == ProxyMode.RuleBased;

        // 加载现有策略组
        var existingGroups = captureViewModel.AutoDownloadConfig.PolicyGroups;
        // An empty saved config is seeded with the default groups. They go only into this window's
        // list and reach the capture view model only through ApplyChanges.
        if (!existingGroups.Any())
        {
            // 如果配置为空，初始化默认策略组
            foreach (var group in PolicyManager.CreateDefaultPolicyGroups())
            {
                PolicyGroups.Add(group);
            }
        }
        else
        {
            // 深度复制一份，避免直接修改 ViewModel 的原始数据，只有点击“应用”才生效
            foreach (var group in existingGroups)
            {
                // Only Name, IsEnabled and MatchMode carry over to the copy; other PolicyGroup
                // members keep their defaults.
                var newGroup = new PolicyGroup
                {
                    Name = group.Name,
                    IsEnabled = group.IsEnabled,
                    MatchMode = group.MatchMode,
                };

                foreach (var rule in group.Rules)
                {
                    // 深拷贝时根据类型分派
                    PolicyRule r;
                    // Host maps to HostRule, ContentType to ContentTypeRule, Path to PathRule,
                    // UrlKeywords to PatternRule and Protocol to ExactRule. For any other value,
                    // continue skips to the next rule in the foreach, so that rule is left out of
                    // the copy.
                    switch (rule.RuleType)
                    {
                        case RuleField.Host: r = new HostRule(); break;
                        case RuleField.ContentType: r = new ContentTypeRule(); break;
                        case RuleField.Path: r = new PathRule(); break;
                        case RuleField.UrlKeywords: r = new PatternRule(); break;
                        case RuleField.Protocol: r = new ExactRule(); break;
                        default: continue;
                    }

                    // Only these four values are copied; RuleType is not assigned here.
                    r.Name = rule.Name;
                    r.Pattern = rule.Pattern;
                    r.IsEnabled = rule.IsEnabled;
                    r.IsRegex = rule.IsRegex;

                    newGroup.Rules.Add(r);
                }

                PolicyGroups.Add(newGroup);
            }
        }

        // 添加属性变化监听
        PropertyChanged += OnPropertyChanged;
        // Attached after the copy loop, so the initial adds do not fire it; the
        // RefreshAllCollectionProperties call at the end of the constructor covers them.
        PolicyGroups.CollectionChanged += (s, e) =>
        {
            RefreshAllCollectionProperties();
        };

        // 监听所有策略组的属性变化，特别是规则集合的变化
        foreach (var group in PolicyGroups)
        {

            // Runs for every group, whether copied or default, so each group's IsEnabled and rule
            // changes refresh the counts.
            RegisterGroupListeners(group);
        }


        // 默认选中第一个
        if (PolicyGroups.Any())
        {
            // Goes through the PropertyChanged handler attached above, which fills Rules from the
            // first group. With no groups the selection stays null and HasSelectedPolicyGroup
            // stays false.
            SelectedPolicyGroup = PolicyGroups.First();
        }

        // 初始化状态属性
        RefreshAllCollectionProperties();
    }

    /// <summary>
    /// 导入配置
    /// </summary>
    [RelayCommand]
    private void ImportConfig()
    {
        try
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "导入自动下载配置",
                Filter = "JSON 配置文件|*.json|所有文件|*.*",
                DefaultExt = ".json"
            };

            // ShowDialog returns bool?, and only an explicit true continues. Cancel leaves
            // everything unchanged.
            if (dialog.ShowDialog() == true)
            {
                // 确认导入
                if (MessageBox.Show("导入配置将覆盖当前的所有策略组配置，确定继续吗？", "确认导入", MessageBoxButton.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    // Exceptions from reading or parsing the file are caught at the bottom and
                    // shown, and the current groups stay as they were, because Clear runs only
                    // after parsing succeeds.
                    var json = File.ReadAllText(dialog.FileName);
                    var options = new JsonSerializerOptions();
                    // Enums are read as names, matching ExportConfig, which writes them as names;
                    // by default this converter also accepts integer values.
                    options.Converters.Add(new JsonStringEnumConverter());
                    // A file containing only the JSON literal null deserialises to null and leads
                    // to the "cannot parse" message instead of an exception.
                    var config = JsonSerializer.Deserialize<PolicyManager>(json, options);

                    if (config != null)
                    {
                        // 应用配置
                        IsAutoDownloadEnabled = config.IsAutoDownloadEnabled;
                        // Only IsAutoDownloadEnabled and the groups are taken from the file.
                        // AutoDownloadMode is ignored, and nothing reaches the capture view model
                        // until ApplyChanges.
                        PolicyGroups.Clear();

                        // Groups are never skipped, only rules whose RuleType is outside the five
                        // handled cases.
                        foreach (var group in config.PolicyGroups)
                        {
                            var newGroup = new PolicyGroup
                            {
                                Name = group.Name,
                                IsEnabled = group.IsEnabled,
                                MatchMode = group.MatchMode
                            };

                            foreach (var rule in group.Rules)
                            {
                                PolicyRule r;
                                switch (rule.RuleType)
                                {
                                    case RuleField.Host: r = new HostRule(); break;
                                    case RuleField.ContentType: r = new ContentTypeRule(); break;
                                    case RuleField.Path: r = new PathRule(); break;
                                    case RuleField.UrlKeywords: r = new PatternRule(); break;
                                    case RuleField.Protocol: r = new ExactRule(); break;
                                    default: continue;
                                }
                                r.Name = rule.Name;
                                r.Pattern = rule.Pattern;
                                r.IsEnabled = rule.IsEnabled;
                                r.IsRegex = rule.IsRegex;
                                newGroup.Rules.Add(r);
                            }

                            // Listeners are attached before Add, so the group is already watched
                            // when the CollectionChanged refresh runs.
                            RegisterGroupListeners(newGroup);
                            PolicyGroups.Add(newGroup);
                        }

                        // 默认选中第一个
                        if (PolicyGroups.Any())
                        {
                            SelectedPolicyGroup = PolicyGroups.First();
                        }
                        else
                        {
                            SelectedPolicyGroup = null;
                        }


                        // 刷新所有状态属性
                        RefreshAllCollectionProperties();



                        // The number reported is PolicyGroups.Count, which equals the group count
                        // in the file because whole groups are never dropped.
                        MessageBox.Show($"成功导入 {PolicyGroups.Count} 个策略组。\n请检查配置后点击【应用更改】以生效。", "导入成功", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("无法解析配置文件，文件可能已损坏或格式不正确。", "导入失败", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"导入时发生错误: {ex.Message}。", "导入失败", MessageBoxButton.OK, MessageBoxImage.Error);
            Serilog.Log.Error(ex, "导入配置失败");
        }
    }
    /// <summary>
    /// Handles this view model's own PropertyChanged, including events raised from inside this
    /// method, so setting a property here re-enters it.
    /// </summary>
    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Switching groups reloads Rules and raises every property computed from the selection.
        if (e.PropertyName == nameof(SelectedPolicyGroup))
        {
            UpdateRules();
            // 刷新所有状态
            OnPropertyChanged(nameof(HasSelectedPolicyGroup));
            OnPropertyChanged(nameof(IsAllRulesMode));
            OnPropertyChanged(nameof(IsAnyRuleMode));
            OnPropertyChanged(nameof(IsExcludeAnyRuleMode));
        }
        else if (e.PropertyName == nameof(IsGlobalMode))
        {
            // 全局模式开启时，关闭规则策略模式
            if (IsGlobalMode)
            {
                // Setting IsRuleBased to false re-enters this handler, but the IsRuleBased branch
                // does nothing for false, so the two flags cannot bounce back and forth.
                IsRuleBased = false;
            }
        }
        else if (e.PropertyName == nameof(IsRuleBased))
        {
            // 规则策略模式开启时，关闭全局模式
            if (IsRuleBased)
            {
                // Turning one flag off never turns the other on, so both can end up false.
                IsGlobalMode = false;
            }
        }
        else if (e.PropertyName == nameof(SelectedRuleType))
        {
            // 规则类型选择变化时，刷新状态
            RefreshAllCollectionProperties();
        }
    }

    /// <summary>
    /// Adds the five descriptors in the same order as the rule dispatch elsewhere. RuleTypes is a
    /// List, so these adds raise no collection notifications.
    /// </summary>
    private void InitializeRuleTypes()
    {
        RuleTypes.Add(new SourceDescriptor(
            RuleField.Host,
            "域名 - 匹配下载来源页面的域名"
        ));
        RuleTypes.Add(new SourceDescriptor(
             RuleField.ContentType,
             "资源类型 - 匹配文件的内容类型（video/mp4）"
         ));
        RuleTypes.Add(new SourceDescriptor(
             RuleField.Path,
             "路径 - 没啥用"
         ));
        RuleTypes.Add(new SourceDescriptor(
             RuleField.UrlKeywords,
             "URL关键词 - 匹配完整URL中包含的关键词"
         ));
        RuleTypes.Add(new SourceDescriptor(
            RuleField.Protocol,
            "传输协议 - 文件的传输协议"
        ));
        // Since five entries were just added, this selects the Host descriptor.
        SelectedRuleType = RuleTypes.FirstOrDefault();
    }

    /// <summary>
    /// Rules holds the selected group's own rule objects, not copies, so edits show in both. Adding
    /// or removing a rule must touch both lists, as AddRule and DeleteRule do.
    /// </summary>
    private void UpdateRules()
    {
        Rules.Clear();
        if (SelectedPolicyGroup != null)
        {
            foreach (var rule in SelectedPolicyGroup.Rules)
            {
                Rules.Add(rule);
            }
        }
    }
    /// <summary>
    /// 刷新所有集合相关的计算属性
    /// </summary>
    private void RefreshAllCollectionProperties()
    {
        // The four counts are computed on each read, so raising their names is enough to update
        // the bindings.
        OnPropertyChanged(nameof(TotalPolicyGroupCount));
        OnPropertyChanged(nameof(EnabledPolicyGroupCount));
        OnPropertyChanged(nameof(TotalRuleCount));
        OnPropertyChanged(nameof(EnabledRuleCount));
    }

    /// <summary>
    /// 注册组的属性变化监听
    /// </summary>
    private void RegisterGroupListeners(PolicyGroup? group)
    {
        // A null group is ignored.
        if (group == null) return;

        // 监听组的属性变化
        group.PropertyChanged += (s, e) =>
        {
            // Only IsEnabled affects EnabledPolicyGroupCount and EnabledRuleCount; renaming a
            // group triggers no refresh.
            if (e.PropertyName == nameof(PolicyGroup.IsEnabled))
            {
                RefreshAllCollectionProperties();
            }
        };

        // 监听规则集合的变化
        group.Rules.CollectionChanged += (s, e) =>
        {
            // Adding or removing a rule changes TotalRuleCount and possibly EnabledRuleCount.
            RefreshAllCollectionProperties();
        };

        // 监听每条规则的启用状态变化
        foreach (var rule in group.Rules)
        {
            // Only rules already in the group get listeners here; rules added later get them in
            // AddRule.
            RegisterRuleListeners(rule);
        }
    }

    /// <summary>
    /// 注册规则的属性变化监听
    /// </summary>
    private void RegisterRuleListeners(PolicyRule? rule)
    {
        if (rule == null) return;

        rule.PropertyChanged += (s, e) =>
        {
            // Edits to a rule's Name or Pattern leave the counts unchanged, so only IsEnabled
            // triggers a refresh.
            if (e.PropertyName == nameof(PolicyRule.IsEnabled))
            {
                RefreshAllCollectionProperties();
            }
        };
    }

    [RelayCommand]
    private void AddPolicyGroup()
    {
        // 生成不与现有策略组重名的名称
        var name = $"新策略组 {PolicyGroups.Count + 1}";
        // With three groups the candidate name is "新策略组 4". If that name is taken it tries "新策略组
        // 4-1", then "-2", and so on until no group has the name.
        var suffix = 1;
        while (PolicyGroups.Any(g => g.Name == name))
        {
            name = $"新策略组 {PolicyGroups.Count + 1}-{suffix++}";
        }

        // A new group starts enabled, with no rules and AnyRule matching.
        var newGroup = new PolicyGroup
        {
            Name = name,
            IsEnabled = true,
            MatchMode = RuleMatchMode.AnyRule
        };
        RegisterGroupListeners(newGroup);
        PolicyGroups.Add(newGroup);
        // Selecting the group runs UpdateRules, so the detail view shows its empty rule list.
        SelectedPolicyGroup = newGroup;
        // 刷新状态
        RefreshAllCollectionProperties();
    }

    [RelayCommand]
    private void DeletePolicyGroup()
    {
        if (SelectedPolicyGroup == null) return;

        var group = SelectedPolicyGroup;
        var result = MessageBox.Show($"确定要删除策略组“{group.Name}”吗？",
            "删除确认", MessageBoxButton.YesNo, MessageBoxImage.Question);

        if (result == MessageBoxResult.Yes)
        {
            // The index is taken before removal so that a neighbour can be selected afterwards.
            var index = PolicyGroups.IndexOf(group);
            PolicyGroups.Remove(group);
            if (PolicyGroups.Count > 0)
            {
                // Deleting index 2 of 3 leaves a count of 2, and since 2 >= 2 the new last group
                // at index 1 is selected. Deleting index 0 selects the group that moved into index
                // 0.
                var newIndex = index >= PolicyGroups.Count ? PolicyGroups.Count - 1 : index;
                SelectedPolicyGroup = PolicyGroups[newIndex];
            }
            else
            {
                SelectedPolicyGroup = null;
            }
            // 刷新状态
            RefreshAllCollectionProperties();
        }
    }

    // 辅助方法：获取规则类型描述
    private string GetRuleTypeDescription(RuleField type, bool includeExample)
    {
        // Returns an example hint when includeExample is true and a short label otherwise; any
        // other RuleField value gives an empty string.
        return type switch
        {
            RuleField.Host => includeExample ? "例如：youtube.com, bilibili.com" : "域名",
            RuleField.ContentType => includeExample ? "例如：video/*, application/pdf" : "资源类型",
            RuleField.Path => includeExample ? "例如：/api/*, /download/*" : "URL路径",
            RuleField.UrlKeywords => includeExample ? "例如：token=, key=" : "URL关键词",
            RuleField.Protocol => includeExample ? "例如：https://, ftp://" : "传输协议",
            _ => string.Empty
        };
    }

    // 添加规则
    [RelayCommand]
    private void AddRule()
    {
        // Needs both a selected group and a selected rule type; otherwise it does nothing.
        if (SelectedPolicyGroup == null || SelectedRuleType == null)
            return;

        // A group holds at most one rule per type, so a second rule of the same type only shows a
        // notice.
        if (SelectedPolicyGroup.Rules.Any(r => r.RuleType == SelectedRuleType.GetRuleField()))
        {
            MessageBox.Show(
                $"该策略组已存在“{SelectedRuleType.Description}”类型的规则，请先修改或删除后再添加。",
                "正确操作提示",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;


        }

        PolicyRule rule;
        // Uses the same RuleField-to-class mapping as the copy code.
        switch (SelectedRuleType.GetRuleField())
        {
            case RuleField.Host:
                rule = new HostRule();
                break;
            case RuleField.ContentType:
                rule = new ContentTypeRule();
                break;
            case RuleField.Path:
                rule = new PathRule();
                break;
            case RuleField.UrlKeywords:
                rule = new PatternRule();
                break;
            case RuleField.Protocol:
                rule = new ExactRule();
                break;
            default:
                return;
        }

        // The default name wraps the descriptor's full Description text.
        rule.Name = $"新{SelectedRuleType.Description}规则";
        rule.Pattern = string.Empty;
        rule.IsEnabled = true;
        rule.IsRegex = false;

        // The listener is attached before adding, so toggling the rule's IsEnabled refreshes the
        // counts.
        RegisterRuleListeners(rule);
        SelectedPolicyGroup.Rules.Add(rule);
        // Rules is a separate collection filled by UpdateRules, so the new rule is added to it
        // directly to appear without reselecting the group.
        Rules.Add(rule);

        // 刷新状态
        OnPropertyChanged(nameof(HasSelectedPolicyGroup));
        RefreshAllCollectionProperties();
    }

    // 删除规则
    [RelayCommand]
    private void DeleteRule(PolicyRule? rule)
    {
        if (rule == null || SelectedPolicyGroup == null) return;

        // Removing from the group's collection triggers its CollectionChanged refresh. Remove
        // returns false with no effect if the rule is not present.
        SelectedPolicyGroup.Rules.Remove(rule);
        Rules.Remove(rule);

        // 刷新状态
        OnPropertyChanged(nameof(HasSelectedPolicyGroup));
        RefreshAllCollectionProperties();
    }

    // 应用更改
    [RelayCommand]
    private void ApplyChanges()
    {
        // Copies the switch and mode, reconciles groups, cleans patterns, then saves once at the
        // end.
        _captureViewModel.IsAutoDownloadEnabled = IsAutoDownloadEnabled;

        // The window's mode choice: global when IsGlobalMode is set, rule-based otherwise.
        _captureViewModel.AutoDownloadMode = IsGlobalMode ? ProxyMode.Global : ProxyMode.RuleBased;

        // 清理主配置中已不存在于当前列表的策略组
        var groupsToRemove = _captureViewModel.AutoDownloadConfig.PolicyGroups.Where(g => !PolicyGroups.Any(p => p.Name == g.Name)).ToList();
        // Groups are matched by Name, so a group renamed here causes the old-named group in the
        // main config to be removed. The ToList above means the collection is not modified while
        // it is being enumerated.
        foreach (var g in groupsToRemove)
        {
            _captureViewModel.AutoDownloadConfig.PolicyGroups.Remove(g);
        }

        // 应用新配置
        foreach (var group in PolicyGroups)
        {
            // 清理文本框残留的@符号
            foreach (var rule in group.Rules)
            {
                // Removes every ASCII @ and full-width ＠ anywhere in the pattern, then trims, so "
                // @youtube.com " becomes "youtube.com". Null and empty patterns are skipped. This
                // changes this window's rule objects, so the displayed text changes too.
                if (!string.IsNullOrEmpty(rule.Pattern))
                {
                    // 使用 string.Replace 替换所有半角和全角 @，并 Trim()
                    rule.Pattern = rule.Pattern.Replace("@", string.Empty).Replace("＠", string.Empty).Trim();
                }
            }
            // The window's group instances are passed on directly, not copies, so edits made after
            // apply reach whatever the capture view model keeps.
            _captureViewModel.UpdateAutoDownloadPolicyGroup(group);
        }

        // Written once, after every group has been passed on.
        _captureViewModel.AutoDownloadConfig.Save();

        MessageBox.Show("配置已保存，按设置启动视频自动嗅探...", "I即刻下载 - 成功", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    // 打开配置文件Json
    [RelayCommand]
    private void OpenConfigFile()
    {
        try
        {
            // 默认存储路径: the folder PolicyManager.Save writes to
            var folder = Path.GetDirectoryName(PolicyManager.SettingsFilePath); // 配置文件的目录路径

            // 确保目录存在
            if (!Directory.Exists(folder))
            {
                // Creates the settings folder if it is missing, so Explorer has a folder to open.
                Directory.CreateDirectory(folder);
            }

            // 检查文件是否存在，不存在的话创建默认配置
            if (!File.Exists(PolicyManager.SettingsFilePath))
            {
                // Writing the main config ensures the file exists before Explorer opens the
                // folder.
                _captureViewModel.AutoDownloadConfig.Save();
            }

            // 使用资源管理器打开该目录
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = folder,
                    UseShellExecute = true
                });
        }
        catch (Exception ex)
        {
            // Failures in creating the folder, saving or starting Explorer are shown in a message
            // box and logged.
            MessageBox.Show($"打开文件夹失败: {ex.Message}", "I即刻下载 - 错误", MessageBoxButton.OK, MessageBoxImage.Error);
            Serilog.Log.Error(ex, "打开配置文件夹失败");
        }
    }

    /// <summary>
    /// 导出配置
    /// </summary>
    [RelayCommand]
    private void ExportConfig()
    {
        try
        {
            // The suggested file name embeds the current local time in yyyyMMdd_HHmmss form.
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = "导出自动下载配置",
                Filter = "JSON 配置文件|*.json|所有文件|*.*",
                DefaultExt = ".json",
                FileName = $"AutoDownloadConfig_{DateTime.Now:yyyyMMdd_HHmmss}.json"
            };

            // The exported AutoDownloadMode is always RuleBased whatever IsGlobalMode holds;
            // ImportConfig reads back only IsAutoDownloadEnabled and the groups.
            if (dialog.ShowDialog() == true)
            {
                // 创建 ViewModel 的副本用于序列化，以避免循环引用问题
                var configToExport = new PolicyManager
                {
                    IsAutoDownloadEnabled = IsAutoDownloadEnabled,
                    AutoDownloadMode = ProxyMode.RuleBased,
                    // 转换为 PolicyGroup 实体类
                    PolicyGroups = new ObservableCollection<PolicyGroup>()
                };

                // The export is built from fresh objects holding just the copied fields, with the
                // same type dispatch, so rules of other types are left out.
                foreach (var group in PolicyGroups)
                {
                    var newGroup = new PolicyGroup
                    {
                        Name = group.Name,
                        IsEnabled = group.IsEnabled,
                        MatchMode = group.MatchMode,
                    };

                    foreach (var rule in group.Rules)
                    {
                        // 根据规则类型创建对应的规则实例
                        PolicyRule r;
                        switch (rule.RuleType)
                        {
                            case RuleField.Host: r = new HostRule(); break;
                            case RuleField.ContentType: r = new ContentTypeRule(); break;
                            case RuleField.Path: r = new PathRule(); break;
                            case RuleField.UrlKeywords: r = new PatternRule(); break;
                            case RuleField.Protocol: r = new ExactRule(); break;
                            default: continue;
                        }

                        r.Name = rule.Name;
                        r.Pattern = rule.Pattern;
                        r.IsEnabled = rule.IsEnabled;
                        r.IsRegex = rule.IsRegex;
                        newGroup.Rules.Add(r);

                    }
                    configToExport.PolicyGroups.Add(newGroup);
                }

                // Output is indented, with enums written as names; ImportConfig reads this back
                // with the same converter.
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Converters = { new JsonStringEnumConverter() }
                };


                // 序列化
                var jsonString = JsonSerializer.Serialize(configToExport, options);


                // 写入文件
                File.WriteAllText(dialog.FileName, jsonString);

                MessageBox.Show($"配置已成功导出到：\n{dialog.FileName}", "导出成功", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            // Dialog, serialisation and write errors are shown in a message box and logged.
            MessageBox.Show($"导出失败: {ex.Message}", "I即刻下载 - 错误", MessageBoxButton.OK, MessageBoxImage.Error);
            Serilog.Log.Error(ex, "导出配置失败");
        }
    }

    // 关闭窗口
    [RelayCommand]
    private void Close(Window? window)
    {
        // A null window is ignored. Closing does not call ApplyChanges.
        window?.Close();
    }
}
