internal sealed class TaggedBuffer : SecretBuffer
{
    /// <summary>
    /// Set once in the constructor and only read afterwards.
    /// </summary>
    private int _tag;

    public TaggedBuffer(byte[] data, byte[] extra, int length, int tag) : base(data, extra, length)
    {
        _tag = tag;
    }

    public int GetTag()
    {
        return _tag;
    }
}
