/*
 * A converter that picks one of two strings from a string[] converter parameter: index 0 for true,
 * index 1 for false, and null for non-bool values or a missing array.
 */
using System.Windows.Data;
using System.Globalization;

namespace Filtering {
public sealed partial class BoolToStringArrayConverter : IValueConverter {
    public object? Convert(object? value, Type? targetType,
        object? parameter, CultureInfo? culture){
        if (value is bool flag){
            string[]? texts = parameter as string[];
            // When the value is false the array needs at least two entries; for example true with
            // {"On","Off"} gives "On" and false gives "Off".
            if (!flag && texts != null){
                return texts[1];
            }else if (flag && texts != null){
                return texts[0];
            }
        }
        return null;
    }
}
}
