/*
 * Builds a filtered list of entries: CreateEntry opens a working entry, Select attaches a
 * predicate to it, and the entry joins the list only when flushed by FlushWorkingEntry, Finish or
 * Enumerate.
 */
using System;
using System.Collections;
using System.Collections.Generic;

internal sealed class EntryBuilder : bdk, ITyped, dnu, IFilterSource, bqd, bhy, ctd
{
	private readonly List<IEntry2> entries;

	private IEntry2 workingEntry;

	private readonly RequestContext context;

	public EntryBuilder(RequestContext baseAttribute)
	{
		context = baseAttribute;
		entries = new List<IEntry2>();
	}

	public IEntry2 CreateEntry()
	{
		// Calling this again before a flush replaces the unflushed entry, which is then never
		// added.
		workingEntry = new diy();
		return workingEntry;
	}

	public void FlushWorkingEntry()
	{
		if (workingEntry != null)
		{
			entries.Add(workingEntry);
			workingEntry = null;
		}
	}

	public bqd Select(Predicate<RequestContext> predicate)
	{
		// Needs a CreateEntry since the last flush, or workingEntry is null here.
		workingEntry.__n76d4813501b7de88277eeaad(predicate);
		return this;
	}

	public bdk Finish()
	{
		FlushWorkingEntry();
		return this;
	}

	Type ITyped.__nb3cda20794f87edda57b537b()
	{
		return GetType();
	}

	public IEnumerable<IItem> Enumerate()
	{
		FlushWorkingEntry();
		foreach (IEntry2 entry in entries)
		{
			// An entry is skipped when its optional predicate rejects the context or when its
			// second delegate returns true.
			if ((entry.__n264acbd99fb937cbee9474b9() != null && !entry.__n264acbd99fb937cbee9474b9().Invoke(context)) || entry.__nf7d7b2d2d4acb5558f974d5a().Invoke(context))
			{
				continue;
			}
			IItem item = entry.__ndd8eece25f5dbc3a718ce85a();
			if (item == null)
			{
				// A null item is replaced by a placeholder rather than skipped.
				axj placeholder = new axj();
				placeholder.__n4e2fe7145c3cfde55dc8f2f1(StringTable.GetString(928635702));
				item = placeholder;
			}
			yield return item;
		}
	}
}
