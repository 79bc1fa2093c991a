namespace CrazyURL.Helpers;

/// <summary>
/// Host names of this computer as a phone reaches it through adb reverse (ProxySetupViewModel,
/// AndroidProxy).
/// </summary>
public static class Constants
{
    public const string LocalHostAddress = "127.0.0.1";

    public const string Localhost = "localhost";
}
