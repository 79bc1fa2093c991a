/*
 * Owns a handle released through NativeInterop.CloseHandle. The base class treats zero and minus
 * one as invalid and skips release for them, and the class demands unmanaged-code permission.
 */
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

[SecurityPermissionAttribute( SecurityAction.Demand, UnmanagedCode = true)]
internal sealed partial class SafeToolHelpHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.MayFail)]
    protected override bool ReleaseHandle()
    {
        NativeInterop.CloseHandle( handle );
        return true;
    }
}
