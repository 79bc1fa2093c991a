using System;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities;

/// <summary>
/// Static fields initialize in declaration order. Each hex string, and Unit, must stay above the
/// field that passes it to Create, or Create receives null.
/// </summary>
internal sealed class NamedCurves
{
	private static readonly dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd Unit = dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajaf;

	private static readonly string PrimaryHex = StringTable.GetString(928671269);

	public static readonly dhz Primary = Create(PrimaryHex);

	private static readonly string SecondaryHex = StringTable.GetString(928671102);

	public static readonly dhz Secondary = Create(SecondaryHex);

	private static readonly string Curve200Hex = StringTable.GetString(928670839);

	private static readonly int Curve200Size = 200;

	public static readonly dhz Curve200 = Create(Curve200Hex, Curve200Size);

	private static readonly string Curve224Hex = StringTable.GetString(928670704);

	/// <summary>
	/// Math.Max(225, 224) yields 225, so this size is 225, not 224. The 256, 304 and 352 entries
	/// likewise yield 275, 325 and 375.
	/// </summary>
	private static readonly int Curve224Size = Math.Max(225, 224);

	public static readonly dhz Curve224 = Create(Curve224Hex, Curve224Size);

	private static readonly string Curve256Hex = StringTable.GetString(928670089);

	private static readonly int Curve256Size = Math.Max(275, 256);

	public static readonly dhz Curve256 = Create(Curve256Hex, Curve256Size);

	private static readonly string Curve304Hex = StringTable.GetString(928673410);

	private static readonly int Curve304Size = Math.Max(325, 304);

	public static readonly dhz Curve304 = Create(Curve304Hex, Curve304Size);

	private static readonly string Curve352Hex = StringTable.GetString(928672411);

	private static readonly int Curve352Size = Math.Max(375, 352);

	public static readonly dhz Curve352 = Create(Curve352Hex, Curve352Size);

	private static readonly string Curve400Hex = StringTable.GetString(928666772);

	private static readonly int Curve400Size = Math.Max(400, 400);

	public static readonly dhz Curve400 = Create(Curve400Hex, Curve400Size);

	/// <summary>
	/// The aliases refer to the same instances as Primary and Secondary, so no further curves are
	/// built.
	/// </summary>
	public static readonly dhz PrimaryAlias = Primary;

	public static readonly dhz SecondaryAlias = Secondary;

	public static readonly dhz PrimaryAliasCopy = PrimaryAlias;

	public static readonly dhz SecondaryAliasCopy = SecondaryAlias;

	private static readonly string Variant225Hex = StringTable.GetString(928668845);

	/// <summary>
	/// These sizes equal the matching Curve sizes above: 225, 275, 325, 375 and 400.
	/// </summary>
	private static readonly int Variant225Size = Math.Max(225, 224);

	public static readonly dhz Variant225 = Create(Variant225Hex, Variant225Size);

	private static readonly string Variant275Hex = StringTable.GetString(928668326);

	private static readonly int Variant275Size = Math.Max(275, 256);

	public static readonly dhz Variant275 = Create(Variant275Hex, Variant275Size);

	private static readonly string Variant325Hex = StringTable.GetString(928663487);

	private static readonly int Variant325Size = Math.Max(325, 304);

	public static readonly dhz Variant325 = Create(Variant325Hex, Variant325Size);

	private static readonly string Variant375Hex = StringTable.GetString(928662456);

	private static readonly int Variant375Size = Math.Max(375, 352);

	public static readonly dhz Variant375 = Create(Variant375Hex, Variant375Size);

	private static readonly string Variant400Hex = StringTable.GetString(928665009);

	private static readonly int Variant400Size = Math.Max(400, 400);

	public static readonly dhz Variant400 = Create(Variant400Hex, Variant400Size);

	private static dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd FromHex(string hex)
	{
		return new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, BigNumberFactory.afdn(hex));
	}

	/// <summary>
	/// Without a size, Create passes 0.
	/// </summary>
	private static dhz Create(string hex)
	{
		return Create(hex, 0);
	}

	private static dhz Create(string hex, int size)
	{
		dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd modulus = FromHex(hex);
		return new dhz(modulus, modulus.ajdg(1), Unit, size);
	}
}
