/*
 * Builds toggle-style menu items for policy groups, with one item per group. Each header shows the
 * group name with a state text, and the icon is chosen by whether the group is enabled. All items
 * share one command whose parameter is the group name, and every item stays enabled whatever the
 * group's state. Missing groups or command give an empty list, and an empty group list gives one
 * disabled placeholder item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;

namespace App.Shell
{
    public sealed class PolicyGroupToggleMenuItemsConverter : IMultiValueConverter
    {
        /// <summary>
        /// Tries application resources first, then loads the dictionary from its URI. Any
        /// exception, such as an unresolvable URI, is swallowed and null is returned, which leaves
        /// items with the default style.
        /// </summary>
        private Style FindMenuItemStyle()
        {
            try
            {
                Style style = Application.Current?.TryFindResource(StringTable.las(928535300)) as Style;
                if (style != null)
                {
                    return style;
                }
                Style dictionaryStyle = new ResourceDictionary { Source = new Uri(StringTable.las(928535335)) }[StringTable.las(928535300)] as Style;
                if (dictionaryStyle != null)
                {
                    return dictionaryStyle;
                }
            }
            catch
            {
            }
            return null;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            ObservableCollection<PolicyGroup> groups = null;
            ICommand command = null;
            // Expects values ordered as [groups, command]; any extra values are ignored.
            if (values.Length >= 2)
            {
                groups = values[0] as ObservableCollection<PolicyGroup>;
                if (groups != null)
                {
                    command = values[1] as ICommand;
                }
            }
            if (groups == null || command == null)
            {
                return new List<MenuItem>();
            }

            Style style = FindMenuItemStyle();
            List<MenuItem> items = new List<MenuItem>();
            if (groups.Count == 0)
            {
                MenuItem emptyItem = new MenuItem
                {
                    Header = StringTable.las(928535426),
                    IsEnabled = false,
                    Style = style
                };
                items.Add(emptyItem);
                return items;
            }

            foreach (PolicyGroup group in groups)
            {
                MenuItem item = new MenuItem
                {
                    Header = group.Name + StringTable.las(928599835) + (group.IsEnabled ? StringTable.las(928535115) : StringTable.las(928535480)) + StringTable.las(928724049),
                    Command = command,
                    CommandParameter = group.Name,
                    Style = style,
                    Icon = new PackIcon
                    {
                        Kind = group.IsEnabled ? (PackIconKind)1669 : (PackIconKind)1666,
                        Width = 16d,
                        Height = 16d
                    }
                };
                items.Add(item);
            }
            return items;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
