internal sealed class ByteSourceAdapter : BufferStream
{
    private readonly IOutputStream output;

    public ByteSourceAdapter(IOutputStream output)
    {
        this.output = output;
    }

    public byte[] ToArray()
    {
        // GetSize determines the array length. DoFinal runs on every call, so each call finalizes
        // the output again.
        byte[] result = new byte[output.GetSize()];
        output.DoFinal(result, 0);
        return result;
    }

    public int CopyTo(byte[] target, int offset)
    {
        byte[] result = ToArray();
        // Throws if target has fewer than result.Length bytes after offset.
        result.CopyTo(target, offset);
        return result.Length;
    }
}
