#nullable enable

using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

/// <summary>
/// Obtains Windows single sign-on tokens through SSPI and tracks the
/// handshake state of a session.
/// </summary>
internal sealed partial class WindowsAuthenticator
{
    /// <summary>
    /// Credential use value handed to AcquireCredentialsHandle; the credentials are for outbound
    /// use only.
    /// </summary>
    private const int CredentialsOutbound = 2;
    private const int ContextRequirements = 0x81C;
    private const int NativeDataRepresentation = 0x10;
    private const int ContinueNeeded = 0x00090312;
    /// <summary>
    /// Capacity of the output buffer that receives the first token.
    /// </summary>
    private const int TokenBufferSize = 12288;

    /// <summary>
    /// Overload for the first call, when no context exists yet and the context argument is a plain
    /// zero pointer.
    /// </summary>
    [DllImport("secur32.dll", EntryPoint = "InitializeSecurityContext", SetLastError = true)]
    private static extern int InitializeSecurityContext(
        ref SspiNative.SecurityHandle credential,
        nint context,
        string targetName,
        int contextRequirements,
        int reserved1,
        int targetDataRepresentation,
        ref SspiNative.SecurityBufferSet input,
        int reserved2,
        out SspiNative.SecurityHandle newContext,
        out SspiNative.SecurityBufferSet output,
        out uint contextAttributes,
        out SspiNative.TimeStamp expiry);

    /// <summary>
    /// Overload for later calls, which pass the context returned by an earlier call by reference.
    /// </summary>
    [DllImport("secur32", EntryPoint = "InitializeSecurityContext", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int InitializeSecurityContext(
        ref SspiNative.SecurityHandle credential,
        ref SspiNative.SecurityHandle context,
        string targetName,
        int contextRequirements,
        int reserved1,
        int targetDataRepresentation,
        ref SspiNative.SecurityBufferSet input,
        int reserved2,
        out SspiNative.SecurityHandle newContext,
        out SspiNative.SecurityBufferSet output,
        out uint contextAttributes,
        out SspiNative.TimeStamp expiry);

    [DllImport("secur32.dll", EntryPoint = "AcquireCredentialsHandle", CharSet = CharSet.Auto)]
    private static extern int AcquireCredentialsHandle(
        string principal,
        string package,
        int credentialUse,
        nint logonId,
        nint authData,
        int getKeyFunction,
        nint getKeyArgument,
        ref SspiNative.SecurityHandle credential,
        ref SspiNative.TimeStamp expiry);

    /// <summary>
    /// Starts a handshake for the target and returns the first token, or null
    /// when the security package refuses.
    /// </summary>
    internal static byte[]? AcquireToken(string target, string package, EntryList entries)
    {
        AuthenticationState context;
        byte[] token;
        SspiNative.SecurityBufferSet input = default;
        // Allocated before the try block so the finally block can always release it.
        SspiNative.SecurityBufferSet output = new SspiNative.SecurityBufferSet(TokenBufferSize);
        try
        {
            context = new AuthenticationState();
            // Credentials are acquired under the name of the current Windows identity. Any nonzero
            // status means the package refused, and no context is stored.
            int result = AcquireCredentialsHandle(WindowsIdentity.GetCurrent().Name, package, CredentialsOutbound, IntPtr.Zero, IntPtr.Zero, 0, IntPtr.Zero, ref context.credentialHandle, ref SspiNative.Expiry);
            if (result != 0)
                return null;

            // Empty input buffers, because this is the first step of the handshake.
            result = InitializeSecurityContext(ref context.credentialHandle, IntPtr.Zero, target, ContextRequirements, 0, NativeDataRepresentation, ref input, 0, out context.contextHandle, out output, out SspiNative.ContextAttributes, out SspiNative.Expiry);
            // Only the continue status is accepted. A status of zero, meaning the handshake
            // finished in one step, also returns null.
            if (result != ContinueNeeded)
                return null;

            // State is set before the context is stored, so later readers never see it in its
            // initial state.
            context.state = AuthenticationState.Phase.InProgress;
            token = output.GetBytes();
            entries.Add(StringTable.GetString(928524152), context);
        }
        finally
        {
            // Runs on the early null returns as well, so both buffers are released on every path.
            ReleaseBuffer(output);
            ReleaseBuffer(input);
        }
        return token;
    }

    /// <summary>
    /// Tells whether the session's handshake state fits the requested mode.
    /// </summary>
    internal static bool IsStateAllowed(EntryList entries, AuthenticationState.Phase mode)
    {
        // Each session holds at most one context, stored under this key by AcquireToken.
        bool found = entries.TryGet<AuthenticationState>(StringTable.GetString(928524152), out AuthenticationState? context);
        if (mode == AuthenticationState.Phase.None)
        {
            // A new handshake may start when there is no context, when none has begun, or when the
            // last one was closed.
            return !found || context!.state == AuthenticationState.Phase.None || context.state == AuthenticationState.Phase.Closed;
        }
        if (mode == AuthenticationState.Phase.InProgress)
        {
            // Continuing requires a stored context. A closed context also counts, so a session can
            // still finish after Invalidate.
            return found && (context!.state == AuthenticationState.Phase.InProgress || context.state == AuthenticationState.Phase.Closed);
        }
        // Only None and InProgress can be checked; any other mode throws.
        throw new Exception(StringTable.GetString(928524040));
    }

    /// <summary>
    /// Marks the session's handshake as closed.
    /// </summary>
    internal static void Invalidate(EntryList entries)
    {
        // Does nothing when the session has no context.
        if (entries.TryGet<AuthenticationState>(StringTable.GetString(928524152), out AuthenticationState? context))
        {
            context!.state = AuthenticationState.Phase.Closed;
            context.MarkUpdated();
        }
    }
}
