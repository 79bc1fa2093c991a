/*
 * Converts an int to whether it equals an integer given as a string binding parameter.
 */
using System.Globalization;
using System.Windows.Data;

namespace App.Shell
{
    public sealed class IntEqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, value 2 with parameter "2" gives true, while a non-int value or an
            // unparsable parameter gives false.
            if (value is int intValue && parameter is string strValue && int.TryParse(strValue, out int intParam))
            {
                return intValue == intParam;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only true writes the parameter back; false yields Binding.DoNothing, which leaves
            // the source unchanged.
            if (value is bool boolValue && boolValue && parameter is string strValue && int.TryParse(strValue, out int intParam))
            {
                return intParam;
            }
            return Binding.DoNothing;
        }
    }
}
