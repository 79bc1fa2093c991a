/// <summary>
/// Pairs a Tracker with a Record2; the first constructor builds the Tracker first because the
/// record takes its timestamp and digest, and GetTimestamp reads from the tracker.
/// </summary>
internal sealed class Snapshot
{
    private readonly Tracker tracker;
    private readonly Record2 record;

    public Snapshot(Source source, ServerAddress address, ServerAddress owner, System.DateTime time)
    {
        tracker = new Tracker(source, address, time);
        record = new Record2(tracker.GetTimestamp(), tracker.GetDigest(), owner);
    }

    public Snapshot(Tracker tracker, Record2 record)
    {
        this.tracker = tracker;
        this.record = record;
    }

    public long GetTimestamp()
    {
        return tracker.GetTimestamp();
    }

    public Tracker GetSession()
    {
        return tracker;
    }

    public Record2 GetRecord()
    {
        return record;
    }
}
