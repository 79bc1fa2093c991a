/*
 * Wraps a transport channel so that send and receive failures are reported to that channel before
 * they reach the caller, and adds a base for objects that serialize themselves and a holder for
 * two tagged lists. ErrorMappingStream checks the arguments, forwards each call to the inner
 * channel and maps failures. It passes the alert code to the channel's Fail, then rethrows the
 * original exception or wraps it in a CryptoFailure. DualListCollection reads its lists from tags
 * 0 and 1 and writes them back under the same tags.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;

/// <summary>
/// Wraps a transport channel and maps failures while sending or receiving to internal-error alerts.
/// </summary>
internal sealed class ErrorMappingStream : ITransport, IDatagramReceiver, IDatagramSender, IFlushable
{
    /// <summary>
    /// Each Receive or Send failure, except aborts and connection timeouts, calls Fail on this
    /// channel before the exception escapes.
    /// </summary>
    private readonly ITransportChannel inner;

    internal ErrorMappingStream(ITransportChannel inner)
    {
        this.inner = inner;
    }

    public int GetPosition()
    {
        return inner.GetPosition();
    }

    public int GetLength()
    {
        return inner.GetLength();
    }

    /// <summary>
    /// For a 10-byte buffer with offset 4, length can be at most 6. Offset must be strictly below
    /// buffer.Length, so an empty buffer is always rejected, even with length 0.
    /// </summary>
    public int Receive(byte[] buffer, int offset, int length, int waitMillis)
    {
        if (buffer == null)
            throw new ArgumentNullException(StringTable.Get(928620301));
        if (offset < 0 || offset >= buffer.Length)
            throw new ArgumentException(StringTable.Get(928591909) + offset.ToString(), StringTable.Get(928620290));
        if (length < 0 || length > buffer.Length - offset)
            throw new ArgumentException(StringTable.Get(928592067) + length.ToString(), StringTable.Get(928620311));
        // Zero is accepted as a wait; only negative values are rejected.
        if (waitMillis < 0)
            throw new ArgumentException(StringTable.Get(928707779), StringTable.Get(928620332));

        try
        {
            return inner.Receive(buffer, offset, length, waitMillis);
        }
        catch (CryptoFailure failure)
        {
            inner.Fail(failure.GetAlertCode());
            throw;
        }
        catch (TransportAbortException)
        {
            throw;
        }
        catch (SocketException ex)
        {
            // Timed-out socket errors are rethrown without failing the channel. Other socket
            // errors fail it with code 80 and are wrapped, keeping the original as the inner
            // exception.
            if (HandshakeHelper.IsConnectionTimedOut(ex))
                throw;
            inner.Fail(80);
            throw new CryptoFailure((short)80, ex);
        }
        catch (IOException)
        {
            inner.Fail(80);
            throw;
        }
        catch (Exception ex)
        {
            inner.Fail(80);
            throw new CryptoFailure((short)80, ex);
        }
    }

    /// <summary>
    /// Send uses the same argument checks and failure mapping as Receive, minus the wait argument.
    /// </summary>
    public void Send(byte[] buffer, int offset, int length)
    {
        if (buffer == null)
            throw new ArgumentNullException(StringTable.Get(928620321));
        if (offset < 0 || offset >= buffer.Length)
            throw new ArgumentException(StringTable.Get(928591909) + offset.ToString(), StringTable.Get(928620342));
        if (length < 0 || length > buffer.Length - offset)
            throw new ArgumentException(StringTable.Get(928592067) + length.ToString(), StringTable.Get(928620491));

        try
        {
            inner.Send(buffer, offset, length);
        }
        catch (CryptoFailure failure)
        {
            inner.Fail(failure.GetAlertCode());
            throw;
        }
        catch (TransportAbortException)
        {
            throw;
        }
        catch (SocketException ex)
        {
            if (HandshakeHelper.IsConnectionTimedOut(ex))
                throw;
            inner.Fail(80);
            throw new CryptoFailure((short)80, ex);
        }
        catch (IOException)
        {
            inner.Fail(80);
            throw;
        }
        catch (Exception ex)
        {
            inner.Fail(80);
            throw new CryptoFailure((short)80, ex);
        }
    }

    public void Reset()
    {
        inner.Reset();
    }
}

/// <summary>
/// Base for objects that write themselves to a packet stream.
/// </summary>
internal abstract class BinarySerializable : EncodableBase
{
    public abstract void WriteTo(PacketStream stream);

    /// <summary>
    /// Writes the object through WriteObject into a fresh in-memory stream and returns the bytes
    /// written.
    /// </summary>
    public byte[] SerializeToBytes()
    {
        MemoryStream buffer = new MemoryStream();
        PacketStream stream = new PacketStream(buffer);
        stream.WriteObject(this);
        return buffer.ToArray();
    }
}

/// <summary>
/// Holds two optional tagged lists.
/// </summary>
internal sealed class DualListCollection : BaseNode
{
    private ArrayValue primary;
    private ArrayValue secondary;

    public DualListCollection(ArrayValue sequence)
    {
        // Tags other than 0 and 1 are skipped. If a tag repeats, the last entry wins, and a
        // missing tag leaves its field null.
        foreach (WireReader tagged in sequence)
        {
            switch (tagged.GetTagNumber())
            {
                case 0:
                    primary = ArrayValue.GetInstance(tagged, false);
                    break;
                case 1:
                    secondary = ArrayValue.GetInstance(tagged, false);
                    break;
            }
        }
    }

    public DualListCollection(IList primaryList, IList secondaryList)
    {
        // A null list leaves its field null.
        if (primaryList != null)
            primary = ToList(primaryList);
        if (secondaryList != null)
            secondary = ToList(secondaryList);
    }

    public static DualListCollection FromObject(object obj)
    {
        // A null input gives back null, and an existing instance is returned as is. Any type other
        // than ArrayValue throws.
        if (obj == null || obj is DualListCollection)
            return (DualListCollection)obj;
        if (obj is ArrayValue)
            return new DualListCollection((ArrayValue)obj);
        throw new ArgumentException(StringTable.Get(928710795) + ListFactory.DescribeType(obj), StringTable.Get(928763909));
    }

    private BufferAdapter ToList(IList list)
    {
        ListEntry[] entries = new ListEntry[list.Count];
        for (int i = 0; i < list.Count; i++)
            entries[i] = (ListEntry)list[i];
        BaseNode[] nodes = entries;
        return new BufferAdapter(nodes);
    }

    public ArrayValue Primary()
    {
        return primary;
    }

    public ArrayValue Secondary()
    {
        return secondary;
    }

    public override Asn1Object ToAsn1Object()
    {
        ChunkBuilder builder = new ChunkBuilder();
        // Uses the same tag numbers, 0 and 1, that the sequence constructor reads, so encoded
        // output can be parsed back by it.
        builder.AddOptionalTagged(false, 0, primary);
        builder.AddOptionalTagged(false, 1, secondary);
        return new BufferAdapter(builder);
    }
}
