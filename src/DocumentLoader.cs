/// <summary>
/// Builds a result that reads from one of two sources, a primary source or an in-memory byte array,
/// whichever constructor was used, and sends it through a response pipeline. The pipeline is built
/// with a cache strategy and the serialized cipher parameters. The strategy comes from the
/// serializer when one was given, otherwise from the fallback factory.
/// </summary>
internal class DocumentLoader : ResourceBase
{
    private ByteSource2 _contentSource;
    private RequestSerializer _serializer;
    private FallbackFactory _fallbackFactory;
    private PrimarySource _primarySource;
    private CipherEngine _cipherEngine;

    public DocumentLoader(PrimarySource source, RequestSerializer serializer)
    {
        this._primarySource = source;
        this._serializer = serializer;
    }

    public DocumentLoader(byte[] content, RequestSerializer serializer)
    {
        this._contentSource = new MemoryByteSource(content);
        this._serializer = serializer;
    }

    private static readonly CacheMode DefaultCacheMode = CacheMode.acbd;

    public ResultWrapper CreateResult(CipherParameters parameters, CipherEngine engine)
    {
        // The strategy is chosen before the parameters are serialized, so it is fixed by whether a
        // serializer is set.
        CacheStrategy strategy = CreateStrategy();
        this._cipherEngine = engine;
        var signature = SerializeParameters(parameters);
        SourceReader cms;
        // A primary source takes priority; otherwise the byte content passed to the second
        // constructor is read.
        if (null != this._primarySource)
            cms = new SourceReader(this._primarySource);
        else
            cms = new SourceReader(this._contentSource);
        // The serialized parameter bytes are wrapped as their own memory source beside the content
        // reader.
        return new ResultWrapper(new ResponsePipeline(cms, strategy, (ByteSource2)new MemoryByteSource(signature)));
    }

    protected virtual CacheStrategy CreateStrategy()
    {
        if (this._serializer != null)
        {
            return (CacheStrategy)this._serializer.__n5f6802e74edd378a3cce2eb4();
        }
        return this._fallbackFactory.wzp();
    }

    protected virtual byte[] SerializeParameters(CipherParameters parameters)
    {
        return this._serializer.__nac5055285ce5c316b3746296(parameters.agtx()).__n8f9db88a0e48ada156b17825();
    }
}
