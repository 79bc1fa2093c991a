/// <summary>
/// Wraps an ExtensionSet and exposes its elements as Item values.
/// </summary>
internal sealed class SequenceWrapper2 : BaseNode
{
    private readonly ExtensionSet elements;

    private SequenceWrapper2(ExtensionSet set)
    {
        elements = set;
    }

    public SequenceWrapper2(ChunkBuilder builder)
    {
        elements = new ElementWrapper(builder);
    }

    /// <summary>
    /// An existing wrapper is returned as is, and null gives null. Any other object is converted
    /// through ExtensionSet.jdq.
    /// </summary>
    public static SequenceWrapper2 FromObject(object obj)
    {
        object candidate = obj;
        if (candidate is SequenceWrapper2)
        {
            object source = obj;
            SequenceWrapper2 wrapper = (SequenceWrapper2)source;
            return wrapper;
        }
        object value = obj;
        if (value != null)
        {
            return new SequenceWrapper2(ExtensionSet.jdq(value));
        }
        return null;
    }

    public Item[] ToItems()
    {
        // One Item is made per element, in order.
        Item[] items = new Item[elements.__nd65f186a27e95efe31bf52f7()];
        for (int i = 0; i != items.Length; i++)
        {
            items[i] = Item.vgl(elements[i]);
        }
        return items;
    }

    public override Asn1Object ToAsn1Object()
    {
        SequenceWrapper2 self = this;
        ExtensionSet set = self.elements;
        return set;
    }
}
