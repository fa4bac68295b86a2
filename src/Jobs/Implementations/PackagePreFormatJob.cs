using System.ComponentModel;
using MainApp.Library;

namespace MainApp.Jobs.Implementations
{
	/// <summary>
	/// Stages the package's files off the drive before the format erases them.
	/// </summary>
	public class PackagePreFormatJob : Job
	{
		private readonly OptionalPackage _package;

		public PackagePreFormatJob (OptionalPackage package)
		{
			_package = package;
		}

		public override bool HideInSummary { get { return true; } }

		protected override void Work (BackgroundWorker worker, DoWorkEventArgs e)
		{
			_package.CopyRequiredFilesFromOrigin ();
		}
	}
}
