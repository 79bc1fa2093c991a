/*
 * Binding converter that yields true only for a non-empty string and never writes back to the
 * source.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Shell
{
    public sealed class EmptyToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast turns non-strings into null, so an int 5 gives false, like null or "".
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
