/*
 * A converter that ties an int property to a group of options by comparing it with each option's
 * string parameter, and writes that parameter's number back when an option is checked.
 */
using System.Windows.Data;
using System.Globalization;

namespace Filtering {
public sealed class IntEqualsStringConverter : IValueConverter {
    public object? Convert(object? value, Type? targetType,
        object? parameter, CultureInfo? culture){
        if (value is int number){
            // For example value 2 with parameter "2" gives true; a parameter that does not parse
            // as an int always gives false.
            if (parameter is string text && int.TryParse(text, out var expected)){
                return number == expected;
            }
        }
        return false;
    }
    public object ConvertBack(object? value, Type? targetType,
        object? parameter, CultureInfo? culture){
        if (value is bool isChecked && isChecked) {
            if(parameter is string text && int.TryParse(text, out var expected)){
                return expected;
            }
        }
        // Unchecked options return DoNothing, so an option being cleared does not overwrite the
        // value that the newly checked option just set.
        return Binding.DoNothing;
    }
}
}
