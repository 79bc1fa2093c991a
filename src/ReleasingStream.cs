/*
 * Wraps a stream so that closing it resets its owner, without calling the base Close.
 */
using System.IO;

internal sealed class ReleasingStream : StreamBase2
{
    private readonly IResettable _owner;

    public ReleasingStream(IResettable owner, Stream stream)
        : base(stream)
    {
        this._owner = owner;
    }

    public override void Close()
    {
        this._owner.Reset();
    }
}
