/// <summary>
/// Packs the low 32 bits of a long into four bytes, most significant first, and reads the first
/// four bytes of tun back as an unsigned value held in a long.
/// </summary>
internal sealed class BigEndianCodec : Element
{
    protected static byte[] ToBigEndianBytes(long value)
    {
        byte[] bytes = new byte[4];
        bytes[0] = (byte)(value >> 24);
        bytes[1] = (byte)(value >> 16);
        bytes[2] = (byte)(value >> 8);
        bytes[3] = (byte)value;
        return bytes;
    }

    public long ReadBigEndianUInt32()
    {
        return (long)(tun[0] & 255) << 24
            | (long)(tun[1] & 255) << 16
            | (long)(tun[2] & 255) << 8
            | tun[3] & 255L;
    }
}
