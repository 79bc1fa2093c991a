/// <summary>
/// Signer holding a key plus bytes derived from the constructor data. CreateSignatureStream feeds
/// those bytes as cipher parameters into a stream obtained through the key and wraps the result as
/// a SignatureStream. CreateEncoder pairs the key with a default encoding.
/// </summary>
internal sealed class EncodedSigner : SignerBase2 {
    protected readonly SigningKey Key;
    private readonly byte[] keyBytes;
    public EncodedSigner(byte[] data, SigningKey key) {
        keyBytes = ArrayUtil.zge(data);
        Key = key;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public object CreateEncoder() {
        return new CacheStrategy(EncodingDefaults.aeka, (BaseNode)Key);
    }
    public OutputStream CreateSignatureStream() {
        IOutputStream stream = StreamFactory.abil(Key.__ndda0698f4eb5f9570b079327().__ne84a3ec1405b12a8c27c619d());
        stream.__na8c8d388e0c7f835f345e6a4(new CipherParameters(keyBytes));
        return new SignatureStream(stream);
    }
}
