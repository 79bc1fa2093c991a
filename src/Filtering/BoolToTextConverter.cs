/*
 * Same selection rule as BoolToStringArrayConverter: a string[] parameter gives element 0 for true
 * and element 1 for false, otherwise null.
 */
using System.Windows.Data;
using System.Globalization;

namespace Filtering {
public sealed partial class BoolToTextConverter : IValueConverter {
    public object? Convert(object? value, Type? targetType,
        object? parameter, CultureInfo? culture){
        if (value is bool flag){
            string[]? texts = parameter as string[];
            if (!flag && texts != null){
                return texts[1];
            }else if (flag && texts != null){
                return texts[0];
            }
        }
        // Reached for non-bool values or when the parameter is not a string[].
        return null;
    }
}
}
