using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal interface IAsyncPacketReader : IPacketReader
{
    int Read(byte[] buffer, int offset, int count);
    Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
    /// <summary>
    /// The length bounds how much is sent, and keepAlive is passed along with the request;
    /// cancellation can stop the send before it finishes.
    /// </summary>
    Task SendAsync(IAsyncByteSink sink, bool flush, long length, bool keepAlive, SessionEventArgs request, CancellationToken cancellationToken);
}
