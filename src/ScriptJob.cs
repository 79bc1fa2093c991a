using System;

internal sealed class ScriptJob
{
    private readonly string _name;
    private readonly ScriptItem _primaryItem;
    private readonly ScriptItem[] _items;

    public ScriptJob(string name, ScriptItem primaryItem, ScriptItem[] items)
    {
        Guard.NotNull(name, StringTable.GetString(928691088));
        Guard.NotNull(primaryItem, StringTable.GetString(928686745));
        Guard.NotNull(items, StringTable.GetString(928686737));
        _name = name;
        _primaryItem = primaryItem;
        // The array is copied here and again in GetItems, so callers cannot change the job's list;
        // the items themselves are shared.
        _items = new ScriptItem[items.Length];
        items.CopyTo(_items, 0);
    }

    public string GetName()
    {
        return _name;
    }

    public ScriptItem GetPrimaryItem()
    {
        return _primaryItem;
    }

    public ScriptItem[] GetItems()
    {
        ScriptItem[] copy = new ScriptItem[_items.Length];
        Array.Copy(_items, copy, _items.Length);
        return copy;
    }
}
