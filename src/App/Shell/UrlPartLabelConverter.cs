/*
 * WPF binding converters that turn view-model values into display values. One picks a rule-field
 * label from a field and an ignore-case flag. Another picks one of two strings from a bool. The
 * third trims a page-item collection to its first ten entries. All are one-way, because
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace App.Shell
{
    // 使用 MultiValueConverter 來比較多個屬性
    public sealed partial class UrlPartLabelConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter needs at least two bound values, and the first must be a RuleField.
            // Any other input yields an empty label.
            if (values.Length < 2 || !(values[0] is RuleField ruleField))
            {
                return string.Empty;
            }
            var isIgnoreCase = false;
            // A second value that is not a bool, such as null, leaves the flag false, so the
            // case-sensitive label is used.
            if (values[1] is bool ignore)
            {
                isIgnoreCase = ignore;
            }
            // Each known field maps to a pair of StringTable entries: the first is for ignore-case
            // and the second for case-sensitive. Fields not listed fall to the empty default.
            switch (ruleField)
            {
                case RuleField.Host:
                    return isIgnoreCase
                        ? StringTable.las(928535099)
                        : StringTable.las(928535134);
                case RuleField.ContentType:
                    return isIgnoreCase
                        ? StringTable.las(928534873)
                        : StringTable.las(928535288);
                case RuleField.Path:
                    return isIgnoreCase
                        ? StringTable.las(928534921)
                        : StringTable.las(928534826);
                case RuleField.UrlKeywords:
                    return isIgnoreCase
                        ? StringTable.las(928534591)
                        : StringTable.las(928534618);
                case RuleField.Protocol:
                    return isIgnoreCase
                        ? StringTable.las(928534713)
                        : StringTable.las(928534776);
                default:
                    return string.Empty;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public sealed partial class BoolToStringArrayConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                bool isCaseSensitive = (bool)value;
                // The parameter must be a string array with at least two entries. Index 0 is
                // returned for true and index 1 for false, so a one-entry array with false throws
                // IndexOutOfRangeException.
                var parameterList = parameter as string[];
                if (null != parameterList)
                {
                    if (isCaseSensitive)
                    {
                        return parameterList[0];
                    }
                    else
                    {
                        return parameterList[1];
                    }
                }
            }
            // A non-bool value, or a parameter that is not a string array, gives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public sealed partial class FirstTenItemsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ObservableCollection<PageItem>? dataList = value as ObservableCollection<PageItem>;
            if (null != dataList)
            {
                // The result is a new collection holding at most ten items, so 25 items yield 10
                // and 4 yield 4.
                return new ObservableCollection<PageItem>(dataList.Take(10));
            }
            else
            {
                // Any other value, including null, passes through unchanged.
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
