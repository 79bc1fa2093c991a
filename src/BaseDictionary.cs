using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Read-only base. Add, Clear, Remove and the indexer setter throw NotSupportedException unless a
/// subclass overrides them. The indexer getter forwards to LookupValue.
/// </summary>
internal abstract class BaseDictionary : IDictionary, ICollection, IEnumerable
{
	public abstract bool Contains(object key);

	public abstract void CopyTo(Array array, int index);

	public abstract int Count { get; }

	public abstract IDictionaryEnumerator GetEnumerator();

	public abstract bool IsFixedSize { get; }

	public abstract bool IsSynchronized { get; }

	public abstract object SyncRoot { get; }

	public abstract ICollection Keys { get; }

	public abstract ICollection Values { get; }

	public virtual void Add(object key, object value)
	{
		throw new NotSupportedException();
	}

	public virtual void Clear()
	{
		throw new NotSupportedException();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public virtual void Remove(object key)
	{
		throw new NotSupportedException();
	}

	public virtual bool IsReadOnly => true;

	public virtual object this[object key]
	{
		get
		{
			return LookupValue(key);
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	protected abstract object LookupValue(object key);
}
