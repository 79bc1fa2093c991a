using System;
using System.Collections;

/// <summary>
/// Holds an owner value with the item list passed in; the list is stored as given, not copied.
/// </summary>
internal sealed class ClassOwner : ClassBase
{
	private readonly dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd owner;

	private readonly IList items;

	[Obsolete]
	public ClassOwner(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd left, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd right, int number, ArrayList list, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd ownerValue)
		: base(true, left, right, number)
	{
		items = list;
		owner = ownerValue;
	}

	public ClassOwner(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd left, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd right, int number, IList list, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd ownerValue)
		: base(true, left, right, number)
	{
		items = list;
		owner = ownerValue;
	}

	public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd GetOwner()
	{
		return owner;
	}

	/// <summary>
	/// Returns a new ArrayList, so changes to it do not reach the stored list, unlike GetItems.
	/// </summary>
	public ArrayList CopyItems()
	{
		return new ArrayList(items);
	}

	/// <summary>
	/// Returns the stored list itself; changes made through it are shared.
	/// </summary>
	public IList GetItems()
	{
		return items;
	}
}
