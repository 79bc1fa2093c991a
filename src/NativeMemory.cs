using System.Runtime.InteropServices;
using System.Security;

[SuppressUnmanagedCodeSecurity]
internal static class NativeMemory
{
    /// <summary>
    /// RtlZeroMemory is a macro in the C headers; binding to it through kernel32 depends on that
    /// DLL exporting the name. The length is in bytes.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory")]
    internal static extern void ZeroMemory(nint destination, int length);
}
