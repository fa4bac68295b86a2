using System.IO;
using MainApp.Library;
using RocketApp.Attributes;

namespace MainApp.Services
{
	public enum DriveGuideMode
	{
		Normal,
		InEditor
	}

	/// <summary>
	/// Where the program runs from, how it was launched, and where its work goes.
	/// </summary>
	[Singleton]
	public class MetaService
	{
		public DirectoryInfo OriginDirectory { get; set; }

		public string OriginDriveLetter { get; set; }

		public DriveGuideMode LaunchMode { get; set; } = DriveGuideMode.Normal;

		/// <summary>
		/// Where package files are staged before the format: the origin's own package folder in
		/// editor mode, else a folder under the temp folder.
		/// </summary>
		public string PackageFilePath {
			get {
				var parent = LaunchMode == DriveGuideMode.InEditor ? OriginDirectory.FullName : Path.GetTempPath ();
				return Path.Combine (parent, Paths.PackageFiles.Trim ('/'));
			}
		}

		/// <summary>
		/// The root of the new volume, once the format has made it.
		/// </summary>
		public DirectoryInfo FinalDrivePath { get; set; }
	}
}
