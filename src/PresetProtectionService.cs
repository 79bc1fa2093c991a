internal sealed partial class IntCell : Node
{
    /// <summary>
    /// Holds the cell's only state; the typed accessors, the boxed accessors, Clone and CopyFrom
    /// all read or write it.
    /// </summary>
    private int _value;

    public IntCell(int value) : this()
    {
        _value = value;
    }

    public int GetValue()
    {
        return _value;
    }

    public void SetValue(int value)
    {
        _value = value;
    }

    public override object GetBoxedValue()
    {
        return GetValue();
    }

    /// <summary>
    /// Boxed unsigned, long and floating values are narrowed by an explicit cast, which in an
    /// unchecked context wraps or truncates rather than throwing. For example, a uint of 4294967295
    /// becomes -1 and a double of 3.9 becomes 3. Any other box goes through Convert.ToInt32, which
    /// parses strings, maps a null reference to 0 and throws on values outside the int range.
    /// </summary>
    public override void SetBoxedValue(object value)
    {
        int number;
        switch (value)
        {
            case ushort unsignedShort:
                number = unsignedShort;
                break;
            case uint unsignedInt:
                number = (int)unsignedInt;
                break;
            case long signedLong:
                number = (int)signedLong;
                break;
            case ulong unsignedLong:
                number = (int)unsignedLong;
                break;
            case float single:
                number = (int)single;
                break;
            case double dbl:
                number = (int)dbl;
                break;
            default:
                number = System.Convert.ToInt32(value);
                break;
        }
        SetValue(number);
    }

    /// <summary>
    /// Builds a separate cell carrying the same value and label, so later changes to either cell do
    /// not reach the other.
    /// </summary>
    public override Node Clone()
    {
        IntCell copy = new IntCell();
        copy.SetValue(_value);
        copy.SetLabel(GetLabel());
        return copy;
    }

    /// <summary>
    /// Reads the other node's kind code, casts it to the node class for that code and converts its
    /// value to int. The label is copied before the switch, so an unsupported kind throws
    /// ArgumentOutOfRangeException after this cell's label has already been replaced, while its
    /// value stays as it was.
    /// </summary>
    public override Node CopyFrom(Node other)
    {
        SetLabel(other.GetLabel());
        int value;
        switch (other.GetKind())
        {
            case 0:
                value = (int)((Handle)other).GetValue();
                break;
            case 1:
                value = ((IntCell)other).GetValue();
                break;
            case 3:
                value = (int)((Counter)other).GetValue();
                break;
            case 7:
                value = System.Convert.ToInt32(((Tag)other).GetValue());
                break;
            case 8:
                value = (int)((Amount)other).GetValue();
                break;
            case 12:
                value = ((Ordinal)other).GetValue();
                break;
            case 13:
                value = System.Convert.ToInt32(((Index)other).GetValue());
                break;
            case 14:
                value = (int)((Offset)other).GetValue();
                break;
            case 15:
                // This kind passes through Convert.ToByte, so only values from 0 to 255 are
                // accepted and anything outside that range throws OverflowException.
                value = System.Convert.ToByte(((Weight)other).GetValue());
                break;
            case 16:
                value = ((Slot)other).GetValue();
                break;
            case 17:
                value = ((Mark)other).GetValue();
                break;
            case 19:
                value = System.Convert.ToInt32((object)((Sequence)other).GetValue());
                break;
            case 20:
                // The value is cast to uint and then to int, so in an unchecked context values
                // above int.MaxValue become negative.
                value = (int)(uint)((Size)other).GetValue();
                break;
            case 22:
                value = (int)((Position)other).GetValue();
                break;
            case 26:
                value = ((Marker)other).GetValue();
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
        SetValue(value);
        return this;
    }
}

/// <summary>
/// Pairs an abstract value with a System.Type kept in its own field. Subclasses supply how the
/// value is read, written and compared. Nothing here checks the value against the stored type.
/// </summary>
internal abstract class TypedValue : Component
{
    private System.Type _valueType;

    public abstract object GetValue();

    public abstract void SetValue(object value);

    public abstract bool Matches(TypedValue other);

    public System.Type GetValueType()
    {
        return _valueType;
    }

    public void SetValueType(System.Type valueType)
    {
        _valueType = valueType;
    }
}

/// <summary>
/// Holds a kind byte, a length and a payload as independent fields, and nothing ties the length to
/// the payload.
/// </summary>
internal sealed class Header22
{
    private byte _kind;
    private int _length;
    private Payload _payload;

    public byte GetKind()
    {
        return _kind;
    }

    public void SetKind(byte kind)
    {
        _kind = kind;
    }

    public int GetLength()
    {
        return _length;
    }

    public void SetLength(int length)
    {
        _length = length;
    }

    public Payload GetPayload()
    {
        return _payload;
    }

    public void SetPayload(Payload payload)
    {
        _payload = payload;
    }
}

/// <summary>
/// Derives key bytes with the platform Rfc2898DeriveBytes when it works and with ManagedDeriveBytes
/// otherwise, using the same password, salt and iteration count for both.
/// </summary>
internal sealed class FallbackDeriveBytes : System.Security.Cryptography.DeriveBytes
{
    /// <summary>
    /// The flag is static, so once any instance sees the platform deriver fail, every instance
    /// created afterwards goes straight to the managed one. Volatile makes the change visible
    /// across threads.
    /// </summary>
    private static volatile bool _platformUnavailable;
    private System.Security.Cryptography.DeriveBytes _inner;
    /// <summary>
    /// The inputs are kept so a managed deriver can be rebuilt later if the platform one fails
    /// after construction.
    /// </summary>
    private readonly byte[] _password;
    private readonly byte[] _salt;
    private readonly int _iterations;

    public FallbackDeriveBytes(byte[] password, byte[] salt, int iterations)
    {
        _password = password;
        _salt = salt;
        _iterations = iterations;
        if (!_platformUnavailable)
        {
            try
            {
                _inner = new System.Security.Cryptography.Rfc2898DeriveBytes(password, salt, iterations);
            }
            catch
            {
                _platformUnavailable = true;
            }
        }
        // If construction failed or the flag was already set, the managed deriver is used instead,
        // so _inner is non-null once the constructor returns.
        if (_inner == null)
        {
            _inner = new ManagedDeriveBytes(password, salt, iterations);
        }
    }

    /// <summary>
    /// If the platform deriver throws or is unavailable, a managed deriver is built once from the
    /// stored password, salt and iterations and gives this and every later call's bytes, taken from
    /// its start. This assumes both derivers produce the same output stream for the same inputs.
    /// </summary>
    public override byte[] GetBytes(int count)
    {
        byte[] result = null;
        // The flag can also be set by another instance. In that case this instance's platform
        // deriver is skipped and a fresh managed deriver starts its output from the beginning.
        if (!_platformUnavailable)
        {
            try
            {
                result = _inner.GetBytes(count);
            }
            catch
            {
                _platformUnavailable = true;
            }
        }
        if (result == null)
        {
            if (!(_inner is ManagedDeriveBytes))
            {
                _inner = new ManagedDeriveBytes(_password, _salt, _iterations);
            }
            result = _inner.GetBytes(count);
        }
        return result;
    }

    /// <summary>
    /// The derived stream cannot be restarted. A new instance is needed to produce the same bytes
    /// again.
    /// </summary>
    public override void Reset()
    {
        throw new System.NotSupportedException();
    }
}

/// <summary>
/// Wraps a reference to another node. Neither copying method duplicates that node, so the original
/// and the copy share the same inner object.
/// </summary>
internal sealed class NodeWrapper : Component
{
    private Node _inner;

    public Node GetInner()
    {
        return _inner;
    }

    public void SetInner(Node inner)
    {
        _inner = inner;
    }

    public override Node CopyFrom(Node other)
    {
        // The label is taken before the kind check, so a node of any kind other than 2 throws only
        // after the label has been overwritten.
        SetLabel(other.GetLabel());
        if (other.GetKind() == 2)
        {
            SetInner(((NodeWrapper)other).GetInner());
        }
        else
        {
            throw new System.ArgumentOutOfRangeException();
        }
        return this;
    }

    public override Node Clone()
    {
        NodeWrapper copy = new NodeWrapper();
        copy.SetInner(GetInner());
        copy.SetLabel(GetLabel());
        return copy;
    }
}

internal sealed partial class ByteList : Buffer2, System.IDisposable
{
    /// <summary>
    /// Each stored byte is encoded together with its own position. GetByte must decode with the
    /// same index that was used when the byte was written.
    /// </summary>
    private System.Collections.Generic.List<byte> _bytes = new System.Collections.Generic.List<byte>();

    public ByteList()
    {
    }

    public int Count
    {
        get { return _bytes.Count; }
    }

    public void Clear()
    {
        _bytes.Clear();
    }

    public Buffer2 CreateNew()
    {
        return new ByteList();
    }

    /// <summary>
    /// After Dispose the list reference is null, so any later call to Count, GetByte or SetByte
    /// throws NullReferenceException.
    /// </summary>
    public void Dispose()
    {
        Clear();
        _bytes = null;
    }

    public void GetByte(int index, out byte value)
    {
        value = DecodeByte(_bytes[index], index);
    }

    /// <summary>
    /// Writing past the end pads the gap with encoded zeros. For example, with Count 2 and index 4,
    /// encoded zeros are added at positions 2 and 3, then the value at 4. An index below Count
    /// overwrites in place, and a negative index makes the list indexer throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void SetByte(int index, ref byte value)
    {
        int position = _bytes.Count;
        while (true)
        {
            if (position > index)
            {
                _bytes[index] = EncodeByte(value, index);
                return;
            }
            if (position == index)
            {
                _bytes.Add(EncodeByte(value, position));
                return;
            }
            _bytes.Add(EncodeByte(0, position));
            position++;
        }
    }
}

internal sealed class RequestBuilder2 : Operation
{
    private Context _context;

    /// <summary>
    /// Bind has to run before Build. The cast throws InvalidCastException if the load context is
    /// not a Context.
    /// </summary>
    public void Bind(LoadContext context)
    {
        _context = (Context)context;
    }

    /// <summary>
    /// Builds a header from the input's three parts with no block and a zero field, derives a block
    /// from that header and the context key, opens a stream from the header and block, and returns
    /// a Reader over a Writer and a Range that share the same input.
    /// </summary>
    public Reader Build()
    {
        Mode mode = Mode.Default;
        Input2 input = _context.GetInput();
        Header2 header = new Header2(input.GetFirst(), input.GetSecond(), (DataBlock)null, 0, input.GetThird());
        DataBlock block = mode.DeriveBlock(header, _context.GetKey());
        return new Reader(new Writer(mode.CreateStream(header, block), input), new Range(block, input));
    }
}

/// <summary>
/// Writes BER constructed encodings in indefinite-length form: each opening is a tag byte followed
/// by 0x80, and each opening must later be closed by a pair of zero bytes.
/// </summary>
internal abstract class FramedStream : StreamBase
{
    private bool _tagged;
    private bool _isExplicit;
    private int _tagNo;

    protected FramedStream(System.IO.Stream output, int tagNo, bool isExplicit) : base(output)
    {
        _tagged = true;
        _isExplicit = isExplicit;
        _tagNo = tagNo;
    }

    public override void Visit(BaseNode node)
    {
        node.EncodeTo(GetOutput());
    }

    public override void Visit(Asn1Object node)
    {
        node.EncodeTo(GetOutput());
    }

    public override System.IO.Stream GetStream()
    {
        return GetOutput();
    }

    public override void Finish()
    {
        WriteTrailer();
    }

    /// <summary>
    /// The 0x80 length octet marks indefinite length, so the content ends at a 00 00
    /// end-of-contents pair instead of a stated length.
    /// </summary>
    private void WriteOpening(int tag)
    {
        GetOutput().WriteByte((byte)tag);
        GetOutput().WriteByte((byte)128);
    }

    /// <summary>
    /// The context-specific class bit 0x80 is combined with the tag number, which only fits the
    /// single-byte form for numbers below 31. Explicit tagging wraps the real tag: with tagNo 3 and
    /// tag 0x30 it writes A3 80 30 80. Implicit tagging replaces the tag but keeps its constructed
    /// bit 0x20: tag 0x30 gives A3 80, and tag 0x04 gives 83 80.
    /// </summary>
    protected void WriteHeader(int tag)
    {
        if (_tagged)
        {
            int tagNo = _tagNo | 128;
            if (_isExplicit)
            {
                WriteOpening(tagNo | 32);
                WriteOpening(tag);
                return;
            }
            if ((tag & 32) != 0)
            {
                WriteOpening(tagNo | 32);
                return;
            }
            WriteOpening(tagNo);
            return;
        }
        WriteOpening(tag);
    }

    protected void CopyStream(System.IO.Stream source)
    {
        StreamCopier.Copy(source, GetOutput());
    }

    /// <summary>
    /// Writes one end-of-contents pair for each opening written by WriteHeader. Explicit tagging
    /// opened two, so it needs two pairs. Finish calls this, so no content may follow it.
    /// </summary>
    protected void WriteTrailer()
    {
        GetOutput().WriteByte((byte)0);
        GetOutput().WriteByte((byte)0);
        if (_tagged && _isExplicit)
        {
            GetOutput().WriteByte((byte)0);
            GetOutput().WriteByte((byte)0);
        }
    }
}

/// <summary>
/// Fluent builder whose start and end default to known identifiers, while the parameters stay null
/// and the flag stays false unless set. Build can be called repeatedly, and each call makes a new
/// Descriptor from the current fields.
/// </summary>
internal sealed class SpanBuilder
{
    private Identifier _startParameter;
    private Identifier _endParameter;
    private bool _flag;
    private Identifier _start = KnownIds.DefaultStart;
    private Identifier _end = KnownIds.DefaultEnd;

    public SpanBuilder()
    {
    }

    public Descriptor Build()
    {
        return new Descriptor(_start, _startParameter, _end, _endParameter, _flag);
    }

    public SpanBuilder WithEnd(Identifier end)
    {
        _end = end;
        return this;
    }

    /// <summary>
    /// Leaves any earlier start parameter in place. For example, WithStart(a, p) followed by
    /// WithStart(b) builds with start b and parameter p.
    /// </summary>
    public SpanBuilder WithStart(Identifier start)
    {
        _start = start;
        return this;
    }

    public SpanBuilder WithStart(Identifier start, Identifier parameter)
    {
        _start = start;
        _startParameter = parameter;
        return this;
    }

    public SpanBuilder WithFlag(bool flag)
    {
        _flag = flag;
        return this;
    }
}


/// <summary>
/// Stores a byte blob in a dictionary under key 12 in encoded form, and reads it back. Decode
/// reverses Encode.
/// </summary>
internal abstract class BlobStore
{
    public static void SetBlob(System.Collections.IDictionary values, byte[] data)
    {
        values[12] = Encode(data);
    }

    public static byte[] GetBlob(System.Collections.IDictionary values)
    {
        // A missing entry gives null here, so GetBlob returns null rather than throwing.
        byte[] encoded = Serializer.GetBytes(values, 12);
        if (encoded != null)
        {
            return Decode(encoded);
        }
        return null;
    }

    public static byte[] Encode(byte[] data)
    {
        if (data == null)
        {
            throw new FormatError((byte)80);
        }
        return Serializer.Encode(data);
    }

    public static byte[] Decode(byte[] data)
    {
        if (data == null)
        {
            throw new System.ArgumentNullException(StringTable.Get(928589241));
        }
        // The stream is created read-only over the caller's array, and it is disposed once the
        // octets have been read.
        System.IO.MemoryStream stream = new System.IO.MemoryStream(data, false);
        byte[] result = Serializer.ReadOctets(stream);
        Disposer.Dispose(stream);
        return result;
    }

    public static DataBlock ReadData(System.IO.Stream stream)
    {
        return new DataBlock(1, Serializer.ReadValue(stream));
    }

    public static void WriteData(DataBlock data, System.IO.Stream stream)
    {
        Serializer.Write(Converter.ToValue(data), stream);
    }

    /// <summary>
    /// The unsigned subtraction limits the result to codes 49178 through 49186 inclusive. For
    /// example, 49186 gives 8, which is true, while 49177 wraps to uint.MaxValue, which is false.
    /// </summary>
    public static bool IsKnownCode(int code)
    {
        return (uint)(code - 49178) <= 8u;
    }
}

/// <summary>
/// A two-element structure of an identifier followed by attribute data. It is built either directly
/// or from a sequence of exactly two items.
/// </summary>
internal sealed class NameValuePair : BaseNode
{
    private readonly Identifier _name;

    private readonly AttributeInfo _data;

    private NameValuePair(ArrayValue sequence)
    {
        if (sequence.Count != 2)
        {
            throw new System.ArgumentException(StringTable.Get(928770065));
        }
        _name = Identifier.GetInstance((object)sequence[0]);
        _data = AttributeInfo.GetInstance((object)sequence[1]);
    }

    public NameValuePair(Identifier name, AttributeInfo data)
    {
        _name = name;
        _data = data;
    }

    public static readonly Identifier NameKey = new Identifier(StringTable.Get(928770246));

    public static readonly Identifier ValueKey = new Identifier(StringTable.Get(928757376));

    /// <summary>
    /// Returns an existing pair as it is, parses a sequence into a new pair, and rejects anything
    /// else with an ArgumentException that includes the value's type name.
    /// </summary>
    public static NameValuePair Parse(object value)
    {
        if (value is NameValuePair pair)
        {
            return pair;
        }
        if (value is ArrayValue sequence)
        {
            return new NameValuePair(sequence);
        }
        throw new System.ArgumentException(StringTable.Get(928710795) + ListFactory.GetTypeName(value), StringTable.Get(928770285));
    }

    public Identifier GetName()
    {
        return _name;
    }

    public AttributeInfo GetData()
    {
        return _data;
    }

    /// <summary>
    /// Emits the name before the data, the same order the sequence constructor reads them in.
    /// </summary>
    public override Asn1Object ToAsn1Object()
    {
        return new BufferAdapter(new BaseNode[] { _name, _data });
    }

    public override string ToString()
    {
        return StringTable.Get(928770274) + _name.Id + StringTable.Get(928724049);
    }
}

public static class NtpClock
{
    /// <summary>
    /// Once a fetch succeeds, the snapshot is reused for the rest of the process and never fetched
    /// again. A failed fetch leaves it null, so the next call tries again.
    /// </summary>
    private static TimedSnapshot _cached;
    private static readonly string _source = StringTable.Get(928555745);
    private static readonly ClientFactory _factory = new ClientFactory(_source, default(System.Nullable<System.TimeSpan>), default(System.Nullable<int>));

    private static TimedSnapshot GetSnapshot()
    {
        try
        {
            if ((object)_cached != null)
            {
                return _cached;
            }
            _cached = _factory.Fetch();
        }
        catch (System.Exception)
        {
        }
        return _cached;
    }

    /// <summary>
    /// Makes up to the given number of tries, logging each exception and moving on to the next try.
    /// The result is null if attempts is zero or less, or if every try fails.
    /// </summary>
    public static System.Nullable<System.DateTimeOffset> GetNetworkTime(int attempts)
    {
        for (int attempt = 0; attempt < attempts; attempt++)
        {
            try
            {
                GetSnapshot();
                if ((object)_cached != null)
                {
                    _cached.GetLocalExpiry();
                    return _cached.GetUtcExpiry();
                }
                // With no snapshot available, the time comes from a direct query to a time server.
                return QueryServer(StringTable.Get(928555660));
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Error(StringTable.Get(928555669) + ex.Message);
            }
        }
        return default(System.Nullable<System.DateTimeOffset>);
    }

    public static System.DateTimeOffset QueryServer(string host)
    {
        byte[] ntpData = new byte[48];
        // Sets the first byte of the 48-byte SNTP request to 0x1B: leap indicator 0, version 3 and
        // mode 3, which marks a client request.
        ntpData[0] = 27;
        // Uses the first address that DNS returns, on the standard NTP port 123.
        System.Net.IPEndPoint endPoint = new System.Net.IPEndPoint(System.Net.Dns.GetHostEntry(host).AddressList[0], 123);
        try
        {
            using (System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp))
            {
                socket.Connect(endPoint);
                // A lost reply or a silent server ends Receive after 3 s with an exception, so the
                // caller's attempt loop can try again.
                socket.ReceiveTimeout = 3000;
                socket.Send(ntpData);
                socket.Receive(ntpData);
                socket.Close();
            }
            // Bytes 40 to 47 of the reply hold the transmit timestamp: whole seconds since 1900,
            // then a fraction in units of 2^-32 seconds. Both are big-endian, so their byte order
            // is reversed below.
            ulong intPart = System.BitConverter.ToUInt32(ntpData, 40);
            ulong fractPart = System.BitConverter.ToUInt32(ntpData, 44);
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);
            // For example, a fraction of 2147483648 is half a second, so it adds 500 ms. Even the
            // largest fraction times 1000 still fits in a ulong.
            ulong milliseconds = intPart * 1000ul + fractPart * 1000ul / 4294967296ul;
            // Timestamps count from the start of 1900 in UTC, which is the base of the first NTP
            // era.
            System.DateTime epoch = new System.DateTime(1900, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return epoch.AddMilliseconds((double)(long)milliseconds);
        }
        catch (System.Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Reverses the order of the low four bytes and ignores any higher bits. For example,
    /// 0x11223344 becomes 0x44332211.
    /// </summary>
    private static uint SwapEndianness(ulong value)
    {
        return (uint)(((value & 255ul) << 24) + ((value & 65280ul) << 8) + ((value & 16711680ul) >> 8) + ((value & 4278190080ul) >> 24));
    }
}
