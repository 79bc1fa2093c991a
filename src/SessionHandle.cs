/*
 * Fills two unsigned values by calling a native routine that writes into an unmanaged struct whose
 * layout depends on the platform. The constructor allocates the struct, calls the routine with
 * buf, reads two fields back into major and minor, sets build to 0 and frees the memory. ToString
 * formats all three values with a string-table pattern, and the public setters let callers change
 * them afterwards.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class SessionHandle : ISession
{
        private uint major, minor, build;

        internal SessionHandle(ProbeScope buf)
        {
                IntPtr structPtr;

                // Unix uses a struct of pointer-sized fields and other platforms one of uint
                // fields. The allocation here and the read-back below must choose the same type
                // through the same platform test.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                        structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeStructs.IntPtrBlock3)));
                }
                else
                {
                        structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeStructs.Uint4Block)));
                }

                NativeStructs.NativeStatus statvsRetCode = (NativeStructs.NativeStatus)dje_z2M3AWA2UMMQF2XUZW4JYG64LXCW2NLDESMP4GF77KYTDWSA_ejd.dje_zD35XEL6RLDG98H2_ejd(buf, structPtr);
                // On Failure, the message is read from buf, then the struct memory is freed and
                // cpq is thrown.
                if (statvsRetCode == NativeStructs.NativeStatus.Failure)
                {
                        string exceptionMessage = BaseSource.olg(buf);
                        Marshal.FreeHGlobal(structPtr);
                        throw new cpq(exceptionMessage);
                }

                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                        NativeStructs.IntPtrBlock3 structure = (NativeStructs.IntPtrBlock3)Marshal.PtrToStructure(structPtr, typeof(NativeStructs.IntPtrBlock3));
                        // Pointer-sized values pass through ToInt64 and a cast to uint, which in
                        // the default unchecked context keeps only the low 32 bits.
                        SetMajor((uint)structure.dje_z9FHUJTZSWW6A7RQ_ejd.ToInt64());
                        SetMinor((uint)structure.dje_zZFMUMEFMT8468QZ_ejd.ToInt64());
                }
                else
                {
                        NativeStructs.Uint4Block structure = (NativeStructs.Uint4Block)Marshal.PtrToStructure(structPtr, typeof(NativeStructs.Uint4Block));
                        SetMajor(structure.dje_z9FHUJTZSWW6A7RQ_ejd);
                        SetMinor(structure.dje_zZFMUMEFMT8468QZ_ejd);
                }

                // Build is not read from the native struct; it is always 0 after construction.
                SetBuild(0);

                Marshal.FreeHGlobal(structPtr);
        }

        public uint GetMajor()
        {
                return major;
        }

        public void SetMajor(uint value)
        {
                major = value;
        }

        public uint GetMinor()
        {
                return minor;
        }

        public void SetMinor(uint value)
        {
                minor = value;
        }

        public uint GetBuild()
        {
                return build;
        }

        public void SetBuild(uint value)
        {
                build = value;
        }

        public override string ToString()
        {
                return String.Format(StringTable.GetString(928633533), GetMajor(), GetMinor(), GetBuild());
        }
}
