using System.IO;

namespace MainApp.Library
{
	public static class Paths
	{
		static char MacDirectorySeparatorChar = '/';
		static char ClassicMacDirectorySeparatorChar = ':';

		/// <summary>
		/// Fully qualified input is returned unchanged. Otherwise TARGET_VOLUME is replaced when
		/// finalDrivePath is given, and pathRoot is ignored. If not, input is joined to pathRoot
		/// with one backslash. For example, ("C:\pkg\", "\a", "") gives "C:\pkg\a", and ("C:\pkg",
		/// "a", "") gives "C:\pkg\a".
		/// </summary>
		public static string ProcessDriveGuidePath(string pathRoot, string input, string finalDrivePath)
		{
			if (IsPathFullyQualified(input))
			{
				return input;
			}

			// The first path must be a macOS path so we need to convert it.
			string result = input;

			// Prefer the final drive path since it is the actual new volume whereas the previous method was
			// the pre-format hint.
			if (!string.IsNullOrWhiteSpace(finalDrivePath) && result.Contains("TARGET_VOLUME"))
				result = result.Replace("TARGET_VOLUME", finalDrivePath);
			else {
				if (pathRoot.EndsWith("\\"))
				{
					if (result.StartsWith("\\"))
					{
						result = pathRoot + result.TrimStart(new char[] { '\\' });
					}
					else
						result = pathRoot + result;
				}
				else
					result = pathRoot + "\\" + result;
			}
			return result;
		}

		private static bool IsPathFullyQualified(string path)
		{
			bool isQualified = Path.IsPathRooted(path);
			if (isQualified)
			{
				// Rooted paths starting with '/', ':' or '\' have no drive, so they count as
				// relative to pathRoot.
				isQualified = (path[0] != MacDirectorySeparatorChar) && (path[0] != ClassicMacDirectorySeparatorChar) && (path[0] != '\\');
			}
			return isQualified;
		}

		public static string Manifest = "/.ixdefen/Manifest.plist";

		public static string Info = "/.ixdefen/DriveInfo.plist";

		public static string Packages = "/.ixdefen/Drive Guide/Windows/Packages.plist";

		public static string Resources = "/.ixdefen/Resources/";

		public static string PackageFiles = "/.PackageFiles/";
	}
}
