using System;

internal interface IDigestBuffer
{
    void Reset();
    void Update(byte[] data);
    byte[] GetDigest();
    /// <summary>
    /// Named apart from GetDigest so callers can hold a result that later Update or Reset calls do
    /// not change.
    /// </summary>
    byte[] GetDigestCopy();
}

internal interface ICipherEngine
{
    void Initialize(ISessionKeys keys);
    byte[] Encrypt(ServerAddress address, byte[] data);
    /// <summary>
    /// Each WithContext overload takes an explicit KeyContext in place of the one the engine was
    /// initialised with.
    /// </summary>
    byte[] EncryptWithContext(KeyContext context, ServerAddress address, byte[] data);
    bool Verify(byte[] data, ServerAddress address, byte[] signature);
    bool VerifyWithContext(KeyContext context, byte[] data, ServerAddress address, byte[] signature);
    CryptoTransformer CreateEncryptor(ServerAddress address);
    CryptoTransformer CreateEncryptorWithContext(KeyContext context, ServerAddress address);
    CryptoTransformer CreateDecryptor(ServerAddress address);
    CryptoTransformer CreateDecryptorWithContext(KeyContext context, ServerAddress address);
    /// <summary>
    /// Checked before creating an encryptor or decryptor for the address.
    /// </summary>
    bool IsSupported(ServerAddress address);
}

internal interface IHashVerifier
{
    int GetSize();
    /// <summary>
    /// The strict flag changes how the comparison is done, and the result is an int rather than a
    /// bool.
    /// </summary>
    int Verify(byte[] expected, byte[] actual, bool strict);
    void Append(byte[] data);
}

internal interface ICompressionStream
{
    string GetName();
    void Configure(bool forEncryption, CipherParameters parameters);
    void WriteByte(byte value);
    void WriteBytes(byte[] buffer, int offset, int count);
    /// <summary>
    /// Returns the number of bytes written into output at outputOffset.
    /// </summary>
    int WriteByteAt(byte value, byte[] output, int outputOffset);
    /// <summary>
    /// Returns the number of bytes written, which may differ from count.
    /// </summary>
    int Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
    int ReadInto(byte[] output, int outputOffset);
    byte[] GetOutput();
    int GetBound(int length);
    /// <summary>
    /// GetBound and GetRequiredSize let callers size output buffers before calling Transform or
    /// ReadInto.
    /// </summary>
    int GetRequiredSize(int length);
    void Flush();
}

internal interface IValueNodeConverter
{
    ValueNode Convert(ValueNode value);
}

internal interface IChainedVector : IEncryptionContext
{
    /// <summary>
    /// The contexts form a chain; GetNext walks it and GetLength gives its size.
    /// </summary>
    IEncryptionContext GetNext();
    int GetLength();
}

internal interface IStreamFactory
{
    WrappedData Open(byte[] data);
}

internal interface IKeyedCodec : HandshakeMessage
{
    byte[] Decode(byte[] data);
    SignatureScheme GetKeyInfo();
    IStreamSource GetStream();
}

internal interface IKeyStore
{
    IPeerOptions GetCertificates();
    IRandomSource GetSigner();
    SessionState GetSessionState();
    bool HasKey();
    ProtocolVariant[] GetKeys();
    ProtocolVariant GetPrimaryKey();
    ProtocolVariant GetSubjectKey();
    ProtocolVariant GetIssuerKey();
    CertificateChain GetChain();
    CertificateChain GetRoots();
    object GetTag();
    void SetTag(object tag);
    byte[] GetRandomBytes(int count);
    /// <summary>
    /// Derive and DeriveAlternate both take a label, a seed and the number of bytes to produce.
    /// </summary>
    byte[] Derive(string label, byte[] seed, int length);
    byte[] DeriveAlternate(string label, byte[] seed, int length);
}

internal interface IRandomSource
{
    byte[] NextBytes(int count);
}

internal interface IVerifierFactory
{
    IHashVerifier CreateVerifier(IInputSource source);
}

internal interface ITransformBlock
{
    int GetInputSize();
    /// <summary>
    /// Transform handles whole blocks, while TransformFinal handles the trailing data and must be
    /// called last.
    /// </summary>
    int Transform(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
    int GetOutputSize();
    int TransformFinal(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
}

internal interface IEncryptionContext
{
    KeyMaterial GetKeyMaterial();
    int GetVersion();
}

internal interface IKeyDeriver
{
    KeyMaterial Derive(byte[] secret, byte[] salt, byte[] info);
}

internal interface IEnvelopeTransform
{
    Envelope Transform(Envelope envelope, KeyMaterial key);
}

internal interface ICompressionSink : ICompressionStream
{
    int GetLevel();
    IHashEngine GetHashEngine();
}

internal interface ITokenDecoder
{
    DecodedToken Decode(Identifier identifier, CacheStrategy strategy, byte[] data);
}

internal interface IKeyExchange
{
    bool IsComplete();
    void Initialize(KeyMaterial key, CipherEngine engine);
    void InitializeWithKey(KeyMaterial privateKey, KeyMaterial publicKey, byte[] data);
    KeyMaterial GetSharedSecret();
}

internal interface ICipherState
{
    NonceState GetNonceState();
    byte[] GetNonce();
    /// <summary>
    /// Once Invalidate has run, IsValid is expected to report false, so callers should check it
    /// before using the nonce.
    /// </summary>
    void Invalidate();
    bool IsValid();
}

internal interface IRecordFactory
{
    RecordLayer CreateRecord(int type);
    RecordLayer CreateRecordWithKey(int type, KeyInfo key);
    RecordLayer CreateOptionsRecord(int type, RecordOptions options);
    RecordLayer CreateRecordFromKey(int type, KeyInfo key);
    RecordLayer CreateRecordFromOptions(int type, RecordOptions options);
    RecordLayer CreateEmptyRecord(int type);
    RecordLayer CreateHeaderRecord(int type);
    /// <summary>
    /// Each factory method takes a numeric record type first; the extra arguments decide which
    /// keying material is bound.
    /// </summary>
    RecordLayer CreateTrailerRecord(int type, SigningKey key);
    RecordLayer CreateFooterRecord(int type);
    RecordLayer CreateSignedRecord(int type, SigningKey key);
    RecordLayer CreateDigestRecord(int type, IDigestBuffer digest, KeyInfo key);
    RecordLayer CreateBlockRecord(int type, IBlockCipher cipher, RecordOptions options, SigningKey key);
    RecordLayer CreateCounterRecord(int type);
    RecordLayer CreateCipherRecord(int type, CipherSuite suite, SignatureInfo signature);
    RecordLayer CreateWrappedRecord(int type, WrappedData data);
}


internal interface IDeflateStream
{
    string GetName();
    void Configure(bool forEncryption, CipherParameters parameters);
    int GetInputCount();
    int GetOutputCount();
    byte[] Process(byte[] input, int offset, int count);
}

internal interface IBigNumber
{
    byte[] ToBytes(int length, byte[] output, int offset, int count);
    IBigNumber Combine(int mode, string label, byte[] data, int offset);
    void Normalize();
    byte[] Modulo(Modulus modulus);
    byte[] Negate();
    IBigNumber Shift(int bits, byte[] data, int offset);
    IBigNumber Power(int exponent, IBigNumber value);
    bool IsZero();
}

internal interface IBlockCipher
{
    byte[] GetBlockSize();
    byte[] Process(byte[] data);
}

internal interface ISessionKeys
{
    StreamCipherBase GetSessionId();
    CipherEngine GetHandshake();
    SessionData GetSessionData();
    bool HasKey();
    Credential GetPrimaryKey();
    Credential GetBackupKey();
    ICipherState GetChain();
    object GetTag();
    void SetTag(object tag);
    byte[] DeriveKey(string label, byte[] seed, int length);
}

internal interface IHashEngine
{
    string GetName();
    void Configure(bool forEncryption, CipherParameters parameters);
    int GetDigestLength();
    bool IsFinal();
    /// <summary>
    /// Writes the digest into output at outputOffset and returns the number of bytes written.
    /// </summary>
    int Hash(byte[] input, int inputOffset, byte[] output, int outputOffset);
    void Flush();
}

internal interface IPeerOptions
{
    bool AllowRetry();
    bool AllowResume();
    bool AllowRenegotiate();
    bool HasFlag(int flag);
    bool IsEnabled(int feature);
    bool IsSupported(int feature);
    bool IsAllowed(int feature);
    bool IsRequired(int feature);
    bool AllowCompression();
    bool IsVersionSupported(short version);
    bool IsSchemeSupported(SignatureScheme scheme);
    bool IsCipherAllowed(int cipher);
    bool AllowFallback();
    IBigNumber CreateNumber(byte[] data);
    IBigNumber CreateHashFromKey(ProtocolVariant variant);
    CipherEngine GetHandshake();
    Signer CreateSignature(byte[] data);
    CipherInstance CreateCipher(CipherSpec spec, int keyLength, int ivLength);
    HashInstance CreateHash(RecordOptions options);
    MacAlgorithm CreateMac(SigningKey key);
    IBigNumber CloneNumber(IBigNumber value);
    ByteTarget GetSlot(int index);
    /// <summary>
    /// GetCounterCopy is kept separate from GetCounter so callers can get an instance apart from
    /// the shared one.
    /// </summary>
    IBymTarget GetCounter(int index);
    IBymTarget GetCounterCopy(int index);
    IRandomSource CreateRandom(byte[] seed);
    KeyExchangeInstance CreateKeyExchange(KeyExchangeParams parameters);
    SessionInstance CreateSession(KeyExchangeParams parameters, KeyMaterial key);
    IKeyDeriver CreateKeyDeriver(KeyExchangeParams parameters);
    IBigNumber CreateBuffer(int size);
}

internal interface ISizedCipher
{
    int Size { get; }

    /// <summary>
    /// The sequence number and record type are passed with every call, so each record is processed
    /// with its own position.
    /// </summary>
    byte[] Encrypt(long sequence, short type, byte[] data, int offset, int count);
    /// <summary>
    /// Decrypt also takes a length and an extra buffer that Encrypt has no equivalent for.
    /// </summary>
    byte[] Decrypt(long sequence, short type, byte[] data, int offset, int count, int length, byte[] extra);
}
