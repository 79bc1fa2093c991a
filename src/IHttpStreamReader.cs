using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal interface IHttpStreamReader : ILineReader
{
    int Read(byte[] buffer, int offset, int count);
    Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
    /// <summary>
    /// The length bounds how much is sent (-1: up to the end of the stream), and isChunked sends it
    /// chunked; cancellation can stop the send before it finishes.
    /// </summary>
    Task SendAsync(IAsyncByteSink sink, bool isChunked, long length, bool isRequest, SessionEventArgs session, CancellationToken cancellationToken);
}
