/*
 * WPF one-way value converter that maps each license status to a string-table text for display.
 * Any bound value that is not a license status yields a separate fallback text, and converting
 * back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Shell;

/// <summary>
/// Turns a license status into its display text.
/// </summary>
public sealed class LicenseStatusConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is LicenseStatus)
        {
            // Four failure statuses (invalid signature, hardware mismatch, inconsistent files and
            // invalid) share one text, so the display does not tell them apart.
            switch ((LicenseStatus)value)
            {
                case LicenseStatus.Valid:
                    return StringTable.GetString(928535736);
                case LicenseStatus.Expired:
                    return StringTable.GetString(928535371);
                case LicenseStatus.InvalidSignature:
                    return StringTable.GetString(928535390);
                case LicenseStatus.HardwareMismatch:
                    return StringTable.GetString(928535390);
                case LicenseStatus.NotActivated:
                    return StringTable.GetString(928535405);
                case LicenseStatus.FilesInconsistent:
                    return StringTable.GetString(928535390);
                case LicenseStatus.Invalid:
                    return StringTable.GetString(928535390);
                case LicenseStatus.Error:
                    return StringTable.GetString(928535566);
            }
            // Reached for a status value not listed above, such as a number cast to the enum.
            return StringTable.GetString(928535392);
        }
        // Null or any other non-status value gets its own text rather than an exception.
        return StringTable.GetString(928535409);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only one-way bindings work with this converter; a two-way binding throws here.
        throw new NotSupportedException();
    }
}
