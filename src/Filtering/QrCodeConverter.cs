/*
 * A converter that turns a bound string into a XAML QR code graphic, giving null for anything that
 * is not a string.
 */
using QRCoder;
using QRCoder.Xaml;
using System.Globalization;
using System.Windows.Data;
namespace Filtering;
public sealed partial class QrCodeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType,
        object? parameter, CultureInfo culture)
    {
        if (value is not string text)
        {
            // Non-string values, including null, make no QR code, so the bound target shows
            // nothing.
            return null;
        }

        // 创建QR码生成器
        var qrGenerator = new QRCodeGenerator();

        // 把str编码成QR码数据
        var qrCodeData = qrGenerator.CreateQrCode(
            text,                       // 要显示的文字
            QRCodeGenerator.ECCLevel.M, // 错误纠正级别（M = 15% damage correction）
            false,
            false,
            QRCodeGenerator.EciMode.Default
        );


        // 创建 QRCode 对象（从 Data）
        var qrCode = new XamlQRCode(qrCodeData);

        // 输出像素图（20px 每个模块）
        return qrCode.GetGraphic(20);

    }
}
