/*
 * Relays data between two streams in both directions at once, stopping both copies as soon as
 * either one ends by cancelling a token source that the caller supplies.
 */
#nullable enable
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal sealed class StreamRelay
{
    /// <summary>
    /// Swaps the two bytes inside each 16-bit half, so 0x11223344 becomes 0x22114433.
    /// </summary>
    private static uint SwapBytes(uint value) => (value >> 8 & 0x00FF00FFu) | ((value & 0x00FF00FFu) << 8);

    private static async Task CopyBothWaysAsync(
              Stream streamA,
              Stream streamB,
              IBufferPool bufferPool,
              Action<byte[], int, int>? progressAtoB,
              Action<byte[], int, int>? progressBtoA,
              CancellationTokenSource cancellation)
    {
        Task forward = StreamAsyncExtensions.CopyToAsync(streamA, streamB, progressAtoB, bufferPool, cancellation.Token);
        Task backward = StreamAsyncExtensions.CopyToAsync(streamB, streamA, progressBtoA, bufferPool, cancellation.Token);
        // Whichever direction completes or faults first ends this wait, while the other may still
        // be running.
        await Task.WhenAny(forward, backward);
        // Cancelling the shared source tells the remaining copy to stop.
        cancellation.Cancel();
        // Awaiting both lets an exception from either copy reach the caller.
        await Task.WhenAll(new Task[] { forward, backward });
    }

    internal static Task CopyStreamsAsync(
              Stream streamA,
              Stream streamB,
              IBufferPool bufferPool,
              Action<byte[], int, int>? progressAtoB,
              Action<byte[], int, int>? progressBtoA,
              CancellationTokenSource cancellation,
              ErrorCallback? onError)
    {
        return CopyBothWaysAsync(streamA, streamB, bufferPool, progressAtoB, progressBtoA, cancellation);
    }
}
