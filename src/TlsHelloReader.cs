/*
 * Recognizes and parses the opening handshake message of an SSLv2 or TLS connection by peeking at
 * a stream, returning a ClientHelloInfo or ServerHelloInfo, or null when the bytes are missing or
 * do not match. Both readers look at the first byte: a set high bit selects the SSLv2 layout, 22
 * selects a TLS handshake record, and anything else gives null. Fields are pulled through a
 * BufferedRecordReader that each branch asks to buffer a known byte count before reading it. The
 * TLS branches pass the same reader on to ReadExtensionsAsync, so extension parsing continues from
 * where the fixed fields ended.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// 握手记录解析器（SSLv2 / TLS Hello）
/// </summary>
internal sealed class TlsHelloReader
{
    /// <summary>
    /// 读取客户端Hello，无法识别时返回null
    /// </summary>
    public static async Task<ClientHelloInfo?> ReadClientHelloAsync(IPeekStream source, IBufferPool bufferPool, CancellationToken token)
    {
        // A result of -1 means no byte could be peeked, so there is nothing to parse.
        int recordType = await source.PeekByteAsync(0, token);
        if (recordType == -1)
            return null;

        // In the SSLv2 header the low 7 bits of this byte are the high part of the record length;
        // for example 0x80 followed by 0x2E gives 46.
        if ((recordType & 128) == 128)
        {
            // SSLv2 记录
            var reader = new BufferedRecordReader(source, 1);
            // The 10 bytes are the second length byte, message type, two version bytes and three
            // 16-bit lengths.
            if (!await reader.ReadAsync(10, token))
                return null;

            int recordLength = ((recordType & 127) << 8) + reader.ReadByte();
            if (recordLength < 9)
                return null;

            // Only message type 1, the client hello, is accepted here.
            if (reader.ReadByte() != 1)
                return null;

            int majorVersion = reader.ReadByte();
            int minorVersion = reader.ReadByte();
            // SSLv2 cipher specs take 3 bytes each, so a field of 9 gives 3 ciphers.
            int cipherCount = reader.ReadUInt16() / 3;
            int sessionIdLength = reader.ReadUInt16();
            int randomLength = reader.ReadUInt16();

            if (!await reader.ReadAsync(cipherCount * 3 + sessionIdLength + randomLength, token))
                return null;

            var ciphers = new int[cipherCount];
            for (int i = 0; i < ciphers.Length; i++)
            {
                // Three bytes are joined big-endian into one 24-bit cipher value.
                ciphers[i] = (reader.ReadByte() << 16) + (reader.ReadByte() << 8) + reader.ReadByte();
            }

            byte[] sessionId = reader.ReadBytes(sessionIdLength);
            byte[] random = reader.ReadBytes(randomLength);

            return new ClientHelloInfo(2, majorVersion, minorVersion, random, sessionId, ciphers, reader.GetPosition());
        }

        if (recordType == 22)
        {
            // TLS 握手记录
            var reader = new BufferedRecordReader(source, 1);
            // The 43 bytes run from the record version through the session id length: 2 + 2 + 1 +
            // 3 + 2 + 32 + 1.
            if (!await reader.ReadAsync(43, token))
                return null;

            // These are record-layer version bytes; the handshake version read below replaces
            // them.
            int majorVersion = reader.ReadByte();
            int minorVersion = reader.ReadByte();
            int recordLength = reader.ReadUInt16();

            // Handshake type 1 marks a client hello.
            if (reader.ReadByte() != 1)
                return null;

            int length = reader.ReadUInt24();
            majorVersion = reader.ReadByte();
            minorVersion = reader.ReadByte();
            byte[] random = reader.ReadBytes(32);

            length = reader.ReadByte();
            // The extra 2 bytes buffer the 16-bit cipher suite length that follows the session id.
            if (!await reader.ReadAsync(length + 2, token))
                return null;

            byte[] sessionId = reader.ReadBytes(length);

            length = reader.ReadUInt16();
            // The extra byte buffers the compression method count; each TLS suite is 2 bytes.
            if (!await reader.ReadAsync(length + 1, token))
                return null;

            var ciphers = new int[length / 2];
            for (int i = 0; i < ciphers.Length; i++)
            {
                ciphers[i] = reader.ReadUInt16();
            }

            length = reader.ReadByte();
            // A client hello with zero compression methods is rejected.
            if (length < 1)
                return null;

            if (!await reader.ReadAsync(length, token))
                return null;

            byte[] compressionData = reader.ReadBytes(length);
            int extensionsStartPosition = reader.GetPosition();

            Dictionary<string, TlsExtension>? extensions = null;
            // recordLength does not count the 5-byte record header, so recordLength + 5 marks the
            // record end; extensions are read only if bytes remain before it.
            if (extensionsStartPosition < recordLength + 5)
            {
                extensions = await ReadExtensionsAsync(majorVersion, minorVersion, reader, token);
            }

            // The 3 marks the TLS layout, against 2 for SSLv2; the position passed is after any
            // extensions.
            var result = new ClientHelloInfo(3, majorVersion, minorVersion, random, sessionId, ciphers, reader.GetPosition());
            result.SetExtensionsStartPosition(extensionsStartPosition);
            result.CompressionData = compressionData;
            result.Extensions = extensions;
            return result;
        }

        return null;
    }

    /// <summary>
    /// 是否能读取到服务端Hello
    /// </summary>
    public static async Task<bool> IsServerHelloAsync(IPeekStream source, IBufferPool bufferPool, CancellationToken token)
    {
        return await ReadServerHelloAsync(source, bufferPool, token) != null;
    }

    /// <summary>
    /// 读取服务端Hello，无法识别时返回null
    /// </summary>
    public static async Task<ServerHelloInfo?> ReadServerHelloAsync(IPeekStream source, IBufferPool bufferPool, CancellationToken token)
    {
        int recordType = await source.PeekByteAsync(0, token);
        if (recordType == -1)
            return null;

        if ((recordType & 128) == 128)
        {
            // SSLv2 记录
            var reader = new BufferedRecordReader(source, 1);
            if (!await reader.ReadAsync(39, token))
                return null;

            int recordLength = ((recordType & 127) << 8) + reader.ReadByte();
            if (recordLength < 38)
                return null;

            // Message type 4 marks the SSLv2 server hello.
            if (reader.ReadByte() != 4)
                return null;

            int majorVersion = reader.ReadByte();
            int minorVersion = reader.ReadByte();

            // The 35 bytes cover a 32-byte random, one session id byte and a 2-byte cipher suite.
            if (!await reader.ReadAsync(35, token))
                return null;

            byte[] random = reader.ReadBytes(32);
            byte[] sessionId = reader.ReadBytes(1);
            int cipherSuite = reader.ReadUInt16();

            return new ServerHelloInfo(2, majorVersion, minorVersion, random, sessionId, cipherSuite, reader.GetPosition());
        }

        if (recordType == 22)
        {
            // TLS 握手记录
            var reader = new BufferedRecordReader(source, 1);
            if (!await reader.ReadAsync(43, token))
                return null;

            int majorVersion = reader.ReadByte();
            int minorVersion = reader.ReadByte();
            int recordLength = reader.ReadUInt16();

            // Handshake type 2 marks a server hello.
            if (reader.ReadByte() != 2)
                return null;

            int length = reader.ReadUInt24();
            majorVersion = reader.ReadByte();
            minorVersion = reader.ReadByte();
            byte[] random = reader.ReadBytes(32);

            length = reader.ReadByte();
            // This buffers the session id plus the 2-byte cipher suite and 1-byte compression
            // method.
            if (!await reader.ReadAsync(length + 2 + 1, token))
                return null;

            byte[] sessionId = reader.ReadBytes(length);
            int cipherSuite = reader.ReadUInt16();
            byte compressionMethod = reader.ReadByte();
            int extensionsStartPosition = reader.GetPosition();

            Dictionary<string, TlsExtension>? extensions = null;
            if (extensionsStartPosition < recordLength + 5)
            {
                extensions = await ReadExtensionsAsync(majorVersion, minorVersion, reader, token);
            }

            var result = new ServerHelloInfo(3, majorVersion, minorVersion, random, sessionId, cipherSuite, reader.GetPosition());
            result.SetCompressionMethod(compressionMethod);
            result.SetExtensionsStartPosition(extensionsStartPosition);
            result.Extensions = extensions;
            return result;
        }

        return null;
    }

    /// <summary>
    /// 读取扩展列表（TLS 1.0及以上）
    /// </summary>
    private static async Task<Dictionary<string, TlsExtension>?> ReadExtensionsAsync(int majorVersion, int minorVersion, BufferedRecordReader reader, CancellationToken token)
    {
        Dictionary<string, TlsExtension>? extensions = null;

        // Extensions are parsed only for version 3.1 or above; older versions return null.
        if (majorVersion > 3 || (majorVersion == 3 && minorVersion >= 1))
        {
            if (await reader.ReadAsync(2, token))
            {
                int extensionsLength = reader.ReadUInt16();
                if (await reader.ReadAsync(extensionsLength, token))
                {
                    Memory<byte> data = reader.ReadBytes(extensionsLength).AsMemory();
                    extensions = new Dictionary<string, TlsExtension>();
                    int index = 0;

                    // Each extension needs a 4-byte type and length header; 3 or fewer trailing
                    // bytes are ignored.
                    while (data.Length > 3)
                    {
                        // The type is read as signed 16-bit while the length is unsigned.
                        short type = BinaryPrimitives.ReadInt16BigEndian(data.Span);
                        int length = BinaryPrimitives.ReadUInt16BigEndian(data.Span.Slice(2));
                        // A truncated extension stops parsing, but extensions already stored are
                        // kept.
                        if (length > data.Length - 4)
                            break;

                        var extension = new TlsExtension(type, data.Slice(4, length), index++);
                        // Entries are keyed by Name, so a repeated name replaces the earlier entry
                        // while index keeps counting.
                        extensions[extension.Name] = extension;
                        // For example, 10 bytes holding an extension of length 2 leave 4 bytes, so
                        // the loop runs again.
                        data = data.Slice(4 + length);
                    }
                }
            }
        }

        // The result is null when the version is too low or bytes could not be buffered, and may
        // be an empty dictionary.
        return extensions;
    }
}
