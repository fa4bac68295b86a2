/*
 * Installs an optional package whose files are already staged. Work runs the package's actions,
 * copies the shared restart flag into GlobalState, and deletes the staging folder outside editor
 * mode.
 */
using System.ComponentModel;
using System.IO;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Services;

namespace MainApp.Jobs.Implementations
{
	/// <summary>
	/// Static, so every job shares one value, and each job reads it after its package's actions
	/// have run.
	/// </summary>
	public static class PackageProcessorJobSharedState
	{
		public static bool RestartRequired;
	}

	/// <summary>
	/// Installs the package from its staged files, then removes them outside editor mode.
	/// </summary>
	public class PackageProcessorJob : Job
	{
		private readonly OptionalPackage _package;
		private readonly MetaService _meta;

		public PackageProcessorJob (OptionalPackage package)
		{
			_package = package;
			_meta = IoC.Get<MetaService> ();
		}

		public override string Description { get { return _package.Description; } }

		protected override void Work (BackgroundWorker worker, DoWorkEventArgs e)
		{
			_package.DoActions ();
			GlobalState.RestartRequestedByPackage = PackageProcessorJobSharedState.RestartRequired;

			// In editor mode PackageFilePath is the origin's own package folder, so it is kept.
			if (_meta.LaunchMode != DriveGuideMode.InEditor)
				_package.FileSystem.DeleteAllRecursive (new DirectoryInfo (_meta.PackageFilePath), true);
		}
	}
}
