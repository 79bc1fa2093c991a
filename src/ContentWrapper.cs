/// <summary>
/// Pairs a content-type Identifier with an optional BaseNode body. FromObject returns null for null
/// and passes an existing instance through. Otherwise it reads element 0 as the type and, only when
/// there is more than one element, element 1 through WireReader.xuj(). ToAsn1Object writes the type
/// first and adds the body under tag 0 only when it is non-null, so a missing body round-trips as
/// absent.
/// </summary>
internal sealed class ContentWrapper : BaseNode
{
    private readonly Identifier contentType;
    private readonly BaseNode content;

    private ContentWrapper(ArrayValue sequence)
    {
        contentType = (Identifier)sequence[0];
        if (sequence.__nd65f186a27e95efe31bf52f7() > 1)
        {
            content = ((WireReader)sequence[1]).xuj();
        }
    }

    public ContentWrapper(Identifier contentType, BaseNode content)
    {
        this.contentType = contentType;
        this.content = content;
    }

    public static ContentWrapper FromObject(object obj)
    {
        if (obj == null)
        {
            return null;
        }
        ContentWrapper existing = obj as ContentWrapper;
        if (existing != null)
        {
            return existing;
        }
        return new ContentWrapper(ArrayValue.ueo(obj));
    }

    public Identifier ContentType
    {
        get { return contentType; }
    }

    public BaseNode GetBody()
    {
        return content;
    }

    public override Asn1Object ToAsn1Object()
    {
        ChunkBuilder builder = new ChunkBuilder(new BaseNode[] { contentType });
        if (content != null)
        {
            builder.xiw(new TaggedElement2(0, content));
        }
        return new DerSequenceEncoder(builder);
    }
}
