/*
 * Writes and reads two length-prefixed blocks: first the concatenated encodings of the ack items,
 * then the encoding of an optional CacheOptions trailer. A zero prefix marks an absent or empty
 * part. Read mirrors WriteTo, except that Read yields an empty list, never null, where WriteTo
 * accepted null.
 */
using System.Collections;
using System.IO;

internal sealed class OcspStatusRequest
{
    private readonly IList items;
    private readonly CacheOptions trailer;

    public OcspStatusRequest(IList items, CacheOptions trailer)
    {
        this.items = items;
        this.trailer = trailer;
    }

    public IList GetItems()
    {
        return items;
    }

    public CacheOptions GetTrailer()
    {
        return trailer;
    }

    public void WriteTo(Stream output)
    {
        if (items == null || items.Count < 1)
        {
            HandshakeHelper.aesq(0, output);
        }
        else
        {
            MemoryStream buffer = new MemoryStream();
            // Every element must be an ack, or the cast throws. Items are encoded into a buffer
            // first so the total length is known before it is written.
            foreach (object item in items)
            {
                HandshakeHelper.aesw(((ack)item).vde(StringTable.GetString(928718639)), buffer);
            }
            HandshakeHelper.aerz(buffer.Length);
            HandshakeHelper.aesq((int)buffer.Length, output);
            StreamCopier.aeeh(buffer, output);
        }
        if (trailer == null)
        {
            HandshakeHelper.aesq(0, output);
            return;
        }
        byte[] encoded = trailer.vde(StringTable.GetString(928718639));
        HandshakeHelper.aerz(encoded.Length);
        HandshakeHelper.aesq(encoded.Length, output);
        output.Write(encoded, 0, encoded.Length);
    }

    public static OcspStatusRequest Read(Stream input)
    {
        IList items = ListFactory.whm();
        byte[] data = HandshakeHelper.aeub(input);
        if (data.Length != 0)
        {
            MemoryStream buffer = new MemoryStream(data, false);
            // The do-while parses at least one item and stops once the buffer's position reaches
            // its length, so a non-empty block is consumed entirely.
            do
            {
                ack item = ack.lzo(HandshakeHelper.aeui(HandshakeHelper.aeub(buffer, 1)));
                items.Add(item);
            }
            while (buffer.Position < buffer.Length);
        }
        CacheOptions trailer = null;
        byte[] extra = HandshakeHelper.aeub(input);
        if (extra.Length != 0)
        {
            trailer = CacheOptions.abyq(HandshakeHelper.aeui(extra));
        }
        return new OcspStatusRequest(items, trailer);
    }
}
