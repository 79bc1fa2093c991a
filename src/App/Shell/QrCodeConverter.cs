/*
 * WPF converter that renders a bound string as a QR code image with the QRCoder library.
 * Non-string values, including null, produce null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using QRCoder;
using QRCoder.Xaml;

namespace App.Shell;

/// <summary>
/// Turns a text value into a QR code image.
/// </summary>
public sealed class QrCodeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string text = value as string;
        if (text == null)
        {
            return null;
        }
        // Uses error correction level M, and -1 lets the generator pick the QR version. The 20 on
        // the next line is the pixel size of each module.
        QRCodeData data = new QRCodeGenerator().CreateQrCode(text, QRCodeGenerator.ECCLevel.M, false, false, QRCodeGenerator.EciMode.Default, -1);
        return new XamlQRCode(data).GetGraphic(20);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
