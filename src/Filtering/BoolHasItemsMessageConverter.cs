/*
 * A multi-binding converter that turns a bool flag plus an item collection into a status label:
 * empty when the flag is off, otherwise one of two labels depending on whether the collection has
 * items.
 */
using System.Collections;
using System.Windows.Data;
using System.Globalization;

namespace Filtering {
public sealed partial class BoolHasItemsMessageConverter : IMultiValueConverter {
    public object Convert(object?[] values, Type targetType,
        object? parameter, CultureInfo culture){
        // tag,status
        if(values.Length < 2){
            // With fewer than two bound values there is nothing to decide, so no label is shown.
            return string.Empty;
        }
        bool isActive;
        if(values[0] is bool boolValue){
            isActive = boolValue;
        }else{
            // A null or non-bool first value counts as inactive, which always yields the empty
            // label.
            isActive = false;
        }
        IEnumerable? items = values[1] as IEnumerable;
        // Only the first MoveNext is needed to know if anything exists, so large collections are
        // not walked in full; a null or non-enumerable value counts as empty.
        var hasItems = false; if(items !=null){hasItems = items.GetEnumerator().MoveNext();}
        if (isActive){
            if(hasItems){
                return "添补";
            }else{
                return "确认";
            }
        }else{
            return string.Empty;
        }
    }
}
}
