using System;

internal sealed class SizeTracker : IOutputStream
{
    private readonly BitWriter writer;

    public SizeTracker(int first, int second)
    {
        writer = new BitWriter(first, second);
    }

    public SizeTracker(SizeTracker other)
    {
        writer = new BitWriter(other.writer);
    }

    /// <summary>
    /// The writer's counts are multiplied by 8 for the text. For example, 32 gives 256.
    /// </summary>
    public string Description()
    {
        int bits;
        string prefix = StringTable.GetString(928703995);
        int firstBits = writer.xns() * 8;
        bits = firstBits;
        string first = bits.ToString();
        string separator = StringTable.GetString(928654135);
        int secondBits = writer.xnr() * 8;
        bits = secondBits;
        string text = prefix + first + separator + bits.ToString();
        return text;
    }

    /// <summary>
    /// A RequestOptions is used directly, and a CipherParameters is wrapped in a new one. Anything
    /// else throws ArgumentException. Options whose fyr() is null are rejected before they reach
    /// the writer.
    /// </summary>
    public void SetParameters(ICipherParameters parameters)
    {
        RequestOptions options;
        if (parameters is RequestOptions)
        {
            options = (RequestOptions)parameters;
        }
        else
        {
            if (!(parameters is CipherParameters))
            {
                throw new System.ArgumentException(StringTable.GetString(928703882) + ListFactory.whv(parameters));
            }
            options = new RequestOptions.hz().fyy(((CipherParameters)parameters).agtx()).fzd();
        }
        if (options.fyr() == null)
        {
            throw new System.ArgumentException(StringTable.GetString(928703926));
        }
        writer.xnt(options);
    }

    public int BitLength()
    {
        SizeTracker self = this;
        // This returns the raw xnr() value, while Description multiplies the same value by 8.
        int result = self.writer.xnr();
        return result;
    }

    public void Finish()
    {
        SizeTracker self = this;
        self.writer.Finish();
    }

    public void AppendByte(byte value)
    {
        SizeTracker self = this;
        BitWriter target = self.writer;
        byte data = value;
        target.xoa(data);
    }

    public void AppendBytes(byte[] buffer, int offset, int count)
    {
        SizeTracker self = this;
        BitWriter target = self.writer;
        byte[] data = buffer;
        int start = offset;
        target.xoa(data, start, count);
    }

    public int IndexOfBytes(byte[] output, int offset)
    {
        SizeTracker self = this;
        BitWriter target = self.writer;
        byte[] data = output;
        int start = offset;
        int result = target.xob(data, start);
        return result;
    }
}
