/*
 * A converter that turns a LicenseStatus value into a display message; several statuses share the
 * same message, and non-LicenseStatus values give an empty string.
 */
using System.Windows.Data;
using System.Globalization;

namespace Filtering {
public sealed partial class LicenseStatusMessageConverter : IValueConverter {
    public object? Convert(object? value, Type targetType,object? parameter, CultureInfo culture){
        if (value is LicenseStatus status){
            // HardwareMismatch, FilesInconsistent and Invalid show the same text as
            // InvalidSignature, and any value not listed falls to the final arm.
            return status switch{
                LicenseStatus.Valid => "✅ 程序完整且未被篡改",
                LicenseStatus.Expired => "⚠ 证书已过期",
                LicenseStatus.InvalidSignature => "❌ 数字签名无效（可能被篡改）",
                LicenseStatus.HardwareMismatch => "❌ 数字签名无效（可能被篡改）",
                LicenseStatus.NotActivated => "❌ 程序未激活",
                LicenseStatus.FilesInconsistent => "❌ 数字签名无效（可能被篡改）",
                LicenseStatus.Invalid => "❌ 数字签名无效（可能被篡改）",
                LicenseStatus.Error => "❓ 无法检查完整性",
                _ => "❓ 未知状态"
            };
        }
        return "";
    }
}
}
