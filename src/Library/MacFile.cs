/*
 * Wraps a native handle to a file inside an opened Mac volume, exposing its size and reads;
 * Dispose closes the handle.
 */
using System;
using System.Runtime.InteropServices;
using MainApp.Library.Native;

namespace MainApp.Library
{
	public class MacFile : IDisposable
	{
		private IntPtr _fileHandle;

		public MacFile (IntPtr fileHandle)
		{
			_fileHandle = fileHandle;
		}

		public void Dispose ()
		{
			NativeMethods.CloseMacFile (_fileHandle);
			_fileHandle = IntPtr.Zero;
		}

		public long Size {
			get {

				int hr;
				long size;
				hr = NativeMethods.GetMacFileSize (_fileHandle, out size);
				if (hr < 0) {
					throw Marshal.GetExceptionForHR (hr);
				}
				return size;
			}
		}

		public int Read (byte[] buffer, long offset, int length)
		{
			// Pinning keeps the array from moving while native code writes into it; the finally
			// block unpins it even if the read throws.
			GCHandle pinnedBufferHandle = GCHandle.Alloc (buffer, GCHandleType.Pinned);
			try {
				int iBytesRead;
				NativeMethods.ReadMacFile (_fileHandle, pinnedBufferHandle.AddrOfPinnedObject (), offset, length, out iBytesRead);
				return iBytesRead;
			} finally {
				pinnedBufferHandle.Free ();
			}
		}
	}
}
