/*
 * Turns a boolean binding value into one of two text labels read from the string table.
 * ConvertBack throws, so bindings using this converter must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Shell
{
    public sealed class BoolToLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool flag)
            {
                if (!flag)
                {
                    return StringTable.las(928535788);
                }
                return StringTable.las(928535801);
            }
            // Any non-boolean value, including null, gets the same label as false.
            return StringTable.las(928535788);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
