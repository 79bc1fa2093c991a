/// <summary>
/// Holds the application's user preferences as plain mutable values. Every public property reads or
/// writes exactly one private field, with no validation, range check or change notification. The
/// constructor has no body, so the starting values come from the field initializers. Fields without
/// an initializer start at false, zero, null or the type's default. Code that loads or edits
/// settings has to do its own checking, such as keeping a port or count in range.
/// </summary>
public sealed class AppSettings {
    private bool themeMode;
    private int defaultModel;
    private int autoClearCount;
    private bool isAutoDownloadEnabled;
    private ProxyMode autoDownloadMode;
    private bool isGpuAccelerationEnabled;
    private bool isClearResults;
    private bool isShowLatestResults;
    private int lastResultsCount;
    private FilterExpression advFilterExpression;
    private FilterExpression browserAdvFilterExpression;
    private bool isDataSourceApiEnabled;
    private bool isHtml;
    private bool isJson;
    private bool isIncludeAllResults;
    private int latestResultsCount;
    private int doubleClickOption;
    private int switchPlayerOption;
    private string playerPath;
    private bool minimizeToTrayOnClose;
    private bool enableUrlDuplicateFilter;
    /// <summary>
    /// The initial color is looked up in the shared string table rather than written as a literal,
    /// and the value it returns is not checked here.
    /// </summary>
    private string themeColor = StringTable.GetString(928532802);
    /// <summary>
    /// On by default. Apart from showSnackbarMessages, every other boolean field here starts false.
    /// </summary>
    private bool autoSetSystemProxy = true;
    /// <summary>
    /// Starts at -1, which is not a valid zero-based index, so any reader that indexes a collection
    /// with it must handle the negative value first.
    /// </summary>
    private int defaultInterfaceIndex = -1;
    /// <summary>
    /// Starts as an empty string rather than null; it is exposed as DefaultInterfaceMacAdress.
    /// </summary>
    private string defaultInterfaceMacAddress = string.Empty;
    /// <summary>
    /// Port 8000 is used until the setter stores another value, and the setter accepts any int,
    /// including 0, negatives or values above 65535.
    /// </summary>
    private int defaultPort = 8000;
    /// <summary>
    /// Width starts at 200; like every setter here, RightContentWidth stores any double, including
    /// negative values or NaN.
    /// </summary>
    private double rightContentWidth = 200d;
    /// <summary>
    /// apiPath starts empty, whereas playerPath has no initializer and starts null, so readers of
    /// the two must handle different unset values.
    /// </summary>
    private string apiPath = string.Empty;
    private bool showSnackbarMessages = true;
    public AppSettings() {
    }
    public string ThemeColor {
        get {
            return themeColor;
        }
        set {
            themeColor = value;
        }
    }
    public bool ThemeMode {
        get {
            return themeMode;
        }
        set {
            themeMode = value;
        }
    }
    public bool AutoSetSystemProxy {
        get {
            return autoSetSystemProxy;
        }
        set {
            autoSetSystemProxy = value;
        }
    }
    public int DefaultInterfaceIndex {
        get {
            return defaultInterfaceIndex;
        }
        set {
            defaultInterfaceIndex = value;
        }
    }
    /// <summary>
    /// Setting DefaultInterfaceMacAdress leaves DefaultInterfaceIndex unchanged, and the reverse is
    /// also true, so the two can disagree.
    /// </summary>
    public string DefaultInterfaceMacAdress {
        get {
            return defaultInterfaceMacAddress;
        }
        set {
            defaultInterfaceMacAddress = value;
        }
    }
    public int DefaultModel {
        get {
            return defaultModel;
        }
        set {
            defaultModel = value;
        }
    }
    public int DefaultPort {
        get {
            return defaultPort;
        }
        set {
            defaultPort = value;
        }
    }
    public int AutoClearCount {
        get {
            return autoClearCount;
        }
        set {
            autoClearCount = value;
        }
    }
    public bool IsAutoDownloadEnabled {
        get {
            return isAutoDownloadEnabled;
        }
        set {
            isAutoDownloadEnabled = value;
        }
    }
    public ProxyMode AutoDownloadMode {
        get {
            return autoDownloadMode;
        }
        set {
            autoDownloadMode = value;
        }
    }
    public bool IsGpuAccelerationEnabled {
        get {
            return isGpuAccelerationEnabled;
        }
        set {
            isGpuAccelerationEnabled = value;
        }
    }
    public double RightContentWidth {
        get {
            return rightContentWidth;
        }
        set {
            rightContentWidth = value;
        }
    }
    public bool IsClearResults {
        get {
            return isClearResults;
        }
        set {
            isClearResults = value;
        }
    }
    public bool IsShowLatestResults {
        get {
            return isShowLatestResults;
        }
        set {
            isShowLatestResults = value;
        }
    }
    /// <summary>
    /// LastResulstCount is backed by lastResultsCount, which is a separate field from
    /// latestResultsCount behind LatestResultsCount; setting one leaves the other unchanged.
    /// </summary>
    public int LastResulstCount {
        get {
            return lastResultsCount;
        }
        set {
            lastResultsCount = value;
        }
    }
    /// <summary>
    /// AdvFilterExpression and BrowserAdvFilterExpression are independent fields with no
    /// initializer, so each starts at the type's default until it is assigned.
    /// </summary>
    public FilterExpression AdvFilterExpression {
        get {
            return advFilterExpression;
        }
        set {
            advFilterExpression = value;
        }
    }
    public FilterExpression BrowserAdvFilterExpression {
        get {
            return browserAdvFilterExpression;
        }
        set {
            browserAdvFilterExpression = value;
        }
    }
    public bool IsDataSourceApiEnabled {
        get {
            return isDataSourceApiEnabled;
        }
        set {
            isDataSourceApiEnabled = value;
        }
    }
    /// <summary>
    /// IsHtml and IsJson are separate flags, and nothing here prevents both from being true or both
    /// from being false.
    /// </summary>
    public bool IsHtml {
        get {
            return isHtml;
        }
        set {
            isHtml = value;
        }
    }
    public bool IsJson {
        get {
            return isJson;
        }
        set {
            isJson = value;
        }
    }
    public string ApiPath {
        get {
            return apiPath;
        }
        set {
            apiPath = value;
        }
    }
    public bool IsIncludeAllResults {
        get {
            return isIncludeAllResults;
        }
        set {
            isIncludeAllResults = value;
        }
    }
    public int LatestResultsCount {
        get {
            return latestResultsCount;
        }
        set {
            latestResultsCount = value;
        }
    }
    public int DoubleClickOption {
        get {
            return doubleClickOption;
        }
        set {
            doubleClickOption = value;
        }
    }
    public int SwitchPlayerOption {
        get {
            return switchPlayerOption;
        }
        set {
            switchPlayerOption = value;
        }
    }
    public string PlayerPath {
        get {
            return playerPath;
        }
        set {
            playerPath = value;
        }
    }
    public bool MinimizeToTrayOnClose {
        get {
            return minimizeToTrayOnClose;
        }
        set {
            minimizeToTrayOnClose = value;
        }
    }
    public bool ShowSnackbarMessages {
        get {
            return showSnackbarMessages;
        }
        set {
            showSnackbarMessages = value;
        }
    }
    public bool EnableUrlDuplicateFilter {
        get {
            return enableUrlDuplicateFilter;
        }
        set {
            enableUrlDuplicateFilter = value;
        }
    }
}
