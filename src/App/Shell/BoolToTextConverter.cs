/*
 * Picks one of two strings, passed as a string array in the converter parameter, according to a
 * boolean binding value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Shell
{
    public sealed class BoolToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool flag)
            {
                // The parameter must be a string[] with at least two entries: index 0 for true and
                // index 1 for false. A shorter array throws IndexOutOfRangeException.
                string[] texts = parameter as string[];
                if (texts != null)
                {
                    return flag ? texts[0] : texts[1];
                }
            }
            // A non-boolean value, or a parameter that is not a string array, yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
