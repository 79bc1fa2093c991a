internal sealed class TransformBuilder
{
    private readonly CipherEngine? _engine;
    private readonly StreamCipher _cipher;
    private byte[]? _key;
    /// <summary>
    /// Defaults used until WithBufferSize or WithBlockSize changes them.
    /// </summary>
    private int _bufferSize = 256;
    private int _blockSize = 256;

    public TransformBuilder(CipherEngine engine, bool flag)
    {
        _engine = engine;
        _cipher = new CipherStreamCore(engine, flag);
    }

    public TransformBuilder(StreamCipher cipher)
    {
        // No engine here: sessions built from this builder receive a null engine.
        _engine = null;
        _cipher = cipher;
    }

    /// <summary>
    /// The With methods mutate and return this same builder; values are read when a Create method
    /// runs, so later changes affect only sessions created afterwards.
    /// </summary>
    public TransformBuilder WithKey(byte[] key)
    {
        // Stored by reference and passed as-is to every factory; without WithKey the factories get
        // null.
        _key = key;
        return this;
    }

    public TransformBuilder WithBufferSize(int bufferSize)
    {
        _bufferSize = bufferSize;
        return this;
    }

    public TransformBuilder WithBlockSize(int blockSize)
    {
        _blockSize = blockSize;
        return this;
    }

    public CipherSession CreateWriter(KeyMaterial material, byte[] data, bool flag)
    {
        return new CipherSession(_engine, _cipher.Create(_blockSize), new WriterTransformFactory(material, data, _key, _bufferSize), flag);
    }

    public CipherSession CreateReader(IHashEngine hash, int size, byte[] data, bool flag)
    {
        return new CipherSession(_engine, _cipher.Create(_blockSize), new ReaderTransformFactory(hash, size, data, _key, _bufferSize), flag);
    }

    public CipherSession CreateStream(IOutputStream output, byte[] data, bool flag)
    {
        return new CipherSession(_engine, _cipher.Create(_blockSize), new SourceTransformFactory(output, data, _key, _bufferSize), flag);
    }

    /// <summary>
    /// The three factories differ only in what checks the input: an output stream, a hash engine
    /// with a size, or key material; each Create call builds a new verifier.
    /// </summary>
    private sealed class SourceTransformFactory : IVerifierFactory
    {
        private readonly IOutputStream _output;
        private readonly byte[] _data;
        private readonly byte[]? _key;
        private readonly int _bufferSize;

        public SourceTransformFactory(IOutputStream output, byte[] data, byte[]? key, int bufferSize)
        {
            _output = output;
            _data = data;
            _key = key;
            _bufferSize = bufferSize;
        }

        public IHashVerifier Create(IInputSource input)
        {
            return new StreamSourceVerifier(_output, _bufferSize, input, _key, _data);
        }
    }

    private sealed class ReaderTransformFactory : IVerifierFactory
    {
        private readonly IHashEngine _hash;
        private readonly int _size;
        private readonly byte[] _data;
        private readonly byte[]? _key;
        private readonly int _bufferSize;

        public ReaderTransformFactory(IHashEngine hash, int size, byte[] data, byte[]? key, int bufferSize)
        {
            _hash = hash;
            _size = size;
            _data = data;
            _key = key;
            _bufferSize = bufferSize;
        }

        public IHashVerifier Create(IInputSource input)
        {
            return new DigestVerifier(_hash, _size, _bufferSize, input, _key, _data);
        }
    }

    private sealed class WriterTransformFactory : IVerifierFactory
    {
        private readonly KeyMaterial _material;
        private readonly byte[] _data;
        private readonly byte[]? _key;
        private readonly int _bufferSize;

        public WriterTransformFactory(KeyMaterial material, byte[] data, byte[]? key, int bufferSize)
        {
            _material = material;
            _data = data;
            _key = key;
            _bufferSize = bufferSize;
        }

        public IHashVerifier Create(IInputSource input)
        {
            return new KeyMaterialVerifier(_material, _bufferSize, input, _key, _data);
        }
    }
}
