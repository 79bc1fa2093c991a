using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

/// <remarks> /// Store a chunked message stream as a <see cref="Stream" />. /// </remarks>
internal sealed class ChunkedStream : Stream
{
	private readonly IHttpStreamReader reader;

	private readonly IBufferPool bufferPool;

	private readonly bool isChunked;

	/// <summary>
	/// -1 marks the end of the body. 0 means the current chunk is used up, or for a non-chunked
	/// body that the body is done.
	/// </summary>
	private long remaining;

	private bool chunkStarted;

	internal ChunkedStream(IHttpStreamReader reader, IBufferPool bufferPool, bool isChunked, long contentLength)
	{
		this.reader = reader;
		this.bufferPool = bufferPool;
		this.isChunked = isChunked;
		// Non-chunked bodies count down from the content length. A length of -1 means unknown, so
		// long.MaxValue lets reads run until the reader returns 0. Chunked bodies start at 0 to
		// force a header read.
		remaining = (isChunked ? 0 : ((contentLength != -1) ? contentLength : long.MaxValue));
	}

	public override bool CanRead => true;

	public override bool CanSeek => false;

	public override bool CanWrite => false;

	public override long Length => throw new NotSupportedException();

	public override long Position
	{
		get
		{
			throw new NotSupportedException();
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	private void ReadChunkHeader()
	{
		// After the first chunk, the line that ends the previous chunk's data must be consumed
		// before the next size line. A null line means the input ended.
		if (chunkStarted)
		{
			string terminator = reader.ReadLineAsync().Result;
			if (terminator == null)
			{
				remaining = -1L;
				return;
			}
		}
		chunkStarted = true;
		string text = reader.ReadLineAsync().Result;
		if (text == null)
		{
			remaining = -1L;
			return;
		}
		// Everything from the separator on is dropped, so only the hex size reaches TryParse.
		int separatorIndex = text.IndexOf(StringTable.GetString(928635460), StringComparison.Ordinal);
		if (separatorIndex >= 0)
		{
			text = text.Substring(0, separatorIndex);
		}
		if (!int.TryParse(text, NumberStyles.HexNumber, null, out var result))
		{
			throw new ProxyHttpException(StringTable.GetString(928635484) + text + StringTable.GetString(928724114), null, null);
		}
		remaining = result;
		// A zero-size chunk ends the body, and one more line is taken off the reader before
		// stopping.
		if (result == 0)
		{
			remaining = -1L;
			ValueTask<string> trailer = reader.ReadLineAsync();
			if (!trailer.IsCompleted)
			{
				trailer.AsTask().Wait();
			}
		}
	}

	private async Task ReadChunkHeaderAsync()
	{
		if (chunkStarted)
		{
			string terminator = await reader.ReadLineAsync();
			if (terminator == null)
			{
				remaining = -1L;
				return;
			}
		}
		chunkStarted = true;
		string text = await reader.ReadLineAsync();
		if (text == null)
		{
			remaining = -1L;
			return;
		}
		int separatorIndex = text.IndexOf(StringTable.GetString(928635460), StringComparison.Ordinal);
		if (separatorIndex >= 0)
		{
			text = text.Substring(0, separatorIndex);
		}
		if (!int.TryParse(text, NumberStyles.HexNumber, null, out var result))
		{
			throw new ProxyHttpException(StringTable.GetString(928635484) + text + StringTable.GetString(928724114), null, null);
		}
		remaining = result;
		if (result == 0)
		{
			remaining = -1L;
			await reader.ReadLineAsync();
		}
	}

	public override void Flush()
	{
		throw new NotSupportedException();
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}

	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		if (remaining == -1)
		{
			return 0;
		}
		if (remaining == 0L)
		{
			if (isChunked)
			{
				ReadChunkHeader();
			}
			else
			{
				remaining = -1L;
			}
		}
		if (remaining == -1)
		{
			return 0;
		}
		// Capped at remaining so a read never crosses into the next chunk header. The int cast
		// holds because the result is at most count.
		int maxRead = (int)Math.Min(count, remaining);
		int bytesRead = reader.Read(buffer, offset, maxRead);
		remaining -= bytesRead;
		// Zero bytes means the reader ran dry, so the body is ended even if more bytes were
		// expected.
		if (bytesRead == 0)
		{
			remaining = -1L;
		}
		return bytesRead;
	}

	public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
	{
		if (remaining == -1)
		{
			return 0;
		}
		if (remaining == 0L)
		{
			if (isChunked)
			{
				await ReadChunkHeaderAsync();
			}
			else
			{
				remaining = -1L;
			}
		}
		if (remaining == -1)
		{
			return 0;
		}
		int maxRead = (int)Math.Min(count, remaining);
		int bytesRead = await reader.ReadAsync(buffer, offset, maxRead, cancellationToken);
		remaining -= bytesRead;
		if (bytesRead == 0)
		{
			remaining = -1L;
		}
		return bytesRead;
	}

	/// <remarks>
	/// Drain this stream of any unprocessed chunks and trailer
	/// headers.
	/// </remarks>
	public async Task FillBufferAsync()
	{
		// Reads until the end so the reader sits past this body. The pooled buffer is handed back
		// even if a read throws.
		if (remaining != -1)
		{
			byte[] array = bufferPool.GetBytes();
			try
			{
				while (await ReadAsync(array, 0, array.Length) != 0)
				{
				}
			}
			finally
			{
				bufferPool.SetBytes(array);
			}
		}
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		throw new NotSupportedException();
	}
}
