/*
 * Declares the native calls and structure layouts the disk code uses: MacVolume library functions
 * that open a Mac volume inside a disk at a byte offset and size, open and read its files through
 * handles, and read its label or check it for user files, plus two kernel32 calls. The structs are
 * laid out field by field for native code, so their field order and one-byte bools must stay as
 * they are.
 */
using System;
using System.Runtime.InteropServices;

namespace MainApp.Library.Native
{
	[Flags]
	public enum MoveFileFlags
	{
		/// <summary>
		/// With this flag, MoveFileEx records the move to happen at the next restart instead of
		/// now.
		/// </summary>
		MOVEFILE_DELAY_UNTIL_REBOOT = 0x4
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct STORAGE_HOTPLUG_INFO
	{
		public uint Size;
		/// <summary>
		/// U1 marshals each bool as a single byte; the default four-byte bool would shift every
		/// later field.
		/// </summary>
		[MarshalAs (UnmanagedType.U1)] public bool MediaRemovable;
		[MarshalAs (UnmanagedType.U1)] public bool MediaHotplug;
		[MarshalAs (UnmanagedType.U1)] public bool DeviceHotplug;
		[MarshalAs (UnmanagedType.U1)] public bool WriteCacheEnableOverride;
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct DISK_CACHE_INFORMATION
	{
		[MarshalAs (UnmanagedType.U1)] public bool ParametersSavable;
		[MarshalAs (UnmanagedType.U1)] public bool ReadCacheEnabled;
		[MarshalAs (UnmanagedType.U1)] public bool WriteCacheEnabled;
		public int ReadRetentionPriority;
		public int WriteRetentionPriority;
		public ushort DisablePrefetchTransferLength;
		[MarshalAs (UnmanagedType.U1)] public bool PrefetchScalar;
		// The union of ScalarPrefetch (Minimum, Maximum, MaximumBlocks) and BlockPrefetch (Minimum, Maximum).
		public ushort PrefetchMinimum;
		public ushort PrefetchMaximum;
		public ushort PrefetchMaximumBlocks;
	}

	internal static class NativeMethods
	{
		/// <summary>
		/// The runtime's native library probing resolves this name, for example to MacVolume.dll on
		/// Windows.
		/// </summary>
		const string MacVolumeLibrary = "MacVolume";

		[DllImport (MacVolumeLibrary)]
		public static extern int OpenMacVolume (string path, long offset, long size, out IntPtr volumeHandle);

		[DllImport (MacVolumeLibrary)]
		public static extern int CloseMacVolume (IntPtr volumeHandle);

		[DllImport (MacVolumeLibrary)]
		public static extern int OpenMacFile (IntPtr volumeHandle, string path, out IntPtr fileHandle);

		[DllImport (MacVolumeLibrary)]
		public static extern int CloseMacFile (IntPtr fileHandle);

		[DllImport (MacVolumeLibrary)]
		public static extern int GetMacFileSize (IntPtr fileHandle, out long size);

		[DllImport (MacVolumeLibrary)]
		public static extern int ReadMacFile (IntPtr fileHandle, IntPtr buffer, long offset, int length, out int bytesRead);

		[DllImport (MacVolumeLibrary)]
		public static extern int GetVolumeLabel (IntPtr volumeHandle, out string label);

		/// <summary>
		/// Passes the array's length as the native count, and 0 for a null array.
		/// </summary>
		public static int GetVolumeHasUserFiles (IntPtr volumeHandle, string[] manifestItems, out bool hasUserFiles)
		{
			return GetVolumeHasUserFiles (volumeHandle, manifestItems, manifestItems?.Length ?? 0, out hasUserFiles);
		}

		[DllImport (MacVolumeLibrary)]
		static extern int GetVolumeHasUserFiles (IntPtr volumeHandle, string[] manifestItems, int count, out bool hasUserFiles);

		/// <summary>
		/// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error after a
		/// false return.
		/// </summary>
		[DllImport ("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool MoveFileEx (string existingFileName, string newFileName, MoveFileFlags flags);

		[DllImport ("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern bool GetDiskFreeSpaceEx (string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);
	}
}
