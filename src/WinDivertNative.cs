using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Lets these P/Invoke calls skip the runtime's per-call security stack walk; every entry point
/// here uses the Cdecl convention.
/// </summary>
[SuppressUnmanagedCodeSecurity]
internal static class WinDivertNative
{
    /// <summary>
    /// The filter is marshalled as an ANSI string. A zero return means failure, and the cause is
    /// then in Marshal.GetLastWin32Error because SetLastError is true.
    /// </summary>
    [DllImport("WinDivert.dll", EntryPoint = "WinDivertOpen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern nint WinDivertOpen([MarshalAs(UnmanagedType.LPStr)] string filter, WinDivertLayer layer, short priority, ulong flags);

    /// <summary>
    /// The packet is passed by ref to its first byte, so the caller pins a buffer of at least
    /// packetLength bytes. addressLength goes in as the array capacity and comes back as the count
    /// filled.
    /// </summary>
    [DllImport("WinDivert.dll", EntryPoint = "WinDivertRecvEx", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool WinDivertRecvEx(nint handle, ref byte packet, int packetLength, out int readLength, ulong flags, [Out] ProcessInfoBlock[] addresses, ref int addressLength, nint overlapped);

    /// <summary>
    /// Every nint output slot can be passed as zero to skip that header. Only nextLength is always
    /// written.
    /// </summary>
    [DllImport("WinDivert.dll", EntryPoint = "WinDivertHelperParsePacket", CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool WinDivertHelperParsePacket(ref byte packet, int packetLength, nint ipHeader, nint ipv6Header, nint protocol, nint icmpHeader, nint icmpv6Header, nint tcpHeader, nint udpHeader, nint data, nint dataLength, nint next, out int nextLength);

    [DllImport("WinDivert.dll", EntryPoint = "WinDivertClose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool WinDivertClose(nint handle);

    [DllImport("WinDivert.dll", EntryPoint = "WinDivertSetParam", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool WinDivertSetParam(nint handle, WinDivertParam param, ulong value);

    [DllImport("WinDivert.dll", EntryPoint = "WinDivertGetParam", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool WinDivertGetParam(nint handle, WinDivertParam param, out ulong value);

    /// <summary>
    /// Passing zero for filterObject and a length of zero only validates the filter. On failure,
    /// errorString and errorPosition describe where parsing stopped.
    /// </summary>
    [DllImport("WinDivert.dll", EntryPoint = "WinDivertHelperCompileFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool WinDivertHelperCompileFilter([MarshalAs(UnmanagedType.LPStr)] string filter, WinDivertLayer layer, nint filterObject, uint filterObjectLength, out nint errorString, out uint errorPosition);

    /// <summary>
    /// The packet is a raw pointer, so the buffer must stay pinned until the call returns. The
    /// address is passed by ref and is read by the native side.
    /// </summary>
    [DllImport("WinDivert.dll", EntryPoint = "WinDivertSend", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool WinDivertSend(nint handle, nint packet, uint packetLength, out uint sendLength, ref ProcessInfoBlock address);
}
