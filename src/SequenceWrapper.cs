/// <summary>
/// Presents an ExtensionSet as a BaseNode, and ToAsn1Object returns that set itself. FromObject
/// returns an existing wrapper unchanged, converts any other non-null object through
/// ExtensionSet.jdq, and maps null to null. ToItems converts each element in index order through
/// Item.vgl.
/// </summary>
internal sealed class SequenceWrapper : BaseNode
{
    private readonly ExtensionSet elements;

    private SequenceWrapper(ExtensionSet set)
    {
        elements = set;
    }

    public SequenceWrapper(ChunkBuilder builder)
    {
        elements = new ElementWrapper(builder);
    }

    public static SequenceWrapper FromObject(object obj)
    {
        if (obj is SequenceWrapper wrapper)
        {
            return wrapper;
        }
        if (obj != null)
        {
            return new SequenceWrapper(ExtensionSet.jdq(obj));
        }
        return null;
    }

    public Item[] ToItems()
    {
        Item[] items = new Item[elements.__nd65f186a27e95efe31bf52f7()];
        for (int i = 0; i != items.Length; i++)
        {
            items[i] = Item.vgl(elements[i]);
        }
        return items;
    }

    public override Asn1Object ToAsn1Object()
    {
        return elements;
    }
}
