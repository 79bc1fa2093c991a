/// <summary>
/// Builds a tree of Identifier constants in the static constructor, each child formed by appending
/// a StringTable suffix to its parent's text. Base is the parent of the digest, signature,
/// encryption, key, timestamp and root identifiers. Key has three children and Timestamp two, and
/// Root leads through Branch to Leaf, under which every remaining identifier sits. Assignment order
/// matters, since each line reads a parent assigned earlier.
/// </summary>
internal sealed class KnownOids
{
    public static readonly Identifier BaseOid;
    public static readonly Identifier DigestOid;
    public static readonly Identifier SignatureOid;
    public static readonly Identifier EncryptionOid;
    public static readonly Identifier KeyOid;
    public static readonly Identifier CurveOid;
    public static readonly Identifier WrapOid;
    public static readonly Identifier PadOid;
    public static readonly Identifier TimestampOid;
    public static readonly Identifier ContentOid;
    public static readonly Identifier AttributeOid;
    public static readonly Identifier RootOid;
    public static readonly Identifier BranchOid;
    public static readonly Identifier LeafOid;
    public static readonly Identifier ExtensionOid;
    public static readonly Identifier ExtensionValueOid;
    public static readonly Identifier ExtensionFlagOid;
    public static readonly Identifier ExtensionNameOid;
    public static readonly Identifier ExtensionIdOid;
    public static readonly Identifier PolicyOid;
    public static readonly Identifier PolicyQualifierOid;
    public static readonly Identifier PolicyIdOid;
    public static readonly Identifier PolicyRefOid;
    public static readonly Identifier AnyPolicyOid;
    public static readonly Identifier AuthorityOid;
    public static readonly Identifier SubjectOid;
    public static readonly Identifier IssuerOid;
    public static readonly Identifier SerialOid;

    static KnownOids()
    {
        // Every other identifier derives from BaseOid, so changing it moves all of them.
        BaseOid = new Identifier(StringTable.GetString(928771654));
        // With ?. a null parent yields null and concatenation treats it as empty, so a parent
        // assigned later would leave the child built from its suffix alone.
        DigestOid = new Identifier(BaseOid?.ToString() + StringTable.GetString(928771671));
        SignatureOid = new Identifier(BaseOid?.ToString() + StringTable.GetString(928771692));
        EncryptionOid = new Identifier(BaseOid?.ToString() + StringTable.GetString(928771681));
        KeyOid = new Identifier(BaseOid?.ToString() + StringTable.GetString(928771702));
        // The same suffix lookups recur under different parents, so Curve, Attribute and
        // ExtensionValue, or Content, Branch, Leaf and Extension, differ only in the parent they
        // extend.
        CurveOid = new Identifier(KeyOid?.ToString() + StringTable.GetString(928732523));
        WrapOid = new Identifier(KeyOid?.ToString() + StringTable.GetString(928732424));
        PadOid = new Identifier(KeyOid?.ToString() + StringTable.GetString(928732447));
        TimestampOid = new Identifier(BaseOid?.ToString() + StringTable.GetString(928771595));
        ContentOid = new Identifier(TimestampOid?.ToString() + StringTable.GetString(928732500));
        AttributeOid = new Identifier(TimestampOid?.ToString() + StringTable.GetString(928732523));
        RootOid = new Identifier(BaseOid?.ToString() + StringTable.GetString(928771584));
        // Root, Branch and Leaf form a chain, so reordering these lines would build the later
        // identifiers from null parents.
        BranchOid = new Identifier(RootOid?.ToString() + StringTable.GetString(928732500));
        LeafOid = new Identifier(BranchOid?.ToString() + StringTable.GetString(928732500));
        ExtensionOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928732500));
        ExtensionValueOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928732523));
        ExtensionFlagOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928732424));
        ExtensionNameOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928732447));
        ExtensionIdOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928732438));
        // The policy, authority, subject, issuer and serial identifiers are further children of
        // Leaf, siblings of the extension group.
        PolicyOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928730735));
        PolicyQualifierOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928730726));
        PolicyIdOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928730749));
        PolicyRefOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928730740));
        AnyPolicyOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928730635));
        AuthorityOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928730625));
        SubjectOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928730647));
        IssuerOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928730669));
        SerialOid = new Identifier(LeafOid?.ToString() + StringTable.GetString(928730659));
    }
}
