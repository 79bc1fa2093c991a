/*
 * Compiles a packet-filter expression with libpcap into unmanaged memory sized for
 * NativeStructs.UintIntPtrPair, and wraps that memory so it is freed with pcap_freecode and then
 * FreeHGlobal. A filter can be compiled against an existing ProbeScope or against a temporary dead
 * capture built from a link-layer type. Each variant comes in a null-returning and a throwing
 * form, and the resulting handle tests raw packets through ApplyFilter.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using PacketDotNet;

/// <summary>
/// 已编译的过滤器程序句柄
/// </summary>
internal sealed class SafePcapLiveDeviceHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    /// <summary>
    /// The handle owns this buffer from construction, and pcap_compile later fills it in place.
    /// </summary>
    private SafePcapLiveDeviceHandle() : base(true)
    {
        // 为NativeStructs.UintIntPtrPair分配非托管内存
        var structSize = Marshal.SizeOf( typeof( NativeStructs.UintIntPtrPair ) );
        var ptr = Marshal.AllocHGlobal(structSize);
        this.SetHandle(ptr);
    }

    /// <summary>
    /// Evaluated once per process. When it is true, compiles run concurrently; otherwise every
    /// compile goes through locker one at a time.
    /// </summary>
    private static readonly bool ReadEx = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
        || AppVersion.GetParsedVersion() >= new Version(1, 8, 0);

    private static readonly object locker = new();

    /// <summary>
    /// 编译过滤器
    /// </summary>
    /// <param name="pcapHandle"></param>
    /// <param name="filter"></param>
    /// <param name="optimize"></param>
    /// <param name="maskp"></param>
    /// <returns>编译失败时返回null</returns>
    public static SafePcapLiveDeviceHandle OpenDevice(ProbeScope pcapHandle, string filter, int optimize, uint maskp)
    {
        var handle = new SafePcapLiveDeviceHandle();
        int returnValue;

        if (ReadEx)
        {
            returnValue = LibPcap.pcap_compile( pcapHandle, handle, filter, optimize, maskp);
        }
        else
        {
            lock (locker) returnValue = LibPcap.pcap_compile( pcapHandle, handle, filter, optimize, maskp);
        }

        // On failure the buffer is freed here and the handle set to zero, which makes it invalid,
        // so ReleaseHandle never runs pcap_freecode on a program that was never compiled. The
        // caller then gets null.
        if (returnValue < 0)
        {
            Marshal.FreeHGlobal( handle.handle );
            handle.SetHandle( IntPtr.Zero );
            handle = null;
        }
        return handle;
    }

    /// <summary>
    /// 编译过滤器，失败时抛出异常
    /// </summary>
    /// <param name="pcapHandle"></param>
    /// <param name="filter"></param>
    /// <param name="optimize"></param>
    /// <param name="maskp"></param>
    /// <exception cref="ConfigurationException"></exception>
    public static SafePcapLiveDeviceHandle OpenDeviceOrThrow(ProbeScope pcapHandle, string filter, int optimize, uint maskp)
    {
        var @new = OpenDevice(pcapHandle, filter, optimize, maskp);
        // The error text is read from the same capture handle that failed the compile.
        if (@new == null)
            throw new ConfigurationException(BaseSource.GetError(pcapHandle));

        return @new;
    }

    /// <summary>
    /// 按链路层类型编译过滤器
    /// </summary>
    /// <param name="linkLayer"></param>
    /// <param name="filter"></param>
    public static SafePcapLiveDeviceHandle OpenDevice(LinkLayers linkLayer, string filter, int optimize, uint maskp)
    {
        SafePcapLiveDeviceHandle @new = null;

        // The dead capture, with a snapshot length of 65536, exists only for the compile and is
        // closed when the using block ends. The compiled program lives in its own buffer and
        // outlives it.
        using (var handle = LibPcap.pcap_open_dead((int)linkLayer, 65536))
            @new = OpenDevice(handle, filter, optimize, maskp);

        return @new;
    }

    /// <summary>
    /// 按链路层类型编译过滤器，失败时抛出异常
    /// </summary>
    /// <param name="linkLayer"></param>
    /// <param name="filter"></param>
    /// <exception cref="ConfigurationException"></exception>
    public static SafePcapLiveDeviceHandle OpenDeviceOrThrow(LinkLayers linkLayer, string filter, int optimize, uint maskp)
    {
        SafePcapLiveDeviceHandle @new = null;

        using (var handle = LibPcap.pcap_open_dead((int)linkLayer, 65536))
            @new = OpenDeviceOrThrow(handle, filter, optimize, maskp);

        return @new;
    }


    /// <summary>
    /// 用过滤器检查数据包
    /// </summary>
    /// <param name="header">数据包头</param>
    /// <param name="packet">裸数据包</param>
    /// <returns>数据包通过过滤器时返回true</returns>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public bool ApplyFilter(IntPtr header, IntPtr packet)
    {
        // pcap_offline_filter returns zero when the packet is rejected, and any other value when
        // it matches.
        int returnValue = LibPcap.pcap_offline_filter(this, header, packet);

        return returnValue != 0;
    }

    /// <summary>
    /// pcap_freecode runs first to release what libpcap allocated for the program, and only then is
    /// the buffer holding the program structure itself freed.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        LibPcap.pcap_freecode(handle);
        Marshal.FreeHGlobal( handle );
        return true;
    }
}
