/// <summary>
/// A resource that the built-in browser saw load (BrowserViewModel), with the cookie its request
/// sent. It holds no request or response of its own, so there is nothing to set up or clear.
/// </summary>
public sealed class ResourceItem : NetworkData
{
    public string Cookie { get; set; }

    public override void Initialize()
    {
    }

    public override void Reset()
    {
    }
}
