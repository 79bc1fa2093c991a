using System;
using System.IO;
using System.Runtime.InteropServices;

internal sealed partial class NativeLibraryLoader : IDisposable
{
	private static readonly object SyncRoot = new object();

	private nint handle;

	private static NativeInterop.NativeLibraryInfo libraryInfo;

	private static dje_zDAPGJK8J38VHR94RL3JG4BLDAPT96MEFTW_ejd library;

	private static bool loaded;

	public NativeLibraryLoader(bool enabled)
	{
		// The native handle is opened only when enabled, the platform check passes and the library
		// loaded; if opening fails the handle is reset to zero.
		if (enabled && NativeInterop.aize() && EnsureLoaded() && !NativeInterop.dje_zK3VJZAJZ69XJBRQ_ejd(library, out handle))
		{
			handle = IntPtr.Zero;
		}
	}

	public void Dispose()
	{
		abfp(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Loads the embedded native library once per process under a lock; later calls return the
	/// cached result.
	/// </summary>
	private static bool EnsureLoaded()
	{
		lock (SyncRoot)
		{
			if (loaded)
			{
				return loaded;
			}
			string path;
			using (Stream stream = typeof(NativeLibraryLoader).Assembly.GetManifestResourceStream(StringTable.las(928716430)))
			{
				if (stream == null)
				{
					throw new InvalidOperationException(StringTable.las(928716456));
				}
				// A random temp file name with CreateNew means an existing file is never
				// overwritten.
				path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				using (Stream destination = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete))
				{
					stream.CopyTo(destination);
				}
			}
			libraryInfo = new NativeInterop.NativeLibraryInfo
			{
				dje_z79DUU3BR_ejd = Marshal.SizeOf(typeof(NativeInterop.NativeLibraryInfo)),
				dje_zZ36HS8SD_ejd = path
			};
			library = NativeInterop.dje_zUQAYF8AAT5YRSLA_ejd(ref libraryInfo);
			// The temp copy is deleted right after loading; a failed delete is ignored and does
			// not change the result.
			loaded = !library.IsInvalid;
			try
			{
				File.Delete(path);
			}
			catch (Exception) { }
			return loaded;
		}
	}
}
