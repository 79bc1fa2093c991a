/*
 * Adapts a BitWriter to IOutputStream by forwarding each call to it. SetParameters converts its
 * argument to RequestOptions before handing it to the writer. The copy constructor gives the new
 * tracker its own BitWriter, built from the other tracker's writer.
 */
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

    public string Description()
    {
        // Both writer values are multiplied by 8 in this text, while BitLength returns xnr
        // unscaled.
        return StringTable.GetString(928703995) + (writer.xns() * 8).ToString() + StringTable.GetString(928654135) + (writer.xnr() * 8).ToString();
    }

    /// <summary>
    /// RequestOptions pass through unchanged, and CipherParameters are converted through a
    /// RequestOptions builder using their agtx value. Any other type throws, and so do options
    /// whose fyr is null, so the writer is only configured with a non-null fyr.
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
        return writer.xnr();
    }

    public void Finish()
    {
        writer.Finish();
    }

    public void AppendByte(byte value)
    {
        writer.xoa(value);
    }

    public void AppendBytes(byte[] buffer, int offset, int count)
    {
        writer.xoa(buffer, offset, count);
    }

    public int IndexOfBytes(byte[] output, int offset)
    {
        return writer.xob(output, offset);
    }
}
