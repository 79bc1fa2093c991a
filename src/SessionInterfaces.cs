using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Threading.Tasks;


internal interface IConnectionState
{
    ConnectionInfo GetConnectionInfo();
    bool IsConnected();
}

/// <summary>
/// A channel is also a log sink, so the logging lifecycle methods apply to channels too.
/// </summary>
internal interface ISessionChannel : ILogSink
{
    void Bind(ChannelConfig config);
    ICipherState GetCipherState();
    Credential GetRequest();
    Credential GetResponse();
    bool IsActive();
    int[] GetCounts();
    byte[] GetPayload();
    IDictionary GetProperties();
    void SetRequest(Credential request);
    void SetPayload(byte[] payload);
    void SetCount(int count);
    void SetFlag(byte flag);
    void SetProperties(IDictionary properties);
    void SetItems(IList items);
    IBufferSink GetHeader();
    IPacketFactory GetBody();
    IList GetItems();
    void SetHandler(ChannelHandler handler);
}

internal interface IFilterSource : ITyped
{
    FilterResult Select(Predicate<RequestContext> predicate);
}

internal interface IResettable
{
    void Reset();
}

internal interface IPacketFactory
{
    void Bind(BufferBinding binding);
    PacketSegment Create(PacketHeader header);
}

internal interface IInputSource
{
    bool HasMore();
    byte[] ReadAll();
    int GetLength();
}

internal interface IChainLink : IChainNode
{
    IChainNode GetNext();
}

internal interface ILogSink
{
    void SetOptions(LogOptions options);
    void Start();
    int GetStatus();
    bool IsRunning();
    bool IsClosed();
    void SetEnabled(bool enabled);
    LogFilter GetFilter();
    LogWriter GetWriter();
    /// <summary>
    /// level and code are bytes, so both are limited to 0 through 255.
    /// </summary>
    void LogError(byte level, byte code, string message, Exception exception);
    void LogEvent(byte level, byte code);
    void Stop();
}

internal interface IServiceContext
{
    CipherState GetConfig();
    ProtocolVersionInfo GetScope();
}

internal interface IFlushable
{
    void Reset();
}

internal interface IStreamSource
{
    Stream OpenStream();
    byte[] ReadBytes();
}

internal interface ISessionState : ISessionBase
{
    void Bind(HandshakeContext context);
    CertificateChain GetChain();
    IList GetEntries();
    bool IsReady();
    IDictionary GetProperties();
    IList GetHeaders();
    void SetRequest(ProtocolVariant request);
    void SetChain(CertificateChain chain);
    void SetPayload(byte[] payload);
    void SetCount(int count);
    void SetOptions(SessionOptions options);
    void SetProperties(IDictionary properties);
    void SetItems(IList items);
    IDigestBuffer GetDigest();
    CipherSuite GetCipher();
    KeyInfo GetKeyInfo();
    SignatureInfo GetSignature();
    HandshakeResult GetBody();
    IList GetItems();
    void SetHandler(SessionHandler handler);
}

internal interface INamed
{
    string GetName();
}

internal interface IBufferSink
{
    void Initialize(ISessionKeys keys);
    void Reset();
    void Add(PacketSegment segment);
    void Bind(BufferBinding binding);
    bool IsFull();
    byte[] GetBytes();
    void Clear();
    void SetStream(Stream stream);
    void Prepend(PacketHeader header);
    void Commit();
    void Remove(PacketSegment segment);
    void Unbind(BufferBinding binding);
    void CopyFrom(Stream stream);
    void CopyTo(Stream stream);
    byte[] GetHash();
}


internal interface IPolicyProvider
{
    Identifier GetPolicy();
    BaseNode GetRules();
}

internal interface IIndexedList
{
    int GetCount();
    int[] GetIndices();
}

internal interface IStreamCodecProvider : IStreamProvider
{
    CipherParameters GetCodec();
}

internal interface IBymTarget : IValueSource
{
    int GetValue();
}

internal interface IRecordWriter
{
    void Bind(CipherParameters parameters);
    int GetPosition();
    /// <summary>
    /// Writes at an explicit offset; GetPosition reports the writer's current position separately.
    /// </summary>
    void WriteAt(CipherParameters parameters, byte[] data, int offset);
}

internal interface IErrorFormatter
{
    object Format(ErrorInfo error);
}

internal interface ICharSource
{
    char[] ReadChars();
}
