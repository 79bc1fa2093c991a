using System;
using System.Runtime.InteropServices;

/// <summary>
/// Vtable order matters for an IUnknown COM interface: methods are called by slot, so reordering or
/// inserting members breaks every call.
/// </summary>
[ComImport]
[Guid("38521333-6A87-46A7-AE10-0F16706816C3")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IComShellFolder
{
    void GetClassId(out Guid classId);
    void Reset();
    /// <summary>
    /// The GUID passed by ref selects which interface comes back in item.
    /// </summary>
    void BindToObject([In] uint flags, ref Guid interfaceId, out ShellItemHandle item);
    void GetDisplayName([In] uint flags, [MarshalAs(UnmanagedType.LPWStr)] out string name);
    void SetDisplayName([In] uint flags, [In, MarshalAs(UnmanagedType.LPWStr)] string name);
    void GetIdList([In] uint flags, [Out, ComAliasName("Interop.wirePIDL")] nint idList);
    void GetGuid(out Guid guid);
    void GetAttributes(out uint attributes);
    void Commit();
}

[ComImport]
[Guid("b4db1657-70d7-485e-8e3e-6fcb5a5c1802")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IComStatusSink
{
    /// <summary>
    /// PreserveSig returns the raw HRESULT instead of turning failures into exceptions.
    /// </summary>
    [PreserveSig]
    int OnStatusChanged([In] nint status);
}
