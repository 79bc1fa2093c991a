/*
 * Chooses a message from a boolean flag and a collection. One string is returned when the flag is
 * false or the binding count is not two. A second string is returned when the flag is true but the
 * collection is empty, and an empty string otherwise.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace App.Shell
{
    public sealed class EmptyMessageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 2)
            {
                return StringTable.las(928535686);
            }
            bool flag = values[0] is bool value && value;
            IEnumerable collection = values[1] as IEnumerable;
            bool hasItems = false;
            if (collection != null)
            {
                // One MoveNext decides emptiness, and a null or non-enumerable value counts as
                // empty. Example: flag true with [] returns the second message, while flag false
                // with [a] returns the first.
                hasItems = collection.GetEnumerator().MoveNext();
            }
            if (!flag)
            {
                return StringTable.las(928535686);
            }
            if (!hasItems)
            {
                return StringTable.las(928535725);
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
