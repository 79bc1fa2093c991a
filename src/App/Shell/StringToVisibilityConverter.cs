/*
 * Shows an element only when the bound value's text equals the converter parameter's text.
 * ToString results are compared ordinally and case-sensitively, and null on either side collapses
 * the element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Shell
{
    public sealed class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return Visibility.Collapsed;
            }
            string text = value.ToString();
            string expected = parameter.ToString();
            // Example: a value whose ToString gives "Foo" with parameter "Foo" is Visible, but
            // with parameter "foo" it is Collapsed.
            return text == expected ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
