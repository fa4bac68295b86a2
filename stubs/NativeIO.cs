// Stand-in for the native device-I/O library. IOCTL codes are made as Windows makes them. The
// stand-in device keeps what a set request writes for that device and hands it back to the get
// request of the same setting (a set code's function number is its get code's plus one); a get
// before any set returns zeros.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;

namespace NativeIO
{
	public enum FILE_DEVICE
	{
		DISK = 0x07,
		MASS_STORAGE = 0x2d
	}

	public enum METHOD
	{
		BUFFERED = 0
	}

	[Flags]
	public enum FILE
	{
		ANY_ACCESS = 0,
		READ_ACCESS = 1,
		WRITE_ACCESS = 2
	}

	public static class Ioctl
	{
		public static int CTL_CODE (FILE_DEVICE deviceType, int function, METHOD method, FILE access)
		{
			return ((int)deviceType << 16) | ((int)access << 14) | (function << 2) | (int)method;
		}
	}

	public class NativeFile : IDisposable
	{
		[Flags]
		public enum DeviceAccess
		{
			Read = 1,
			Write = 2
		}

		static readonly ConcurrentDictionary<string, byte[]> Settings = new ConcurrentDictionary<string, byte[]> ();

		readonly string _path;
		bool _closed;

		NativeFile (string path)
		{
			_path = Path.GetFullPath (path);
		}

		public static NativeFile OpenDevice (string path, DeviceAccess access)
		{
			if (!Directory.Exists (path) && !File.Exists (path))
				throw new FileNotFoundException ("No device at " + path, path);
			return new NativeFile (path);
		}

		public void DeviceIoControl (int code, SafeBuffer input)
		{
			DeviceIoControl (code, input, null);
		}

		// A request with an output buffer gets a setting; one with only an input buffer sets it.
		public void DeviceIoControl (int code, SafeBuffer input, SafeBuffer output)
		{
			if (_closed)
				throw new ObjectDisposedException (_path);
			int deviceType = code >> 16;
			int function = (code >> 2) & 0xFFF;
			if (output != null) {
				Settings.TryGetValue (_path + "|" + deviceType + "|" + function, out var kept);
				var data = new byte[output.ByteLength];
				if (kept != null)
					Array.Copy (kept, data, Math.Min (kept.Length, data.Length));
				output.WriteArray (0, data, 0, data.Length);
			} else {
				var data = new byte[input.ByteLength];
				input.ReadArray (0, data, 0, data.Length);
				Settings [_path + "|" + deviceType + "|" + (function - 1)] = data;
			}
		}

		public void Dispose ()
		{
			_closed = true;
		}
	}
}
