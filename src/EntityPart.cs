internal sealed class EntityPart
{
    private Identifier contentType;
    private ContentParser parser;

    public EntityPart(ProviderSource source)
    {
        // The source must yield the content type first, then the parser; other types fail the
        // casts.
        contentType = (Identifier)source.ReadObject();
        parser = (ContentParser)source.ReadObject();
    }

    public Identifier ContentType
    {
        get { return contentType; }
    }

    public IStreamReader GetPart(int tag)
    {
        // With no parser, every tag gives null.
        if (parser == null)
            return null;

        return parser.GetParser(tag, true);
    }
}
