/*
 * Builds context-menu items from an observable list of policy groups and attaches one shared
 * command to each item. The item style is looked up first in application resources and then in a
 * resource dictionary loaded from a URI. Each group becomes one item whose command parameter is
 * the group's name. Disabled groups get a header suffix and a different icon, and they cannot be
 * clicked. An empty group list produces one disabled placeholder item, and missing inputs produce
 * an empty list.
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
    public sealed class CommandMenuItemsConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns null when neither lookup finds the style or a lookup throws, for example when
        /// the dictionary URI cannot be loaded. The items then fall back to the default menu-item
        /// style.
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
            // Values must arrive ordered as [groups, command]. The command is read only after the
            // groups cast succeeds.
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
                // An empty list is returned instead of null, so the binding target still receives
                // an enumerable.
                return new List<MenuItem>();
            }

            // The style is resolved on every conversion. When application resources lack it, a new
            // resource dictionary is loaded each time the bound values change.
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

            // New MenuItem and icon objects are created on every conversion. A WPF element can
            // have only one parent, so these objects must not be shared between menus.
            foreach (PolicyGroup group in groups)
            {
                MenuItem item = new MenuItem
                {
                    Header = group.Name,
                    Command = command,
                    CommandParameter = group.Name,
                    Style = style,
                    Icon = new PackIcon
                    {
                        Kind = (PackIconKind)3191,
                        Width = 16d,
                        Height = 16d
                    },
                    IsEnabled = group.IsEnabled
                };
                // Example: a disabled group named X gets header X plus the suffix string and the
                // alternate icon. Its IsEnabled is false, so the command cannot run for it.
                if (!group.IsEnabled)
                {
                    item.Header = group.Name + StringTable.las(928535467);
                    item.Icon = new PackIcon
                    {
                        Kind = (PackIconKind)3184,
                        Width = 16d,
                        Height = 16d
                    };
                }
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
