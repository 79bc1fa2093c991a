using System.Collections;

internal sealed class FilterCollection : FilterBase
{
	private ICollection items;

	internal FilterCollection(ICollection col)
	{
		items = ListFactory.whm(col);
	}

	/// <summary>
	/// A null filter returns a copy of all items; otherwise only items the filter accepts, in their
	/// original order.
	/// </summary>
	public ICollection Filter(FormatInfo filter)
	{
		if (filter == null)
		{
			return ListFactory.whm(items);
		}
		IList list = ListFactory.whm();
		foreach (object item in items)
		{
			if (filter.__nc6102ae3b1ffd2944da537fe(item))
			{
				list.Add(item);
			}
		}
		return list;
	}
}
