/*
 * Combines a boolean flag and a collection into a visibility. The element is collapsed only when
 * the flag is true and the collection has at least one item; otherwise it is visible.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Shell
{
    public sealed class CollectionVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any binding count other than two falls back to Visible.
            if (values.Length != 2)
            {
                return Visibility.Visible;
            }
            bool flag = values[0] is bool value && value;
            IEnumerable collection = values[1] as IEnumerable;
            bool hasItems = false;
            if (collection != null)
            {
                // A single MoveNext tests for emptiness without walking the whole collection. A
                // null or non-enumerable value counts as empty. Example: flag true with [a] gives
                // Collapsed, while flag true with [] gives Visible.
                hasItems = collection.GetEnumerator().MoveNext();
            }
            if (!flag || !hasItems)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
