/// <summary>
/// This holds only static identifiers, and fields initialize in declaration order. Every parent and
/// name prefix must stay above the fields built from it. Moving a child first would call a method
/// on a null field during type initialization.
/// </summary>
internal abstract class ObjectIds
{
	public static readonly Identifier RootOid = new Identifier(StringTable.GetString(928729928));

	/// <summary>
	/// Children are derived from RootOid with the given string. FourthRootChildOid passes the same
	/// string to FourthRootOid, so the two differ only by parent.
	/// </summary>
	public static readonly Identifier RootChildOid = RootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928716980));

	public static readonly Identifier RootChildOidB = RootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928712548));

	public static readonly Identifier RootChildOidC = RootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928712476));

	public static readonly Identifier RootChildOidD = RootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928712468));

	public static readonly Identifier RootChildOidE = RootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729966));

	public static readonly Identifier RootChildOidF = RootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729958));

	public static readonly Identifier RootChildOidG = RootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729982));

	public static readonly Identifier RootChildOidH = RootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729973));

	public static readonly Identifier AltRootOid = new Identifier(StringTable.GetString(928729868));

	public static readonly Identifier AltRootChildOid = AltRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729874));

	public static readonly Identifier AltRootChildOidB = AltRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729896));

	public static readonly Identifier AltRootChildOidC = AltRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729918));

	public static readonly Identifier AltRootChildOidD = AltRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729907));

	public static readonly Identifier AltRootChildOidE = AltRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928730056));

	public static readonly Identifier AltRootChildOidF = AltRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928730077));

	public static readonly string PrefixName = StringTable.GetString(928730067);

	/// <summary>
	/// Built by concatenating PrefixName with a further string, not by deriving from a parent
	/// Identifier.
	/// </summary>
	public static readonly Identifier PrefixedOid = new Identifier(PrefixName + StringTable.GetString(928730107));

	public static readonly string SuffixName = StringTable.GetString(928729996);

	/// <summary>
	/// SuffixedOid and SuffixedOidB share SuffixName and differ only in the appended string.
	/// </summary>
	public static readonly Identifier SuffixedOid = new Identifier(SuffixName + StringTable.GetString(928730005));

	public static readonly Identifier SuffixedOidB = new Identifier(SuffixName + StringTable.GetString(928730025));

	/// <summary>
	/// StandaloneOid, ThirdRootOid and SixthRootOid are not used as parents by any field here.
	/// </summary>
	public static readonly Identifier StandaloneOid = new Identifier(StringTable.GetString(928730044));

	public static readonly Identifier ThirdRootOid = new Identifier(StringTable.GetString(928729668));

	public static readonly Identifier FourthRootOid = new Identifier(StringTable.GetString(928729702));

	public static readonly Identifier FourthRootChildOid = FourthRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928716980));

	/// <summary>
	/// Grandchildren hang off FourthRootChildOid, so it must be initialized before them.
	/// </summary>
	public static readonly Identifier FourthRootGrandchildOid = FourthRootChildOid.__n609083ddf292ebf49e316940(StringTable.GetString(928712355));

	public static readonly Identifier FourthRootGrandchildOidB = FourthRootChildOid.__n609083ddf292ebf49e316940(StringTable.GetString(928712572));

	public static readonly Identifier FourthRootGrandchildOidC = FourthRootChildOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729615));

	public static readonly Identifier FourthRootGrandchildOidD = FourthRootChildOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729605));

	public static readonly Identifier FifthRootOid = new Identifier(StringTable.GetString(928729627));

	public static readonly Identifier FifthRootChildOid = FifthRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729663));

	public static readonly Identifier FifthRootChildOidB = FifthRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729653));

	public static readonly Identifier FifthRootChildOidC = FifthRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729803));

	public static readonly Identifier FifthRootChildOidD = FifthRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928729792));

	public static readonly Identifier FifthRootChildOidE = FifthRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928712558));

	public static readonly Identifier FifthRootChildOidF = FifthRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928727827));

	public static readonly Identifier FifthRootChildOidG = FifthRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928727871));

	public static readonly Identifier FifthRootChildOidH = FifthRootOid.__n609083ddf292ebf49e316940(StringTable.GetString(928727861));

	public static readonly Identifier SixthRootOid = new Identifier(StringTable.GetString(928729813));
}
