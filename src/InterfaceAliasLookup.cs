/*
 * Turns a Windows interface name ending in a braced GUID into the interface's alias through
 * iphlpapi. It converts the GUID to a LUID and then the LUID to an alias, and returns null if any
 * step fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

[SuppressUnmanagedCodeSecurity]
internal static class InterfaceAliasLookup
{
    [DllImport("iphlpapi.dll")]
    private static extern uint ConvertInterfaceGuidToLuid(
        ref Guid InterfaceGuid,
        out ulong InterfaceLuid
    );

    [DllImport("iphlpapi.dll")]
    private static extern uint ConvertInterfaceLuidToAlias(
        ref ulong InterfaceLuid,
        [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder InterfaceAlias,
        IntPtr Length
    );

    // Requires Windows Vista or later
    private static readonly Version MinimumVersion = new Version(6, 0);

    internal static string GetInterfaceAlias(string interfaceName)
    {
        if (Environment.OSVersion.Version < MinimumVersion)
            return null;

        // Takes the text from the last '{' to the end, so a name like "\Device\X_{guid}" yields
        // only the braced GUID.
        var sepPosition = interfaceName!.LastIndexOf('{');
        if (sepPosition < 0 || !Guid.TryParse(interfaceName[sepPosition..], out var interfaceGuid))
            return null;

        // The native calls return zero on success, and any other value is an error code.
        if (ConvertInterfaceGuidToLuid(ref interfaceGuid, out var interfaceLuid) != 0)
            return null;

        var alias = new System.Text.StringBuilder(256);
        // The buffer's capacity of 256 is passed as its length.
        if (ConvertInterfaceLuidToAlias(ref interfaceLuid, alias, alias.Capacity) != 0)
            return null;

        return alias.ToString();
    }
}
