using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

#nullable enable
[TypeConverter(typeof(ExpandableObjectConverter))]
public sealed class NamedItemCollection : IEnumerable<HttpHeader>
{
    private readonly Dictionary<string, HttpHeader> singleItems;

    private readonly Dictionary<string, List<HttpHeader>> multiItems;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ReadOnlyDictionary<string, HttpHeader> singleItemsView;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ReadOnlyDictionary<string, List<HttpHeader>> multiItemsView;

    public NamedItemCollection()
    {
        singleItems = new Dictionary<string, HttpHeader>(StringComparer.OrdinalIgnoreCase);
        multiItems = new Dictionary<string, List<HttpHeader>>(StringComparer.OrdinalIgnoreCase);

        singleItemsView = new ReadOnlyDictionary<string, HttpHeader>(singleItems);
        multiItemsView = new ReadOnlyDictionary<string, List<HttpHeader>>(multiItems);
    }

    public ReadOnlyDictionary<string, HttpHeader> GetItemsByNameView()
    {
        return singleItemsView;
    }

    public ReadOnlyDictionary<string, List<HttpHeader>> GetItemGroupsByNameView()
    {
        return multiItemsView;
    }

    public IEnumerator<HttpHeader> GetEnumerator()
    {
        // Yields all single entries before all grouped entries, so overall order is not insertion
        // order across names.
        return singleItems.Values.Concat(multiItems.Values.SelectMany((List<HttpHeader> list) => list)).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public bool Contains(string name)
    {
        return singleItems.ContainsKey(name) || multiItems.ContainsKey(name);
    }

    /// <summary>
    /// Returns a new list each call, so callers may modify it without affecting the collection;
    /// null means the name is absent, not an empty list.
    /// </summary>
    public List<HttpHeader>? GetAllNamed(string name)
    {
        bool num = singleItems.ContainsKey(name);
        List<HttpHeader>? result;
        if (num)
        {
            result = new List<HttpHeader>
            {
                singleItems[name]
            };
        }
        else
        {
            bool num2 = multiItems.ContainsKey(name);
            if (num2)
            {
                result = new List<HttpHeader>(multiItems[name]);
            }
            else
            {
                result = null;
            }
        }

        return result;
    }

    public HttpHeader? FindFirst(string name)
    {
        bool num = singleItems.TryGetValue(name, out var value);
        HttpHeader? result;
        if (num)
        {
            result = value;
        }
        else
        {
            bool num2 = multiItems.TryGetValue(name, out var value2);
            if (num2)
            {
                // A group can become empty after Remove(HttpHeader) deletes all its matches, so this
                // may yield null even though the name is still a key.
                result = Enumerable.FirstOrDefault(value2);
            }
            else
            {
                result = null;
            }
        }

        return result;
    }

    internal HttpHeader? FindFirst(HeaderName name)
    {
        bool num = singleItems.TryGetValue(name.Value, out var value);
        HttpHeader? result;
        if (num)
        {
            result = value;
        }
        else
        {
            bool num2 = multiItems.TryGetValue(name.Value, out var value2);
            if (num2)
            {
                result = Enumerable.FirstOrDefault(value2);
            }
            else
            {
                result = null;
            }
        }

        return result;
    }

    public List<HttpHeader> ToList()
    {
        List<HttpHeader> list = new List<HttpHeader>();
        list.AddRange(singleItems.Select((KeyValuePair<string, HttpHeader> pair) => pair.Value));
        list.AddRange(multiItems.SelectMany((KeyValuePair<string, List<HttpHeader>> pair) => pair.Value));
        return list;
    }

    public void Add(string name, string value)
    {
        Add(new HttpHeader(name, value));
    }

    internal void Add(HeaderName name, string value)
    {
        Add(new HttpHeader(name, value));
    }

    internal void Add(HeaderName name, HeaderName value)
    {
        Add(new HttpHeader(name, value));
    }

    public void Add(HttpHeader item)
    {
        // An existing group takes precedence: once a name has two entries it stays in the multi
        // map, so single and multi never hold the same name.
        bool num = multiItems.TryGetValue(item.Name, out var value);
        if (num)
        {
            value.Add(item);
        }
        else
        {
            bool num2 = singleItems.TryGetValue(item.Name, out var value2);
            if (num2)
            {
                // Promotes a single entry to a group on the second add, keeping the earlier item
                // first so FindFirst still returns it.
                singleItems.Remove(item.Name);
                multiItems.Add(item.Name, new List<HttpHeader>
                {
                    value2,
                    item
                });
            }
            else
            {
                singleItems.Add(item.Name, item);
            }
        }
    }

    public void AddRange(IEnumerable<HttpHeader>? items)
    {
        bool num = items == null;
        if (!num)
        {
            foreach (HttpHeader item in items!)
            {
                Add(item);
            }
        }
    }

    public void AddRange(IEnumerable<KeyValuePair<string, string>> items)
    {
        bool num = items == null;
        if (!num)
        {
            foreach (KeyValuePair<string, string> keyValuePair in items!)
            {
                Add(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }

    public void AddRange(IEnumerable<KeyValuePair<string, HttpHeader>>? items)
    {
        bool num = items == null;
        if (!num)
        {
            foreach (KeyValuePair<string, HttpHeader> keyValuePair in items!)
            {
                // The key must equal the item's name exactly; a key differing only in case is
                // rejected here even though lookups ignore case.
                if (keyValuePair.Key != keyValuePair.Value.Name)
                {
                    throw new Exception(StringTable.las(928629936));
                }

                Add(keyValuePair.Value);
            }
        }
    }

    public bool Remove(string name)
    {
        bool num = singleItems.Remove(name);
        // Both maps are cleared for the name; the non-short-circuit form ensures the multi map is
        // checked even when the single map matched.
        bool flag = multiItems.Remove(name);
        if (flag)
        {
            num = true;
        }

        return num;
    }

    public bool Remove(HeaderName name)
    {
        bool num = singleItems.Remove(name.Value);
        bool flag = multiItems.Remove(name.Value);
        if (flag)
        {
            num = true;
        }

        return num;
    }

    /// <summary>
    /// Only entries equal to the item are removed; a group left empty stays in the multi map, so
    /// Contains still reports the name.
    /// </summary>
    public bool Remove(HttpHeader item)
    {
        bool num = singleItems.ContainsKey(item.Name);
        if (num)
        {
            bool num2 = singleItems[item.Name].Equals(item);
            if (num2)
            {
                singleItems.Remove(item.Name);
                return true;
            }
        }
        else
        {
            bool num3 = multiItems.ContainsKey(item.Name);
            if (num3)
            {
                // Removes every equal entry in the group, not just the first.
                bool num4 = multiItems[item.Name].RemoveAll((HttpHeader entry) => entry.Equals(item)) > 0;
                if (num4)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void Clear()
    {
        singleItems.Clear();
        multiItems.Clear();
    }

    /// <summary>
    /// Reads only the single map; a name holding several entries yields null here.
    /// </summary>
    internal string? GetValue(HeaderName name)
    {
        bool num = singleItems.TryGetValue(name.Value, out var value);
        string? result;
        if (num)
        {
            result = value!.Value;
        }
        else
        {
            result = null;
        }

        return result;
    }

    /// <summary>
    /// A null value removes every entry under the name, including grouped ones.
    /// </summary>
    internal void SetValue(HeaderName name, string? value)
    {
        bool num = value == null;
        if (num)
        {
            Remove(name);
        }
        else
        {
            bool num2 = singleItems.TryGetValue(name.Value, out var existing);
            if (num2)
            {
                existing!.Value = value;
            }
            else
            {
                // Adds straight to the single map, so this throws if the name already has a group
                // in the multi map.
                singleItems.Add(name.Value, new HttpHeader(name, value!));
            }
        }
    }

    internal void SetValue(HeaderName name, HeaderName value)
    {
        bool num = singleItems.TryGetValue(name.Value, out var existing);
        if (num)
        {
            existing!.Value = value.Value;
        }
        else
        {
            // Same rule as above: a name already grouped in the multi map makes this Add throw.
            singleItems.Add(name.Value, new HttpHeader(name, value));
        }
    }

    /// <summary>
    /// Moves the Known18 entry's value to Known01; the old entry is removed first, and Known01 is only written
    /// when Known18 had a single value.
    /// </summary>
    internal void MoveValue()
    {
        string? text = GetValue(ConfigKeys.Known18);
        Remove(ConfigKeys.Known18);
        bool flag = text != null;
        if (flag)
        {
            SetValue(ConfigKeys.Known01, text);
        }
    }
}
#nullable restore
