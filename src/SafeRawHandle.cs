/*
 * Wraps a WinHTTP handle and closes it with WinHttpCloseHandle, whose result is reported as the
 * release outcome.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class SafeRawHandle : SafeHandle
{
    private SafeRawHandle(IntPtr handle) : base(IntPtr.Zero, true)
    {
        // 设置句柄为外部分配的值
        SetHandle(handle);
    }

    /// <summary>
    /// Only zero is invalid here, unlike base classes that also reject minus one.
    /// </summary>
    public override bool IsInvalid => handle == IntPtr.Zero;

    protected override bool ReleaseHandle()
    {
        return WinHttpInterop.WinHttp.WinHttpCloseHandle(handle);
    }
}
