// Stand-in for the helper library's byte-size formatting.
using System;
using System.Globalization;

namespace RocketHelpers
{
	public enum ByteSizeUnits
	{
		Automatic
	}

	public static class ByteSize
	{
		static readonly string[] Units = { "bytes", "KB", "MB", "GB", "TB" };

		// Automatic takes the largest unit that keeps the value at 1 or more: 1610612736 gives "1.5 GB".
		public static string ToString (long bytes, ByteSizeUnits units)
		{
			int unit = 0;
			while (unit < Units.Length - 1 && Math.Abs (bytes) >= Math.Pow (1024, unit + 1))
				unit++;
			return (bytes / Math.Pow (1024, unit)).ToString ("0.#", CultureInfo.InvariantCulture) + " " + Units [unit];
		}
	}
}
