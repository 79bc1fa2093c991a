/// <summary>
/// A URL that packet capture found (PacketCapture, RecordFactory). It holds no request or response
/// of its own, so there is nothing to set up or clear.
/// </summary>
public sealed class FullUrlItem : NetworkData
{
    public override void Initialize()
    {
    }

    public override void Reset()
    {
    }
}
