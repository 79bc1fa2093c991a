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
        List<HttpHeader>? result;
        if (singleItems.ContainsKey(name))
        {
            result = new List<HttpHeader>
            {
                singleItems[name]
            };
        }
        else
        {
            if (multiItems.ContainsKey(name))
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
        HttpHeader? result;
        if (singleItems.TryGetValue(name, out var value))
        {
            result = value;
        }
        else
        {
            if (multiItems.TryGetValue(name, out var value2))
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
        HttpHeader? result;
        if (singleItems.TryGetValue(name.Value, out var value))
        {
            result = value;
        }
        else
        {
            if (multiItems.TryGetValue(name.Value, out var value2))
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
        if (multiItems.TryGetValue(item.Name, out var value))
        {
            value.Add(item);
        }
        else
        {
            if (singleItems.TryGetValue(item.Name, out var value2))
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
        if (items != null)
        {
            foreach (HttpHeader item in items!)
            {
                Add(item);
            }
        }
    }

    public void AddRange(IEnumerable<KeyValuePair<string, string>> items)
    {
        if (items != null)
        {
            foreach (KeyValuePair<string, string> keyValuePair in items!)
            {
                Add(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }

    public void AddRange(IEnumerable<KeyValuePair<string, HttpHeader>>? items)
    {
        if (items != null)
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
        bool removed = singleItems.Remove(name);
        // Both maps are cleared for the name; the non-short-circuit form ensures the multi map is
        // checked even when the single map matched.
        if (multiItems.Remove(name))
        {
            removed = true;
        }

        return removed;
    }

    public bool Remove(HeaderName name)
    {
        bool removed = singleItems.Remove(name.Value);
        if (multiItems.Remove(name.Value))
        {
            removed = true;
        }

        return removed;
    }

    /// <summary>
    /// Only entries equal to the item are removed; a group left empty stays in the multi map, so
    /// Contains still reports the name.
    /// </summary>
    public bool Remove(HttpHeader item)
    {
        if (singleItems.ContainsKey(item.Name))
        {
            if (singleItems[item.Name].Equals(item))
            {
                singleItems.Remove(item.Name);
                return true;
            }
        }
        else
        {
            if (multiItems.ContainsKey(item.Name))
            {
                // Removes every equal entry in the group, not just the first.
                if (multiItems[item.Name].RemoveAll((HttpHeader entry) => entry.Equals(item)) > 0)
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
        string? result;
        if (singleItems.TryGetValue(name.Value, out var value))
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
        if (value == null)
        {
            Remove(name);
        }
        else
        {
            if (singleItems.TryGetValue(name.Value, out var existing))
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
        if (singleItems.TryGetValue(name.Value, out var existing))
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
        string? value = GetValue(ConfigKeys.Known18);
        Remove(ConfigKeys.Known18);
        if (value != null)
        {
            SetValue(ConfigKeys.Known01, value);
        }
    }
}
#nullable restore
