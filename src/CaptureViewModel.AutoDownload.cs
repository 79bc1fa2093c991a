/*
 * Checks captured sessions against the auto-download policy and lets the user edit that policy's
 * groups and rules. CheckAutoDownloadIfEnabled calls CheckAutoDownload only while the switch is
 * on. CheckAutoDownload passes a matching session to the DownloadService taken from the
 * application's service provider. InitializeAutoDownloadConfig must set AutoDownloadConfig before
 * the members that read it run, since none of them checks it for null. Every edit to a group or
 * rule is written back through Save straight after the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using App.Shell;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

public sealed partial class CaptureViewModel : ObservableObject
{
    #region 自动下载 ==========================================================
    /// <summary>
    /// 自动下载配置: the switch, the mode and the policy groups, set by InitializeAutoDownloadConfig.
    /// </summary>
    public PolicyManager AutoDownloadConfig { get; private set; }

    /// <summary>
    /// 初始化自动下载配置
    /// </summary>
    private void InitializeAutoDownloadConfig()
    {
        // The PropertyChanged handler is attached only when loading succeeds, because the
        // subscription sits inside the try block.
        try
        {
            AutoDownloadConfig = PolicyManager.Load();
            IsAutoDownloadEnabled = AutoDownloadConfig.IsAutoDownloadEnabled;
            AutoDownloadMode = AutoDownloadConfig.AutoDownloadMode;

            Log.Information($@"自动下载配置已加载: Enabled={IsAutoDownloadEnabled}, Mode={AutoDownloadMode}, Policies={AutoDownloadConfig.PolicyGroups.Count}");// 监听属性变更

            this.PropertyChanged += OnSettingChanged;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "加载自动下载配置失败");
            // If loading fails, an empty manager with the switch off and Global mode keeps the
            // later lookups working, so the view model still starts.
            AutoDownloadConfig = new PolicyManager();
            IsAutoDownloadEnabled = false;
            AutoDownloadMode = ProxyMode.Global;
        }
    }
    /// <summary>
    /// 检查并触发自动下载
    /// </summary>
    /// <param name="session"></param>
    private void CheckAutoDownload(NetworkData session)
    {
        if (session == null || string.IsNullOrEmpty(session.Url))
            return;

        try
        {
            // Null session fields become empty strings, so ShouldAllow always receives non-null
            // text even for sessions with no host, path, protocol or content type.
            var url = session.Url ?? string.Empty;
            var host = session.Host ?? string.Empty;
            var path = session.Path ?? string.Empty;
            var protocol = session.Protocol ?? string.Empty;
            var mimeType = session.ContentType ?? string.Empty;

            if (AutoDownloadConfig.ShouldAllow(url, host, path, protocol, mimeType))
            {
                Log.Information($"⚡ 自动下载触发: {url}");

                // The download runs in the background, each URL once in a run: its own request,
                // captured again as a new row, does not start another.
                HostedApplication.GetServiceProvider().GetRequiredService<DownloadService>().AddDownloadTask(session);
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so a faulty rule or a failed download
            // hand-off never interrupts the caller that handles captured sessions.
            Log.Error(ex, "自动下载检查失败");
        }
    }
    /// <summary>
    /// 处理新会话
    /// </summary>
    /// <param name="session"></param>
    private void CheckAutoDownloadIfEnabled(NetworkData session)
    {
        try
        {
            if (session == null) return;

            // The switch is read on every call, so toggling it affects the next session at once
            // without reloading the configuration.
            if (IsAutoDownloadEnabled)
            {
                CheckAutoDownload(session);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "自动下载检查失败");
        }
    }
    /// <summary>
    /// 更新自动下载策略组
    /// </summary>
    /// <param name="group"></param>
    public void UpdateAutoDownloadPolicyGroup(PolicyGroup group)
    {
        if (group == null)
            return;

        // Groups are matched by exact, case-sensitive name, so "Video" and "video" are treated as
        // two separate groups.
        var existing = AutoDownloadConfig.PolicyGroups.FirstOrDefault(g => g.Name == group.Name);
        if (existing != null)
        {
            existing.IsEnabled = group.IsEnabled;
            existing.MatchMode = group.MatchMode;
            // The rules are copied to a list before Clear. If the caller passes the same instance
            // that is already stored, group.Rules and existing.Rules are one collection, and
            // clearing it first would leave nothing to copy back.
            var rules = group.Rules.ToList();
            existing.Rules.Clear();
            foreach (var rule in rules)
            {
                existing.Rules.Add(rule);
            }
        }
        else
        {
            AutoDownloadConfig.PolicyGroups.Add(group);
        }

        AutoDownloadConfig.Save();
    }
    public void RemoveAutoDownloadPolicyGroup(string name)
    {
        if (string.IsNullOrEmpty(name))
            return;
        // Nothing is saved when no group has this name, so removing a missing name leaves the
        // stored file untouched.
        var existing = AutoDownloadConfig.PolicyGroups.FirstOrDefault(g => g.Name == name);
        if (existing != null)
        {
            AutoDownloadConfig.PolicyGroups.Remove(existing);

            AutoDownloadConfig.Save();
        }
    }

    #region Command

    private void ToggleAutoDownload()
    {
        try
        {
            this.IsAutoDownloadEnabled = !this.IsAutoDownloadEnabled;

            string modeText = this.IsAutoDownloadEnabled ? "已开启" : "已关闭";

            ShowSnackbar($"自动下载 {modeText}", 2000);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "切换自动下载模式失败");
        }
    }
    private void ToggleAutoDownloadMode()
    {
        try
        {
            // 循环切换下载模式
            int nextModeValue = ((int)AutoDownloadMode + 1) % Enum.GetValues<ProxyMode>().Length;
            AutoDownloadMode = (ProxyMode)nextModeValue;
            // 显示临时消息
            ShowSnackbar($"下载模式已切换为 {AutoDownloadMode} 模式", 2000);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "切换自动下载模式失败");
        }
    }
    [RelayCommand]
    private void ToggleGroupStatus(string name)
    {
        if (string.IsNullOrEmpty(name))
            return;

        try
        {
            // Group names are looked up with the same exact comparison used by the update and
            // remove methods.
            var group = AutoDownloadConfig.PolicyGroups.FirstOrDefault(g => g.Name == name);
            
            
            
            if (group == null)
                return;

            group.IsEnabled = !group.IsEnabled;
            AutoDownloadConfig.Save();
            ShowSnackbar($"[{group.Name}]策略 {(group.IsEnabled ? "已开启" : "已关闭")}", 2000);

            Log.Information($"[{group.Name}]策略 {(group.IsEnabled ? "已开启" : "已关闭")}");
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"切换 {name} 策略组状态失败");
        }
    }
    /// <summary>
    /// 打开通知筛选窗口命令
    /// </summary>
    [RelayCommand]
    private void OpenNotificationFilterWindow()
    {
        try
        {
            // The window receives this view model and is shown modally over the main window, so
            // ShowDialog blocks until the user closes it.
            var filterWindow = new AutoDownloadWindow(this)
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            filterWindow.ShowDialog();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "打开通知筛选窗口失败");
            MessageBox.Show($"打开筛选窗口失败: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    [RelayCommand]
    private void DomainLevelFilter(string groupName)
    {
        if (string.IsNullOrEmpty(groupName) || SelectedNetworkData == null)
            return;

        try
        {
            // 调用 CreateDomainLevelFilter 方法来创建域名级筛选规则
            CreateDomainLevelFilter(SelectedNetworkData, groupName);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "域名级筛选失败");
            MessageBox.Show($"域名级筛选失败: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    
    /// <summary>
    /// 创建域名级筛选规则
    /// </summary>
    public void CreateDomainLevelFilter(NetworkData session, string name)
    {
        if (session == null || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(session.Host))
            return;
        var host = session.Host;
        try
        {
            // 确保筛选器组已创建
            var filterGroup = AutoDownloadConfig.PolicyGroups.FirstOrDefault(
                g => g.Name == name
            );

            if (filterGroup == null)
            {
                MessageBox.Show($"[{name}]自动下载不存在", "错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            // 添加域名筛选规则（如果不存在）
            var rule = filterGroup.Rules.FirstOrDefault(
                r => r.RuleType == RuleField.Host
            );
            if (rule != null)
            {
                // The pattern is a comma-separated host list. For example, "a.com, b.com,,"
                // splits, trims and drops empties to give [a.com, b.com], and adding c.com saves
                // "a.com,b.com,c.com". As a side effect, the stored spacing is normalised.
                var domains = rule.Pattern?.Split(',').Select(x => x.Trim()).Where(x=>!string.IsNullOrEmpty(x)).ToList();
                domains ??=new List<string>();
                // The duplicate test ignores case, so "Example.com" matches an existing
                // "example.com" and nothing is saved.
                if (domains.Any(r=>string.Equals(r, host, StringComparison.OrdinalIgnoreCase)))
                {
                    var message= $"[{host}]已经存在{name}域名过滤规则中\n在列表的第一个是默认，若不想，修改其他";
                    MessageBox.Show(message, "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                domains.Add(host);
                rule.Pattern = string.Join(",", domains);
            }
            else
            {
                // With no Host rule yet, a new rule holding just this host is created, and its
                // other properties keep their defaults.
                rule = new PolicyRule
                {
                    RuleType = RuleField.Host,
                    Pattern = host
                };
                filterGroup.Rules.Add(rule);
            }

            AutoDownloadConfig.Save();
            ShowSnackbar($"✅ 已成功更新域名: {host} 到 【{name}】 组", 3000);
            Log.Information($"已更新自动下载筛选器: {host} -> {name}");
            
            
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"域名级筛选失败: {session?.Host} -> {name}");
            // The exception is logged here with the host and group and then rethrown, leaving the
            // caller to report it to the user.
            throw;
        }
    }
    #endregion Command

    #endregion 自动下载 ========================================================
}
