using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal interface IAsyncByteSink
{
    bool IsOpen();
    void Write(byte[] buffer, int offset, int count);
    Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
    ValueTask FlushAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Flush and line writes return ValueTask, so each result must be awaited only once.
    /// </summary>
    ValueTask WriteLineAsync(string line, CancellationToken cancellationToken);
}
