/// <summary>
/// Exposes identifiers as static fields: ten aliases of KnownIds values, plus a root identifier
/// built from a StringTable entry and two branches of it. The branch fields read KeyRoot, so they
/// rely on KeyRoot being initialised first, which the textual order of static field initialisers
/// guarantees.
/// </summary>
internal abstract class ProtocolKeys
{
	public static readonly Identifier KeyOne = KnownIds.IdOne;

	public static readonly Identifier KeyTwo = KnownIds.IdTwo;

	public static readonly Identifier KeyThree = KnownIds.IdThree;

	public static readonly Identifier KeyFour = KnownIds.IdFour;

	public static readonly Identifier KeyFive = KnownIds.IdFive;

	public static readonly Identifier KeySix = KnownIds.IdSix;

	public static readonly Identifier KeySeven = KnownIds.IdSeven;

	public static readonly Identifier KeyEight = KnownIds.IdEight;

	public static readonly Identifier KeyNine = KnownIds.IdNine;

	public static readonly Identifier KeyTen = KnownIds.IdTen;

	public static readonly Identifier KeyRoot = new Identifier(StringTable.GetString(928714304));

	public static readonly Identifier KeyRootFirst = KeyRoot.Branch(StringTable.GetString(928712548));

	public static readonly Identifier KeyRootSecond = KeyRoot.Branch(StringTable.GetString(928712468));
}
