/*
 * Copies the items listed in the origin folder's manifest to the new volume: Work builds a
 * Manifest from the origin and its manifest file, then copies from the origin root to
 * MetaService.FinalDrivePath, which the format must already have set.
 */
using System.ComponentModel;
using System.IO;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Services;

namespace MainApp.Jobs.Implementations
{
	/// <summary>
	/// Copies the items that the origin's manifest lists onto the new volume.
	/// </summary>
	public class CopyManifestJob : Job
	{
		private readonly MetaService _meta;

		public override string Description { get { return Properties.Resources.CopyContentJobDescription; } }

		public CopyManifestJob ()
		{
			_meta = IoC.Get<MetaService> ();
		}

		protected override void Work (BackgroundWorker worker, DoWorkEventArgs e)
		{
			var origin = _meta.OriginDirectory;
			// Leading slashes are trimmed so that Path.Combine joins the manifest path below the
			// origin instead of taking it as a rooted path.
			var manifest = new Manifest (origin, Path.Combine (origin.FullName, Paths.Manifest.TrimStart ('/')));
			manifest.CopyFilesAndDirectories (WithSeparator (origin.FullName), WithSeparator (_meta.FinalDrivePath.FullName));
		}

		/// <summary>
		/// Ends a path with exactly one separator: C:\Origin and C:\Origin\ both give C:\Origin\.
		/// </summary>
		private static string WithSeparator (string path)
		{
			return path.TrimEnd (Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}
	}
}
