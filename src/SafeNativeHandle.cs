/*
 * Owns a native handle and releases it through NativeMethods.CloseHandle.
 */
using Microsoft.Win32.SafeHandles;

internal sealed partial class SafeNativeHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    protected override bool ReleaseHandle()
    {
        NativeMethods.CloseHandle(handle);
        return true;
    }
}
