internal abstract class ByteChecks
{
    public static bool IsBinary(byte value)
    {
        return value <= 1;
    }
}
