/*
 * Negates a boolean binding value and passes any other value, including null, through unchanged.
 * Reverse conversion throws, so bindings using this converter must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Shell
{
    public sealed class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool flag)
            {
                return !flag;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
