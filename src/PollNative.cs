using System.Runtime.InteropServices;

internal static partial class PollNative
{
    /// <summary>
    /// Binds the C library poll, so it only resolves on platforms that ship libc. The timeout is in
    /// milliseconds, and a negative value waits indefinitely.
    /// </summary>
    [DllImport("libc", EntryPoint = "poll", SetLastError = true)]
    internal static extern int Poll([In, Out] PollFd[] fileDescriptors, uint count, int timeout);

    /// <summary>
    /// The field order must match the native pollfd layout: an int descriptor, then the requested
    /// and returned event masks.
    /// </summary>
    public struct PollFd
    {
        public int FileDescriptor;
        public PollEvents RequestedEvents;
        public PollEvents ReturnedEvents;
    }
}
