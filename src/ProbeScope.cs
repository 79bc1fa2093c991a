/*
 * Owns a libpcap capture handle and closes it with pcap_close when released. NullHandle wraps
 * zero, which the base class treats as invalid, so it is never closed.
 */
using System;
using Microsoft.Win32.SafeHandles;

internal class ProbeScope : SafeHandleZeroOrMinusOneIsInvalid
    {
        private ProbeScope( IntPtr existingHandle ) : base( true )
        {
            SetHandle( existingHandle );
        }

        internal static readonly ProbeScope NullHandle = new ProbeScope( IntPtr.Zero );

        protected override bool ReleaseHandle()
        {
            LibPcap.pcap_close( handle );
            return true;
        }
    }
