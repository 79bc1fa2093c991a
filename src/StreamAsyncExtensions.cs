using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

internal static class StreamAsyncExtensions
{
    internal static Task CopyToAsync(this Stream source, Stream destination, Action<byte[], int, int> chunkCallback, IBufferPool bufferPool)
    {
        return CopyToAsync(source, destination, chunkCallback, bufferPool, CancellationToken.None);
    }

    internal static async Task CopyToAsync(this Stream source, Stream destination, Action<byte[], int, int> chunkCallback, IBufferPool bufferPool, CancellationToken token)
    {
        // 32768 bytes per chunk.
        byte[] buffer = new byte[32768];
        int bytesRead;
        // The loop stops on a zero-byte read. The callback sees each chunk before it is written
        // and must not keep the buffer, because the next read reuses it.
        while ((bytesRead = await WaitAsync(source.ReadAsync(buffer, 0, buffer.Length, token), token)) > 0)
        {
            if (chunkCallback != null)
            {
                chunkCallback(buffer, 0, bytesRead);
            }
            await destination.WriteAsync(buffer, 0, bytesRead, token);
            // This check also covers cancellation that arrives after a write finishes, which would
            // otherwise surface only at the next read.
            token.ThrowIfCancellationRequested();
        }
    }

    internal static async Task<T> WaitAsync<T>(this Task<T> task, CancellationToken token) where T : struct
    {
        var cancelSignal = new TaskCompletionSource<bool>();
        // The registration is disposed once the wait finishes, so a token that fires later does
        // not touch this completion source.
        using (token.Register(state => ((TaskCompletionSource<bool>)state).TrySetResult(true), cancelSignal))
        {
            // When the token fires first, the read is abandoned and default(T) is returned. For an
            // int read that is 0, which CopyToAsync treats as end of stream, so a cancelled copy
            // ends quietly instead of throwing, and the pending read stays outstanding.
            if (task != await Task.WhenAny(task, cancelSignal.Task))
            {
                return default(T);
            }
        }
        return await task;
    }
}
