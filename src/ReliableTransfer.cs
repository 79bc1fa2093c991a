/*
 * Sends and receives handshake messages over transport, splitting each message into fragments
 * behind a 12-byte header and rebuilding incoming ones by message sequence number. The class
 * alternates between two modes keyed on resendTimer: it is null while Enqueue builds an outgoing
 * flight in outbound, and set while AwaitPacket waits for the peer's flight. During that wait, a
 * negative receive count sends the whole flight again with a doubled timeout. Every message sent
 * or delivered is fed to handshakeHash, except types 0, 3 and 24.
 */
using System;
using System.Collections;
using System.IO;

internal sealed partial class ReliableTransfer
{
    private dmq transport;
    private car handshakeDeadline;
    private dgq handshakeHash;
    /// <summary>
    /// Map of the peer's previous flight, kept so that a full repeat of it causes our outbound
    /// flight to be resent; it is cleared once a message of the new flight completes.
    /// </summary>
    private IDictionary previousInbound;
    /// <summary>
    /// Null while an outgoing flight is being built and set while waiting for the peer; Enqueue and
    /// AwaitPacket switch between the two states.
    /// </summary>
    private car resendTimer;
    private int nextSendSeq;
    private int nextReceiveSeq;
    private IDictionary currentInbound = ListFactory.whn();
    private IList outbound = ListFactory.whm();
    private int resendTimeout = -1;

    internal ReliableTransfer(IKeyStore keyStore, dmq transport, int timeoutMillis, akr request)
    {
        this.transport = transport;
        handshakeHash = new apf(keyStore);
        handshakeDeadline = car.xpk(timeoutMillis);
        // With a request, the object starts out already waiting for the peer. The request's record
        // sequence goes to the transport, and the message length minus the 12-byte header goes to
        // the new mr entry. Sending starts at sequence 1, and receiving starts at the sequence
        // after the request's.
        if (request != null)
        {
            resendTimeout = 1000;
            resendTimer = new car(resendTimeout);
            long recordSeq = request.ntr();
            int messageSeq = request.ntq();
            byte[] message = request.ntp();
            this.transport.__n338a642068b3344ab5500bed(recordSeq);
            mr reassembler = new mr(1, message.Length - 12);
            // Once PrepareInboundFlight moves this map to previousInbound, records that repeat
            // this sequence find an entry in ProcessRecord.
            currentInbound[messageSeq] = reassembler;
            nextSendSeq = 1;
            nextReceiveSeq = messageSeq + 1;
            handshakeHash.__n4d3c2124791e53f6e366457d(message, 0, message.Length);
        }
    }

    /// <summary>
    /// Accepts only a single unfragmented message of type 1. For a totalLength of 40, the message
    /// must be 52 bytes with fragment offset 0 and fragment length 40; any other shape gives null
    /// rather than an exception.
    /// </summary>
    internal static akr ParseSegment(byte[] data, int offset, int length, Stream output)
    {
        byte[] message = dmq.aham(data, offset, length);
        if (message == null || message.Length < 12)
        {
            return null;
        }
        long recordSeq = HandshakeHelper.aetx(data, offset + 5);
        short type = HandshakeHelper.aett(message, 0);
        if (1 != type)
        {
            return null;
        }
        int totalLength = HandshakeHelper.aetv(message, 1);
        if (message.Length != 12 + totalLength)
        {
            return null;
        }
        int fragmentOffset = HandshakeHelper.aetv(message, 6);
        if (fragmentOffset != 0)
        {
            return null;
        }
        int fragmentLength = HandshakeHelper.aetv(message, 9);
        if (totalLength != fragmentLength)
        {
            return null;
        }
        cup body = cup.acka(new MemoryStream(message, 12, totalLength, false), output);
        return new akr(recordSeq, message, body);
    }

    /// <summary>
    /// Builds one type 3 message around the cookie; the sequence and fragment offset at 4 and 6
    /// stay zero from allocation. The body is 3 bytes longer than the cookie: two bytes go at
    /// offset 12, and since the array is 15 + cookie length with the cookie written from 14, aesv
    /// fills 1 + cookie length bytes. For example, a 20-byte cookie gives a 23-byte body in a
    /// 35-byte message.
    /// </summary>
    internal static void WriteSegment(mp sender, long recordSeq, byte[] cookie)
    {
        HandshakeHelper.aery(cookie.Length);
        int bodyLength = 3 + cookie.Length;
        byte[] message = new byte[12 + bodyLength];
        HandshakeHelper.aesp((short)3, message, 0);
        HandshakeHelper.aesr(bodyLength, message, 1);
        HandshakeHelper.aesr(bodyLength, message, 9);
        HandshakeHelper.aeuk(ProtocolVariant.zpe, message, 12);
        HandshakeHelper.aesv(cookie, message, 14);
        dmq.ahan(sender, recordSeq, message);
    }

    /// <summary>
    /// Returns to the building state with empty maps and receiving from sequence 1; nextSendSeq is
    /// left as it is, so outgoing numbering carries on.
    /// </summary>
    internal void Reset()
    {
        currentInbound = ListFactory.whn();
        previousInbound = null;
        outbound = ListFactory.whm();
        resendTimeout = -1;
        resendTimer = null;
        nextReceiveSeq = 1;
        handshakeHash.__na591c8198e581b48ce393730();
    }

    internal dgq GetCipher()
    {
        return handshakeHash;
    }

    internal dgq ReplaceCipher()
    {
        dgq previous = handshakeHash;
        handshakeHash = handshakeHash.__nb7be6fd4ebb5d01f86a169b7();
        return previous;
    }

    /// <summary>
    /// Calling this while waiting for the peer ends that wait: the timer is dropped and the old
    /// outbound flight is discarded, so this message starts a fresh flight that is kept for
    /// resends.
    /// </summary>
    internal void Enqueue(short type, byte[] body)
    {
        HandshakeHelper.aesa(body.Length);
        if (resendTimer != null)
        {
            CheckInboundFlight();
            resendTimeout = -1;
            resendTimer = null;
            outbound.Clear();
        }
        Message packet = new Message(nextSendSeq++, type, body);
        outbound.Add(packet);
        WriteMessage(packet);
        UpdateHandshakeMessagesDigest(packet);
    }

    internal byte[] ReceiveExpected(short type)
    {
        Message packet = AwaitPacket();
        // Any other message type throws CryptoFailure 10.
        if (packet.GetPacketType() != type)
        {
            throw new CryptoFailure((short)10);
        }
        return packet.GetData();
    }

    /// <summary>
    /// Coming from the building state, this starts the 1 s resend timer, moves the current map to
    /// previousInbound and opens an empty map for the peer's flight.
    /// </summary>
    internal Message AwaitPacket()
    {
        long now = TimeSource.lab();
        if (resendTimer == null)
        {
            resendTimeout = 1000;
            resendTimer = new car(resendTimeout, now);
            PrepareInboundFlight(ListFactory.whn());
        }
        byte[] buffer = null;
        while (true)
        {
            if (transport.__n7ce6329a44a2283679466af7())
            {
                throw new CryptoFailure((short)90);
            }
            // A message that is already complete is returned before the deadline is checked, even
            // if the deadline has passed.
            Message pending = GetPendingMessage();
            if (pending != null)
            {
                return pending;
            }
            if (car.xpm(handshakeDeadline, now))
            {
                throw new apd(StringTable.las(928616627));
            }
            int waitMillis = car.xpl(handshakeDeadline, now);
            waitMillis = car.xpj(waitMillis, resendTimer, now);
            if (waitMillis < 1)
            {
                waitMillis = 1;
            }
            int receiveLimit = transport.__n4eda8e294828668089df6b58();
            if (buffer == null || buffer.Length < receiveLimit)
            {
                buffer = new byte[receiveLimit];
            }
            int received = transport.__n94e548beede70911dd69cb80(buffer, 0, receiveLimit, waitMillis);
            // A negative count resends the whole outbound flight. Any data goes to ProcessRecord
            // with a window of 16 sequence numbers and the epoch reported by the transport.
            if (received < 0)
            {
                ResendOutboundFlight();
            }
            else
            {
                ProcessRecord(16, transport.__n9b196407869b25be38113b18(), buffer, 0, received);
            }
            now = TimeSource.lab();
        }
    }

    /// <summary>
    /// While waiting, only CheckInboundFlight runs. Otherwise currentInbound becomes null and the
    /// old map moves to previousInbound. If that map exists, a ReceiveCallback lets later records
    /// reach ProcessRecord.
    /// </summary>
    internal void Flush()
    {
        cbk callback = null;
        if (resendTimer != null)
        {
            CheckInboundFlight();
        }
        else
        {
            PrepareInboundFlight(null);
            if (previousInbound != null)
            {
                callback = new ReceiveCallback(this);
            }
        }
        transport.__nb751658fe2028452d236992e(callback);
    }

    /// <summary>
    /// Doubles the timeout up to a 60 s cap, giving 1000, 2000, 4000 and so on up to 32000, then
    /// 60000 from there on.
    /// </summary>
    internal static int GrowTimeout(int timeout)
    {
        return Math.Min(timeout * 2, 60000);
    }

    private void CheckInboundFlight()
    {
        foreach (object key in currentInbound.Keys)
        {
            _ = (int)key;
        }
    }

    private Message GetPendingMessage()
    {
        mr reassembler = (mr)currentInbound[nextReceiveSeq];
        if (reassembler != null)
        {
            byte[] body = reassembler.hsk();
            if (body != null)
            {
                // A completed message of the new flight drops previousInbound, so later repeats of
                // the old flight no longer lead to a resend.
                previousInbound = null;
                return UpdateHandshakeMessagesDigest(new Message(nextReceiveSeq++, reassembler.hsj(), body));
            }
        }
        return null;
    }

    private void PrepareInboundFlight(IDictionary nextFlight)
    {
        ResetAll(currentInbound);
        previousInbound = currentInbound;
        currentInbound = nextFlight;
    }

    /// <summary>
    /// Walks messages laid back to back in the buffer, each with type at 0, total length at 1,
    /// sequence at 4, fragment offset at 6 and fragment length at 9. A truncated message, a
    /// fragment running past the total, or an epoch mismatch stops the walk and drops the rest of
    /// the buffer. Type 20 is accepted only in epoch 1, and every other type only in epoch 0.
    /// </summary>
    private void ProcessRecord(int windowSize, int epoch, byte[] buffer, int offset, int length)
    {
        bool checkPrevious = false;
        while (length >= 12)
        {
            int fragmentLength = HandshakeHelper.aetv(buffer, offset + 9);
            int recordLength = fragmentLength + 12;
            if (length < recordLength)
            {
                break;
            }
            int totalLength = HandshakeHelper.aetv(buffer, offset + 1);
            int fragmentOffset = HandshakeHelper.aetv(buffer, offset + 6);
            if (fragmentOffset + fragmentLength > totalLength)
            {
                break;
            }
            short type = HandshakeHelper.aett(buffer, offset);
            int expectedEpoch = type == 20 ? 1 : 0;
            if (epoch != expectedEpoch)
            {
                break;
            }
            // With nextReceiveSeq 3 and window 16, sequences 3 to 18 go into currentInbound and 19
            // and up are skipped. Sequences 0 to 2 only feed an entry that already exists in
            // previousInbound.
            int seq = HandshakeHelper.aetu(buffer, offset + 4);
            if (seq < nextReceiveSeq + windowSize)
            {
                if (seq >= nextReceiveSeq)
                {
                    mr reassembler = (mr)currentInbound[seq];
                    if (reassembler == null)
                    {
                        reassembler = new mr(type, totalLength);
                        currentInbound[seq] = reassembler;
                    }
                    reassembler.hsl(type, totalLength, buffer, offset + 12, fragmentOffset, fragmentLength);
                }
                else if (previousInbound != null)
                {
                    mr reassembler = (mr)previousInbound[seq];
                    if (reassembler != null)
                    {
                        reassembler.hsl(type, totalLength, buffer, offset + 12, fragmentOffset, fragmentLength);
                        checkPrevious = true;
                    }
                }
            }
            offset += recordLength;
            length -= recordLength;
        }
        // When fragments reached previousInbound and every entry there yields a body from hsk, our
        // outbound flight is resent and those entries get hsm.
        if (checkPrevious && CheckAll(previousInbound))
        {
            ResendOutboundFlight();
            ResetAll(previousInbound);
        }
    }

    private void ResendOutboundFlight()
    {
        transport.__n0512346cada03871d58c3427();
        foreach (Message packet in outbound)
        {
            WriteMessage(packet);
        }
        resendTimeout = GrowTimeout(resendTimeout);
        resendTimer = new car(resendTimeout);
    }

    /// <summary>
    /// For hashed types the header is rebuilt with fragment offset 0 and fragment length equal to
    /// the body length. The digest is therefore the same however the message was fragmented on the
    /// wire.
    /// </summary>
    private Message UpdateHandshakeMessagesDigest(Message packet)
    {
        short type = packet.GetPacketType();
        switch (type)
        {
            case 0:
            case 3:
            case 24:
                return packet;
        }
        byte[] body = packet.GetData();
        byte[] header = new byte[12];
        HandshakeHelper.aesp(type, header, 0);
        HandshakeHelper.aesr(body.Length, header, 1);
        HandshakeHelper.aesq(packet.GetSequence(), header, 4);
        HandshakeHelper.aesr(0, header, 6);
        HandshakeHelper.aesr(body.Length, header, 9);
        handshakeHash.__n4d3c2124791e53f6e366457d(header, 0, header.Length);
        handshakeHash.__n4d3c2124791e53f6e366457d(body, 0, body.Length);
        return packet;
    }

    /// <summary>
    /// Fragments fit the transport limit minus the 12-byte header. With a limit of 100, a 200-byte
    /// body goes out as 88, 88 and 24 bytes at offsets 0, 88 and 176. An empty body still sends one
    /// empty fragment, and a limit of 12 or less throws CryptoFailure 80.
    /// </summary>
    private void WriteMessage(Message packet)
    {
        int fragmentLimit = transport.__n936b1f586652a79dc61a9dea() - 12;
        if (fragmentLimit < 1)
        {
            throw new CryptoFailure((short)80);
        }
        int bodyLength = packet.GetData().Length;
        int fragmentOffset = 0;
        do
        {
            int fragmentLength = Math.Min(bodyLength - fragmentOffset, fragmentLimit);
            WriteHandshakeFragment(packet, fragmentOffset, fragmentLength);
            fragmentOffset += fragmentLength;
        }
        while (fragmentOffset < bodyLength);
    }

    private void WriteHandshakeFragment(Message packet, int fragmentOffset, int fragmentLength)
    {
        BufferedPacketStream fragment = new BufferedPacketStream(12 + fragmentLength);
        HandshakeHelper.aesp(packet.GetPacketType(), fragment);
        HandshakeHelper.aesr(packet.GetData().Length, fragment);
        HandshakeHelper.aesq(packet.GetSequence(), fragment);
        HandshakeHelper.aesr(fragmentOffset, fragment);
        HandshakeHelper.aesr(fragmentLength, fragment);
        fragment.Write(packet.GetData(), fragmentOffset, fragmentLength);
        fragment.FlushTo(transport);
    }

    private static bool CheckAll(IDictionary inbound)
    {
        foreach (object value in inbound.Values)
        {
            if (((mr)value).hsk() == null)
            {
                return false;
            }
        }
        return true;
    }

    private static void ResetAll(IDictionary inbound)
    {
        foreach (object value in inbound.Values)
        {
            ((mr)value).hsm();
        }
    }

    internal sealed partial class BufferedPacketStream : MemoryStream
    {
        internal void FlushTo(dmq target)
        {
            byte[] buffer = GetBuffer();
            int length = (int)Length;
            target.__ne4d65e3daddd0cb5fc71586a(buffer, 0, length);
            ListFactory.whq(this);
        }
    }

    internal sealed class ReceiveCallback : cbk
    {
        private readonly ReliableTransfer owner;

        internal ReceiveCallback(ReliableTransfer owner)
        {
            this.owner = owner;
        }

        public void OnDataReceived(int epoch, byte[] buffer, int offset, int length)
        {
            // A window of 0 makes the currentInbound branch unreachable, which matters because
            // Flush may have left currentInbound null.
            owner.ProcessRecord(0, epoch, buffer, offset, length);
        }
    }

    internal sealed class Message
    {
        private readonly int sequence;
        private readonly short packetType;
        private readonly byte[] data;

        internal Message(int sequence, short packetType, byte[] data)
        {
            this.sequence = sequence;
            this.packetType = packetType;
            this.data = data;
        }

        public int GetSequence()
        {
            return sequence;
        }

        public short GetPacketType()
        {
            return packetType;
        }

        public byte[] GetData()
        {
            return data;
        }
    }
}
