// Stand-in for the SSPI declarations that src/WindowsAuthenticator.cs (the proxy library's Windows-authentication
// helper) needs and the build lacks: the handle, time and buffer structures, the per-session state
// and the buffer release. Written from the calls in WindowsAuthenticator.cs; nothing in the program turns Windows
// authentication on.
#nullable enable
using System;
using System.Runtime.InteropServices;

internal static class SspiNative
{
    /// <summary>An SSPI handle (credentials or context).</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SecurityHandle
    {
        public IntPtr Lower;
        public IntPtr Upper;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct TimeStamp
    {
        public uint LowPart;
        public int HighPart;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct SecurityBuffer
    {
        public int Size;
        public int Type;
        public IntPtr Data;
    }

    /// <summary>A buffer description holding one token buffer.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SecurityBufferSet
    {
        private const int TokenType = 2;

        public int Version;
        public int Count;
        public IntPtr Buffers;

        internal SecurityBufferSet(int size)
        {
            Version = 0;
            Count = 1;
            SecurityBuffer buffer = new SecurityBuffer { Size = size, Type = TokenType, Data = Marshal.AllocHGlobal(size) };
            Buffers = Marshal.AllocHGlobal(Marshal.SizeOf<SecurityBuffer>());
            Marshal.StructureToPtr(buffer, Buffers, false);
        }

        internal byte[] GetBytes()
        {
            if (Buffers == IntPtr.Zero)
            {
                return Array.Empty<byte>();
            }
            SecurityBuffer buffer = Marshal.PtrToStructure<SecurityBuffer>(Buffers);
            byte[] bytes = new byte[buffer.Size];
            Marshal.Copy(buffer.Data, bytes, 0, buffer.Size);
            return bytes;
        }
    }

    internal static TimeStamp Expiry;

    internal static uint ContextAttributes;
}

/// <summary>A session's handshake with the server.</summary>
internal sealed class AuthenticationState
{
    internal enum Phase
    {
        None,
        InProgress,
        Closed,
    }

    internal SspiNative.SecurityHandle credentialHandle;
    internal SspiNative.SecurityHandle contextHandle;
    internal Phase state;

    internal DateTime LastUpdated { get; private set; } = DateTime.UtcNow;

    internal void MarkUpdated() => LastUpdated = DateTime.UtcNow;
}

internal sealed partial class WindowsAuthenticator
{
    private static void ReleaseBuffer(SspiNative.SecurityBufferSet set)
    {
        if (set.Buffers == IntPtr.Zero)
        {
            return;
        }
        SspiNative.SecurityBuffer buffer = Marshal.PtrToStructure<SspiNative.SecurityBuffer>(set.Buffers);
        Marshal.FreeHGlobal(buffer.Data);
        Marshal.FreeHGlobal(set.Buffers);
    }
}
