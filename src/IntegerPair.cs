using System;

internal sealed class IntegerPair : BaseNode
{
	internal IntegerValue first;

	internal IntegerValue second;

	public IntegerPair(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd r, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd s)
	{
		first = new IntegerValue(r);
		second = new IntegerValue(s);
	}

	/// <summary>
	/// The sequence must hold exactly two elements, else ArgumentException; element 0 becomes
	/// first, element 1 second.
	/// </summary>
	public IntegerPair(ArrayValue seq)
	{
		if (seq.__nd65f186a27e95efe31bf52f7() != 2)
		{
			throw new ArgumentException(StringTable.las(928737091), StringTable.las(928756802));
		}
		first = IntegerValue.plk(seq[0]);
		second = IntegerValue.plk(seq[1]);
	}

	public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd GetFirst()
	{
		return first.pll();
	}

	public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd GetSecond()
	{
		return second.pll();
	}

	/// <summary>
	/// Encodes the pair as a two-element node in first, second order.
	/// </summary>
	public override Asn1Object ToAsn1Object()
	{
		return new BufferAdapter(new BaseNode[2] { first, second });
	}
}
