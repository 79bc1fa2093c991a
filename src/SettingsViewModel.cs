/*
 * Backs a settings screen by copying a stored AppSettings into observable properties, letting the
 * user edit them, and writing them back. The constructor loads the configuration, stores a default
 * filter when none is stored, and then fills the properties through LoadSetting. The advanced
 * filter is edited as multi-line "key: v1;v2" text: AdvFilterExpressionToString renders it on
 * load, and SaveSettings normalizes its separators with FormatAdvFilterExpression before parsing
 * it with AdvFilterExpressionToObject. SaveSettings copies the properties onto the configuration
 * instance kept since construction, applies the filter to packet capture, passes the configuration
 * to the capture and browser view models, persists it, and closes the window bound to this
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using App.Shell;
using Microsoft.Extensions.DependencyInjection;

public sealed partial class SettingsViewModel : ObservableObject
{
    /// <summary>
    /// The instance that SaveSettings fills and persists. LoadSetting reads a separate fresh copy
    /// from SettingsProvider, so settings that SaveSettings does not assign keep the values loaded
    /// in the constructor.
    /// </summary>
    private readonly AppSettings configuration;
    private readonly CaptureViewModel captureViewModel;
    private readonly PacketCapture packetCapture;
    private readonly NetworkMonitorViewModel networkInterfaceViewModel;

    #region 全局设置
    /// <summary>
    /// 选项卡下标
    /// </summary>
    [ObservableProperty]
    private int selectedTabIndex;

    /// <summary>
    /// 版本号
    /// </summary>
    [ObservableProperty]
    private string version = string.Empty;
    #endregion

    #region 常规网络设置
    /// <summary>
    /// 选择接口-索引
    /// </summary>
    [ObservableProperty]
    private int selectedInterfaceIndex = -1;

    /// <summary>
    /// 接口名称
    /// </summary>
    [ObservableProperty]
    private DeviceViewModel defaultSelectedInterface;

    /// <summary>
    /// 保留接口名用于初始化选择
    /// </summary>
    private string _selectedInterfaceName;

    /// <summary>
    /// 运行模式-索引
    /// </summary>
    [ObservableProperty]
    private int selectedModelIndex;

    /// <summary>
    /// 监听端口
    /// </summary>
    [ObservableProperty]
    private int defaultPort = 8000;

    /// <summary>
    /// 高级过滤器表达式
    /// </summary>
    [ObservableProperty]
    private string advFilterExpressionString = string.Empty;
    #endregion

    #region 运行设置
    /// <summary>
    /// 是否清空结果
    /// </summary>
    [ObservableProperty]
    private bool isClearResults = false;

    /// <summary>
    /// 自动清空结果的数量
    /// </summary>
    [ObservableProperty]
    private int autoClearCount = 0;

    /// <summary>
    /// 是否显示最新结果
    /// </summary>
    [ObservableProperty]
    private bool isShowLatestResults = true;

    /// <summary>
    /// 保留最后的结果数量
    /// </summary>
    [ObservableProperty]
    private int lastResulstCount;

    /// <summary>
    /// 是否启用硬件加速
    /// </summary>
    [ObservableProperty]
    private bool isGpuAccelerationEnabled = true;

    /// <summary>
    /// 启动时自动设置系统代理
    /// </summary>
    [ObservableProperty]
    private bool autoSetSystemProxy = true;
    #endregion

    #region 数据源设置
    /// <summary>
    /// 是否启用API数据源
    /// </summary>
    [ObservableProperty]
    private bool isDataSourceApiEnabled;

    /// <summary>
    /// 编码方式
    /// </summary>
    [ObservableProperty]
    private bool isHtml;
    [ObservableProperty]
    private bool isJson;

    /// <summary>
    /// API地址
    /// </summary>
    [ObservableProperty]
    private string apiPath;

    /// <summary>
    /// 包含全部结果
    /// </summary>
    [ObservableProperty]
    private bool isIncludeAllResults;

    /// <summary>
    /// 最新结果数量
    /// </summary>
    [ObservableProperty]
    private int latestResultsCount;
    #endregion

    #region 播放器设置
    /// <summary>
    /// 切换播放器
    /// </summary>
    [ObservableProperty]
    private int switchPlayerOption;

    /// <summary>
    /// 播放器路径
    /// </summary>
    [ObservableProperty]
    private string playerPath;
    #endregion

    #region 其它设置
    /// <summary>
    /// 自动收缩至托盘
    /// </summary>
    [ObservableProperty]
    private bool minimizeToTrayOnClose;

    /// <summary>
    /// 显示消息框
    /// </summary>
    [ObservableProperty]
    private bool showSnackbarMessages = true;
    #endregion

    #region 高级设置
    /// <summary>
    /// 允许重复的URL
    /// </summary>
    [ObservableProperty]
    private bool enableUrlDuplicateFilter;
    #endregion

    /// <summary>
    /// 高级过滤器
    /// </summary>
    [ObservableProperty]
    private FilterExpression advFilterExpression;

    /// <summary>
    /// All three dependencies are assigned before any load, because LoadSetting reads the interface
    /// list through NetworkInterfaceViewModel and SaveSettings uses packetCapture and
    /// captureViewModel.
    /// </summary>
    public SettingsViewModel(CaptureViewModel captureViewModel,
                             PacketCapture packetCapture,
                             NetworkMonitorViewModel networkInterfaceViewModel)
    {
        this.networkInterfaceViewModel = networkInterfaceViewModel;
        this.captureViewModel = captureViewModel;
        this.packetCapture = packetCapture;
        configuration = SettingsProvider.Load();

        // A stored configuration with no filter is loaded first and then written back with the
        // default filter, so the other stored settings are kept and the load that follows finds a
        // filter and gets non-null defaults.
        if (configuration.AdvFilterExpression is null)
        {
            // 恢复默认启动参数
            LoadSetting();
            // SaveSettings runs while the properties hold the freshly loaded values. It parses
            // AdvFilterExpressionString, which LoadSetting rendered from an empty
            // FilterExpression, so every filter category receives its default.
            SaveSettings();
        }

        // This second load refreshes the properties from what was just saved. When a filter was
        // already stored, it is the only load.
        LoadSetting();
    }
    public NetworkMonitorViewModel NetworkInterfaceViewModel => networkInterfaceViewModel;

    /// <summary>
    /// 加载配置
    /// </summary>
    private void LoadSetting()
    {
        // A failure here is logged and shown in a message box, but it is not rethrown. Properties
        // assigned before the failing step keep their new values, and Version stays empty.
        try
        {
            var setting = SettingsProvider.Load();
            // The stored index is applied even if the name lookup below finds no interface.
            SelectedInterfaceIndex = setting.DefaultInterfaceIndex;
            var selectedInterfaceName = setting.DefaultInterfaceMacAdress;
            // When no name is stored, or no interface name matches case-insensitively,
            // DefaultSelectedInterface keeps its current value, which is null on first load.
            if (!string.IsNullOrEmpty(selectedInterfaceName))
            {
                // 使用名称匹配查找接口（更可靠）
                var interfaceToSelect = NetworkInterfaceViewModel.NetworkInterfaces
                    .FirstOrDefault(i => i.Device.Name.Equals(selectedInterfaceName, StringComparison.OrdinalIgnoreCase));
                if (interfaceToSelect is not null)
                {
                    DefaultSelectedInterface = interfaceToSelect;
                }
            }

            SelectedModelIndex = setting.DefaultModel; // 默认工作模式
            DefaultPort = setting.DefaultPort;         // 默认监听端口
            // The null fallback makes AdvFilterExpressionToString below receive an object. Its
            // lists are skipped when null, so missing categories produce no line.
            AdvFilterExpression = setting.AdvFilterExpression ?? new FilterExpression(); // 初始化高级过滤器表达式
            AdvFilterExpressionString = AdvFilterExpressionToString(AdvFilterExpression); // 初始化高级过滤器字符串
            IsClearResults = setting.IsClearResults; // 是否清空结果
            AutoClearCount = setting.AutoClearCount; // 自动清空结果数量
            IsShowLatestResults = setting.IsShowLatestResults; // 是否显示最新结果
            LastResulstCount = setting.LastResulstCount; // 保留最后结果数量
            IsDataSourceApiEnabled = setting.IsDataSourceApiEnabled; // 数据源API
            IsHtml = setting.IsHtml; // 解编码HTML
            IsJson = setting.IsJson; // 解编码JSON
            // ApiPath and PlayerPath are coerced from null to empty so that the IsNullOrEmpty
            // check in SaveSettings and the bound text stay consistent.
            ApiPath = setting.ApiPath ?? string.Empty; // API地址
            IsIncludeAllResults = setting.IsIncludeAllResults; // 包含全部结果
            LatestResultsCount = setting.LatestResultsCount; // 最新结果数量
            IsGpuAccelerationEnabled = setting.IsGpuAccelerationEnabled; // 硬件加速
            SwitchPlayerOption = setting.SwitchPlayerOption; // 切播放器
            PlayerPath = setting.PlayerPath ?? string.Empty; // 播放器路径
            AutoSetSystemProxy = setting.AutoSetSystemProxy; // 启动时自动设置系统代理
            MinimizeToTrayOnClose = setting.MinimizeToTrayOnClose; // 关闭时最小化到托盘
            ShowSnackbarMessages = setting.ShowSnackbarMessages; // 在屏幕顶端显示消息框
            EnableUrlDuplicateFilter = setting.EnableUrlDuplicateFilter; // 允许重复的URL

            // 调试：查询硬件加速设置的值
            if (IsGpuAccelerationEnabled)
                Serilog.Log.Debug("硬件加速已启用");
            else Serilog.Log.Debug("硬件加速已禁用");
            // Version is assigned last inside the try, so any earlier exception leaves it unset.
            Version = ProgramVersion.GetFullVersionString();
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "加载配置时发生错误");
            MessageBox.Show("加载配置时发生错误: " + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// 公共的保存选择接口名称方法
    /// </summary>
    /// <returns></returns>
    private string GetSelectedInterfaceName() => _selectedInterfaceName;

    /// <summary>
    /// 公共的保存选择接口名称方法
    /// </summary>
    /// <param name="name"></param>
    private void SetSelectedInterfaceName(string name) => _selectedInterfaceName = name;


    /// <summary>
    /// The full-width semicolon and comma become ASCII, then the ASCII comma and '|' become ';'.
    /// The order matters: the full-width comma must become ',' before the ','→';' step. For
    /// example, "80，443|8080" becomes "80;443;8080".
    /// </summary>
    private string FormatAdvFilterExpression(string input)
    {
        // 处理分割用的分隔符
        return input.Replace('；', ';')
                       .Replace('，', ',')
                       .Replace(',', ';')
                       .Replace('|', ';');
    }
    #region 公共命令
    /// <summary>
    /// 恢复默认
    /// </summary>
    [RelayCommand]
    private void RecoverDef()
    {
        // The raw string literal strips the common indentation, giving two lines. When saved, Port
        // becomes the single value "全部(0-65535)", Host becomes "全部", and the other three
        // categories get their defaults from the parser.
        AdvFilterExpressionString = """
                端口: 全部(0-65535)
                主机: 全部
                """;
    }
    #endregion

    #region 常规网络设置
    /// <summary>
    /// 解析高级过滤器输入字符串
    /// 该实现仅进行分号分割，不支持逗号/竖线替代、通配符或注释。
    /// 支持带冒号的多行输入，每行以 ':' 后跟以分号分隔的值（不区分大小写）：
    ///     端口:, 主机:, 类型/Type:, 完整网址/FullURL:, 协议/Protocol:
    /// 如果没有解析到任何值，将为每个类别添加默认值。
    /// </summary>
    /// <param name="input">带有冒号键值对的输入字符串</param>
    /// <returns>构建的 FilterExpression 实例</returns>
    private FilterExpression AdvFilterExpressionToObject(string input)
    {
        // Categories that no input line names keep whatever lists the new FilterExpression starts
        // with, and the default checks below then apply to them.
        var result = new FilterExpression();

        // Null or empty input skips parsing completely, so every category falls through to its
        // default.
        if (!string.IsNullOrEmpty(input))
        {

            // 规范化行
            foreach (var line in input.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // 查找第一个冒号
                var parts = line.Split(new[] { ':' }, 2);
                if (parts.Length != 2) continue; // 跳过无效行

                var key = parts[0].Trim();
                // Empty entries are dropped. "80;;443" yields "80", "443", and a line without values
                // leaves the category empty, so it gets its default below.
                var rawValues = parts[1].Trim().Split(';'); // 只按分号分割
                var values = rawValues.Select(v => v.Trim()).Where(v => v.Length > 0).ToList();

                // Lowercasing lets "Type", "TYPE" and "type" match the same case. The Chinese keys
                // are unaffected. If a key appears twice, the later line replaces the earlier list
                // rather than adding to it.
                switch (key.ToLower())
                {
                    case "端口":
                        result.Port = values;
                        break;
                    case "主机":
                        result.Host = values;
                        break;
                    case "类型":
                    case "type":
                        result.Type = values;
                        break;
                    case "完整网址":
                    case "fullurl":
                        result.FullURL = values;
                        break;
                    case "协议":
                    case "protocol":
                        result.Protocol = values;
                        break;
                        // 忽略未知键
                }
            }
        }
        // 如果某个过滤器保持为空（没有解析出任何值），添加默认值
        if (!result.Port.Any()) result.Port.Add("全部");
        // Each default is added to the list the category already holds, so an empty list from a
        // key line with no values ends up with only the default.
        if (!result.Host.Any()) result.Host.Add("全部");
        // Type is the only category whose default has several entries: four type names added in
        // this order.
        if (!result.Type.Any()) { result.Type.Add("文档"); result.Type.Add("媒体"); result.Type.Add("图片"); result.Type.Add("字体"); }
        if (!result.FullURL.Any()) result.FullURL.Add("全部");
        if (!result.Protocol.Any()) result.Protocol.Add("全部");

        return result;
    }

    /// <summary>
    /// 将 FilterExpression 对象转换为字符串表示形式
    /// 以与用户输入兼容的格式重建多行输入
    /// </summary>
    /// <param name="expression">要转换的 FilterExpression 对象</param>
    /// <returns>格式化的输入字符串</returns>
    private string AdvFilterExpressionToString(FilterExpression expression)
    {
        // Categories are emitted in a fixed order: port, host, type, full URL, protocol. Null or
        // empty lists are omitted, and the parser fills them with defaults again, so a
        // parse-render-parse cycle keeps the same lists as long as no value contains ';' or a line
        // break.
        var lines = new List<string>();

        if (expression.Port != null && expression.Port.Any())
            lines.Add($"端口: {string.Join(";", expression.Port)}");
        if (expression.Host != null && expression.Host.Any())
            lines.Add($"主机: {string.Join(";", expression.Host)}");
        if (expression.Type != null && expression.Type.Any())
            lines.Add($"类型: {string.Join(";", expression.Type)}");
        if (expression.FullURL != null && expression.FullURL.Any())
            lines.Add($"完整网址: {string.Join(";", expression.FullURL)}");
        if (expression.Protocol != null && expression.Protocol.Any())
            lines.Add($"协议: {string.Join(";", expression.Protocol)}");

        // Lines are joined with "\n" only, which the parser splits on just as it splits on "\r".
        return string.Join("\n", lines);
    }
    #endregion

    #region 数据源设置
    [RelayCommand]
    public void BrowseApiPath()
    {
        // If the dialog is cancelled or returns null, ApiPath is left unchanged. An unchanged
        // empty ApiPath later turns off the API data source in SaveSettings.
        FolderBrowserDialog dialog = new()
        {
            Description = "API 文件所在文件夹（必须存放通用.api文件）",
        };

        bool? result = dialog.ShowDialog();

        if (result.GetValueOrDefault())
        {
            ApiPath = dialog.SelectedPath;
        }
    }
    #endregion

    #region 播放器设置
    [RelayCommand]
    public void BrowsePlayerPath()
    {
        // If the dialog is cancelled, or no file name is returned, PlayerPath keeps its previous
        // value.
        FileOpenDialog dialog = new()
        {
            Title = "选择播放器",
            Filter = "可执行文件 (*.exe)|*.exe|所有文件 (*.*)|*.*"
        };

        bool? result = dialog.ShowDialog();

        if (result.GetValueOrDefault())
        {
            if (dialog.FileName is not null)
            {
                PlayerPath = dialog.FileName;
            }
        }
    }
    #endregion

    #region 保存设置

    /// <summary>
    /// 保存设置
    /// </summary>
    [RelayCommand]
    public void SaveSettings()
    {
        // 保存设置
        configuration.DefaultInterfaceIndex = SelectedInterfaceIndex; // 保存默认接口索引
        // With no interface selected, the previously stored name is left in place rather than
        // cleared.
        if (DefaultSelectedInterface is not null)
        {
            configuration.DefaultInterfaceMacAdress = DefaultSelectedInterface.Device.Name; // 保存默认接口名称
        }
        configuration.DefaultModel = SelectedModelIndex; // 保存默认工作模式
        configuration.DefaultPort = DefaultPort; // 保存默认监听端口
        configuration.AutoSetSystemProxy = AutoSetSystemProxy; // 保存启动时自动设置系统代理

        // 保存高级过滤器表达式
        AdvFilterExpression = AdvFilterExpressionToObject(FormatAdvFilterExpression(AdvFilterExpressionString));
        // Parsing from the edited text on every save lets the property, the stored configuration
        // and packet capture all share one FilterExpression instance, with defaults filled in.
        configuration.AdvFilterExpression = AdvFilterExpression;

        // 更新抓包过滤器设置
        packetCapture.ApplyFilter(configuration.AdvFilterExpression);

        // An empty API path forces the toggle off before it is copied. Because the property is
        // observable, the screen sees this change too.
        if (string.IsNullOrEmpty(ApiPath))
        {
            IsDataSourceApiEnabled = false;
        }

        configuration.IsDataSourceApiEnabled = IsDataSourceApiEnabled; // 保存是否启用API数据源
        configuration.IsHtml = IsHtml; // 保存是否解编码HTML
        configuration.IsJson = IsJson; // 保存是否解编码JSON
        configuration.ApiPath = ApiPath; // 保存API地址
        configuration.IsIncludeAllResults = IsIncludeAllResults; // 保存是否包含全部结果
        configuration.LatestResultsCount = LatestResultsCount; // 保存最新结果数量

        configuration.IsClearResults = IsClearResults; // 保存是否清空结果
        configuration.AutoClearCount = AutoClearCount; // 保存自动清空结果数量
        configuration.IsShowLatestResults = IsShowLatestResults; // 保存是否显示最新结果
        configuration.LastResulstCount = LastResulstCount; // 保存保留最后结果数量

        configuration.IsGpuAccelerationEnabled = IsGpuAccelerationEnabled; // 保存是否启用GPU加速

        configuration.SwitchPlayerOption = SwitchPlayerOption; // 保存切换播放器选项
        configuration.MinimizeToTrayOnClose = MinimizeToTrayOnClose; // 保存关闭时最小化到托盘
        configuration.ShowSnackbarMessages = ShowSnackbarMessages; // 保存是否显示消息框
        configuration.PlayerPath = PlayerPath; // 保存播放器路径
        configuration.EnableUrlDuplicateFilter = EnableUrlDuplicateFilter; // 保存允许重复的URL

        // 应用设置到抓包视图
        captureViewModel.ApplySettings(configuration);

        // 保存配置
        SettingsProvider.Save(configuration);
        // The browser view model is taken from the host's service provider instead of the
        // constructor. It receives the same configuration instance after the capture view model
        // has received it and after it has been persisted.
        HostedApplication.GetServiceProvider().GetRequiredService<BrowserViewModel>().SetSettings(configuration);

        // 关闭窗口: only the window bound to this view model (the settings window); on the
        // constructor path no window is bound to it yet, so nothing closes.
        Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.DataContext == this)?.Close();
    }
    #endregion
}
