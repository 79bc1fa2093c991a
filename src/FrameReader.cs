/*
 * Splits received bytes into WebSocket frames and keeps any trailing partial frame in a growable
 * backup buffer between calls. ParseFrames puts earlier leftovers first through AppendToBackup,
 * decodes each header, unmasks payloads in place and yields frames that slice the parsed buffer.
 * Leftovers are saved only once the iterator is enumerated to its end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Websocket Frame Parser.
/// </summary>
public sealed class FrameReader
{
    /// <summary>
    /// This is the local buffer used when there is a need to backup any data.
    /// </summary>
    private byte[] backupBuffer;

    /// <summary>
    /// This is the actual amount of data in <see cref="backupBuffer" />.
    /// </summary>
    private long backupLength;

    /// <summary>
    /// The backup buffer starts at the pool's length and only grows, in AppendToBackup.
    /// </summary>
    internal FrameReader(IBufferPool profile)
        => backupBuffer = new byte[profile.GetLength()];

    /// <summary>
    /// Parses the specified buffer into frames.
    /// </summary>
    /// <param name="buffer">The buffer</param>
    /// <param name="offset">The offset.</param>
    /// <param name="count">The count.</param>
    public IEnumerable<WebSocketFrame> ParseFrames(byte[] buffer, int offset, int count)
    {
        var chunk = buffer.AsMemory(offset, count);
        var isBuffered = false;

        // New data goes after the bytes left from an earlier call, so parsing runs over the backup
        // buffer instead of the caller's array.
        if (this.backupLength > 0)
        {
            chunk = this.AppendToBackup(chunk);
            isBuffered = true;
        }

        while (IsFrameAvailable(chunk.Span))
        {
            var data = chunk.Span;
            var opCode = (FrameOpCode)(data[0] & 0b_1111);
            var fin = (data[0] & 0b10000000) != 0;
            var second = data[1];

            var length = (long)second & 0b111_1111;
            var isMasked = (second & 0b1000_0000) != 0;

            var lengthSize = 2;
            // A 7-bit value of 126 means a 16-bit big-endian length in bytes 2 and 3, so 0x01 0x00
            // gives 256 with a 4-byte header; 127 means a 64-bit length in bytes 2 to 9 with a
            // 10-byte header.
            if (length > 0b111_1101)
            {
                if (length == 0b111_1110)
                {
                    length = (data[2] << 8) + data[3];
                    lengthSize = 4;
                }
                else
                {
                    length = ((long)data[2] << 56) + ((long)data[3] << 48) + ((long)data[4] << 40) + ((long)data[5] << 32) + ((long)data[6] << 24) + (data[7] << 16) + (data[8] << 8) + data[9];
                    lengthSize = 10;
                }
            }

            // An incomplete frame stops the loop and stays in chunk so it can be backed up below.
            if (length < 0 || length > data.Length - lengthSize - (isMasked ? 4 : 0))
            {
                break;
            }

            if (isMasked)
            {
                // The first 32-bit word is the key, and each whole word after it is XORed with the
                // key in place, which changes the parsed buffer itself.
                var maskingKey = MemoryMarshal.Cast<byte, uint>(data.Slice(lengthSize, (int)(length + 4)));
                lengthSize += 4;

                var mask = maskingKey[0];
                var len = length;

                if (length >= 4)
                {
                    maskingKey = maskingKey.Slice(1);

                    for (var i = 0; i < maskingKey.Length; i++)
                    {
                        maskingKey[i] ^= mask;
                    }

                    len -= maskingKey.Length * 4;
                }

                // Up to three trailing bytes are XORed one at a time with key bytes taken by
                // shifting the key.
                if (len > 0)
                {
                    var i = (int)(lengthSize + length - len);
                    data[i] = (byte)(data[i] ^ mask);

                    if (len > 1)
                    {
                        data[i + 1] = (byte)(data[i + 1] ^ mask >> 8);
                    }

                    if (len > 2)
                    {
                        data[i + 2] = (byte)(data[i + 2] ^ mask >> 16);
                    }
                }
            }

            // The payload is a slice of the parsed buffer, not a copy.
            var payload = chunk.Slice(lengthSize, (int)length);

            yield return new()
            {
                IsFinal = fin,
                Data = payload,
                OpCode = opCode,
            };

            chunk = chunk.Slice((int)(lengthSize + length));
        }

        if (!isBuffered && chunk.Length > 0)
        {
            _ = this.AppendToBackup(chunk);
        }

        // The leftover moves to the front of the backup buffer, or the backup is emptied when
        // every byte formed a frame.
        if (isBuffered)
        {
            if (chunk.Length == 0)
            {
                this.backupLength = 0;
            }
            else
            {
                chunk.CopyTo(this.backupBuffer);
                this.backupLength = chunk.Length;
            }
        }
    }

    private Memory<byte> AppendToBackup(ReadOnlyMemory<byte> buffer)
    {
        var length = this.backupLength + buffer.Length;
        if (length > this.backupBuffer.Length)
        {
            // Grows to the larger of the needed size and double the current size: a 1024-byte
            // buffer holding 900 bytes resizes to 2048 when 300 more are appended.
            Array.Resize(ref this.backupBuffer, (int)Math.Max(length, this.backupBuffer.Length * 2));
        }

        buffer.CopyTo(this.backupBuffer.AsMemory((int)this.backupLength));
        this.backupLength += buffer.Length;

        return this.backupBuffer.AsMemory(0, (int)this.backupLength);
    }

    private static bool IsFrameAvailable(ReadOnlySpan<byte> span)
    {
        // smallest frame size is 2 bytes
        var spanLength = span.Length;
        if (spanLength < 2)
        {
            return false;
        }

        var num = span[1];
        var masked = (num & 128) != 0;

        if (masked)
        {
            spanLength -= 4;
        }

        num &= 127;

        if (num == 126)
        {
            if (spanLength < 2)
            {
                return false;
            }
        }
        else if (num == 127)
        {
            if (spanLength < 10)
            {
                return false;
            }
        }

        // This compares against the 7-bit length value only, and ParseFrames checks the decoded
        // length again.
        return spanLength >= num;
    }
}
