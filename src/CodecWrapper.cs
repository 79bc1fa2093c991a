/*
 * Adapts an hx object that works one byte at a time to the bcv interface. Configure forwards setup
 * to hx, every Encode path hands bytes to hx with the output count equal to the input count, and
 * Finish flushes hx. Because output length always equals input length, GetOverhead returns zero
 * and Align and Pad return their argument.
 */
using System;

internal sealed class CodecWrapper : bcv
{
    private readonly hx cipher;

    public CodecWrapper(hx cipher)
    {
        if (cipher == null)
        {
            throw new ArgumentNullException(StringTable.GetString(928683585));
        }
        this.cipher = cipher;
    }

    public override string Description()
    {
        return cipher.__n3f3d0882441c6d10c3fd4bcf();
    }

    public override void Configure(bool forEncryption, ICipherParameters parameters)
    {
        // A jh wrapper is unwrapped via gjn(), so hx only receives the inner parameters.
        if (parameters is jh withRandom)
        {
            parameters = withRandom.gjn();
        }
        cipher.__na8c8d388e0c7f835f345e6a4(forEncryption, parameters);
    }

    public override int GetOverhead()
    {
        return 0;
    }

    public override int Align(int length)
    {
        return length;
    }

    public override int Pad(int length)
    {
        return length;
    }

    public override byte[] EncodeByte(byte input)
    {
        return new byte[] { cipher.__nb28f855179ae64fb0b19a150(input) };
    }

    public override int EncodeByte(byte input, byte[] output, int outOff)
    {
        // Only the start index is checked, so outOff must be below output.Length for the single
        // byte written.
        if (outOff >= output.Length)
        {
            throw new DataLengthException(StringTable.GetString(928725999));
        }
        output[outOff] = cipher.__nb28f855179ae64fb0b19a150(input);
        return 1;
    }

    public override byte[] Encode(byte[] input, int inOff, int length)
    {
        // Zero or negative length returns null rather than an empty array. Otherwise the result is
        // exactly length bytes, e.g. length 5 gives a 5-byte array.
        if (length < 1)
        {
            return null;
        }
        byte[] output = new byte[length];
        cipher.__n09fdc8a747f50a1b2b21e25d(input, inOff, length, output, 0);
        return output;
    }

    public override int Encode(byte[] input, int inOff, int length, byte[] output, int outOff)
    {
        if (length < 1)
        {
            return 0;
        }
        if (length > 0)
        {
            cipher.__n09fdc8a747f50a1b2b21e25d(input, inOff, length, output, outOff);
        }
        return length;
    }

    public override byte[] Finish()
    {
        Flush();
        return bcv.sdx;
    }

    public override byte[] Finish(byte[] input, int inOff, int length)
    {
        // Empty input returns bcv.sdx at once, so Flush is not called on this path.
        if (length < 1)
        {
            return bcv.sdx;
        }
        byte[] output = Encode(input, inOff, length);
        Flush();
        return output;
    }

    public override void Flush()
    {
        cipher.__na591c8198e581b48ce393730();
    }
}
