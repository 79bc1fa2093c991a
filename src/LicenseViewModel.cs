using CommunityToolkit.Mvvm.ComponentModel;

namespace App.Shell
{
    /// <summary>
    /// The states of the program's licence, as LicenseStatusConverter shows them.
    /// </summary>
    public enum LicenseStatus
    {
        Valid,
        Expired,
        InvalidSignature,
        HardwareMismatch,
        NotActivated,
        FilesInconsistent,
        Invalid,
        Error
    }
}

/// <summary>
/// The licence state that gates copying, opening, playing, QR codes and exports (DI singleton).
/// The program holds no licence, key or activation, so the status stays NotActivated and the
/// gated features refuse.
/// </summary>
public sealed class LicenseViewModel : ObservableObject
{
    public App.Shell.LicenseStatus LicenseStatus { get; } = App.Shell.LicenseStatus.NotActivated;
}
