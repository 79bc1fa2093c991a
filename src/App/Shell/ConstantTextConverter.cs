/*
 * Binding converter that returns one fixed caption for any bound value and never writes back to
 * the source.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Shell
{
    public sealed class ConstantTextConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "Stop Server";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing makes WPF skip the source update.
            return Binding.DoNothing;
        }
    }
}
