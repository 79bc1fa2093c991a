/*
 * Wraps a dictionary after checking, at construction, that every key is a string and every value a
 * BaseNode, so the casts in the lookups hold. The dictionary is kept by reference, so entries
 * added to it later are not checked.
 */
using System;
using System.Collections;

internal abstract class EntryDictionary
{
	private readonly IDictionary entries;

	protected internal EntryDictionary(IDictionary source)
	{
		foreach (DictionaryEntry item in source)
		{
			if (!(item.Key is string))
			{
				throw new ArgumentException(StringTable.GetString(928579939) + typeof(string).FullName, StringTable.GetString(928579868));
			}
			if (!(item.Value is BaseNode))
			{
				throw new ArgumentException(StringTable.GetString(928579857) + typeof(BaseNode).FullName, StringTable.GetString(928580040));
			}
		}
		entries = source;
	}

	public BaseNode GetEntry(Identifier id)
	{
		// An Identifier is looked up by its Id.
		return (BaseNode)entries[id.Id];
	}

	public BaseNode GetEntry(string key)
	{
		return (BaseNode)entries[key];
	}

	public IEnumerator GetKeyEnumerator()
	{
		return entries.Keys.GetEnumerator();
	}

	public BaseNode this[Identifier id] => (BaseNode)entries[id.Id];

	public BaseNode this[string key] => (BaseNode)entries[key];

	public IEnumerable GetKeys()
	{
		return new EnumerableView(entries.Keys);
	}
}
