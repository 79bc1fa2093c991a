internal sealed class WrappedEncodable : global::ICipherParameters
{

    private global::System.Byte[] data;

    private global::ICipherParameters inner;

    public WrappedEncodable(
        global::ICipherParameters inner,
        global::System.Byte[] buffer,
        global::System.Int32 offset,
        global::System.Int32 length)
    {
        data = new global::System.Byte[length];
        this.inner = inner;
        global::System.Array.Copy(
            buffer,
            offset,
            data,
            0,
            length);
    }

    public global::System.Byte[] Data()
    {
        return data;
    }

    public global::ICipherParameters Inner()
    {
        return inner;
    }
}
