/*
 * Holds a block of unmanaged memory, filled with zeros, for marshalling structures in and out;
 * Alloc is the only way to make one, and disposing it frees the block through ReleaseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace MainApp.Helpers
{
	/// <summary>
	/// A zeroed block of unmanaged memory from Marshal.AllocHGlobal, freed when disposed.
	/// </summary>
	public class HGlobal : SafeBuffer
	{
		private HGlobal () : base (true)
		{
		}

		public static HGlobal Alloc (int size)
		{
			var result = new HGlobal ();
			result.SetHandle (Marshal.AllocHGlobal (size));
			result.Initialize ((ulong)size);
			// AllocHGlobal leaves the contents undefined, so a zero array is written over the
			// whole block.
			result.WriteArray (0, new byte[size], 0, size);
			return result;
		}

		public T PtrToStructure<T> ()
		{
			return Marshal.PtrToStructure<T> (handle);
		}

		public void StructureToPtr<T> (T value)
		{
			Marshal.StructureToPtr (value, handle, false);
		}

		protected override bool ReleaseHandle ()
		{
			Marshal.FreeHGlobal (handle);
			return true;
		}
	}
}
