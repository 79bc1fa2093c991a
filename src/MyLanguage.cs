namespace CrazyURL.Services;

/// <summary>
/// The Android proxy window's texts (ProxySetupViewModel, AndroidProxy), each from LanguageService
/// under its own name.
/// </summary>
public static class MyLanguage
{
    public static string QrCodeServerSmart => LanguageService.GetString(nameof(QrCodeServerSmart));

    public static string QrCodeServerLocalHost => LanguageService.GetString(nameof(QrCodeServerLocalHost));

    public static string QrCodeServerLan => LanguageService.GetString(nameof(QrCodeServerLan));

    public static string QrCodeSmart => LanguageService.GetString(nameof(QrCodeSmart));

    public static string QrCodeLocalhost => LanguageService.GetString(nameof(QrCodeLocalhost));

    public static string QrCodeLAN => LanguageService.GetString(nameof(QrCodeLAN));

    public static string QrCodeProxyNotRunning => LanguageService.GetString(nameof(QrCodeProxyNotRunning));

    public static string QrCodeNoRootCert => LanguageService.GetString(nameof(QrCodeNoRootCert));

    public static string QrErrorLoadingNetworkInterfaces => LanguageService.GetString(nameof(QrErrorLoadingNetworkInterfaces));

    public static string WiFi => LanguageService.GetString(nameof(WiFi));

    public static string LAN => LanguageService.GetString(nameof(LAN));

    public static string USB => LanguageService.GetString(nameof(USB));

    public static string Ready => LanguageService.GetString(nameof(Ready));

    public static string RefreshingDevices => LanguageService.GetString(nameof(RefreshingDevices));

    public static string ErrorRefreshingDevices => LanguageService.GetString(nameof(ErrorRefreshingDevices));

    public static string RefreshedSuccessfuly => LanguageService.GetString(nameof(RefreshedSuccessfuly));

    public static string InstallingCertificate => LanguageService.GetString(nameof(InstallingCertificate));

    public static string InstalledSuccessfuly => LanguageService.GetString(nameof(InstalledSuccessfuly));

    public static string InstallationError => LanguageService.GetString(nameof(InstallationError));

    public static string ConnectingToDevice => LanguageService.GetString(nameof(ConnectingToDevice));

    public static string ConnectedSuccessfuly => LanguageService.GetString(nameof(ConnectedSuccessfuly));

    public static string ConnectionFail => LanguageService.GetString(nameof(ConnectionFail));

    public static string NotConnected => LanguageService.GetString(nameof(NotConnected));

    public static string MessageCertExists => LanguageService.GetString(nameof(MessageCertExists));

    public static string ErrorLoading => LanguageService.GetString(nameof(ErrorLoading));

    public static string ExportErrorTitle => LanguageService.GetString(nameof(ExportErrorTitle));

    public static string ErrorSaving => LanguageService.GetString(nameof(ErrorSaving));

    public static string FErrorLoadingADB => LanguageService.GetString(nameof(FErrorLoadingADB));

    public static string FtLoadingADB => LanguageService.GetString(nameof(FtLoadingADB));
}
