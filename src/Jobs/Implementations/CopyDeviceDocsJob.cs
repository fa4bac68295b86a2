/*
 * Writes the selected disk's documentation bytes, under its documentation file name, to the root
 * of the new volume; MetaService.FinalDrivePath must already be set, as DiskFormatJob sets it, or
 * Work fails.
 */
using System.ComponentModel;
using System.IO;
using Caliburn.Micro;
using MainApp.Services;

namespace MainApp.Jobs.Implementations
{
	/// <summary>
	/// Writes the selected drive's documentation onto the new volume.
	/// </summary>
	public class CopyDeviceDocsJob : Job
	{
		private readonly HardwareDeviceService _hardwareDevice;
		private readonly MetaService _meta;

		public override string Description { get { return Properties.Resources.CopyDocsJobDescription; } }

		public CopyDeviceDocsJob ()
		{
			_hardwareDevice = IoC.Get<HardwareDeviceService> ();
			_meta = IoC.Get<MetaService> ();
		}

		protected override void Work (BackgroundWorker worker, DoWorkEventArgs e)
		{
			var volume = _hardwareDevice.SelectedDisk;
			// File.WriteAllBytes replaces any file of that name.
			File.WriteAllBytes (Path.Combine (_meta.FinalDrivePath.FullName, volume.DocumentationFileName), volume.DocumentationFileContents);
		}
	}
}
