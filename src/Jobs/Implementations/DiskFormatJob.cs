/*
 * Formats the selected disk's partition and records where the new volume is. Work picks the label
 * by file system and finds the partition's supported format with a matching name. It formats with
 * the origin's drive letter, then stores the new root in MetaService.FinalDrivePath for the copy
 * jobs that follow.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using MainApp.Services;

namespace MainApp.Jobs.Implementations
{
	/// <summary>
	/// Formats the selected volume's partition with the chosen file system; the new volume takes
	/// the origin's drive letter and becomes MetaService.FinalDrivePath.
	/// </summary>
	public class DiskFormatJob : Job
	{
		public enum FormatChoice
		{
			NTFS,
			EXFAT
		}

		private readonly string _originDriveLetter;
		private readonly HardwareDeviceService _hardwareDevice;
		private readonly MetaService _meta;

		public FormatChoice Format { get; set; } = FormatChoice.NTFS;

		public override string Description { get { return string.Format (Properties.Resources.FormatJobDescriptionTemplate, FileSystemName); } }

		/// <summary>
		/// Work compares this name exactly with the names in the partition's
		/// SupportedFileSystemFormats.
		/// </summary>
		private string FileSystemName { get { return Format == FormatChoice.NTFS ? "NTFS" : "exFAT"; } }

		public DiskFormatJob (string originDriveLetter)
		{
			_originDriveLetter = originDriveLetter;
			_hardwareDevice = IoC.Get<HardwareDeviceService> ();
			_meta = IoC.Get<MetaService> ();
		}

		protected override void Work (BackgroundWorker worker, DoWorkEventArgs e)
		{
			var volume = _hardwareDevice.SelectedDisk;
			var partition = volume.Partition;
			var label = Format == FormatChoice.NTFS ? volume.NewVolumeName : volume.NewVolumeNameShort;

			// First throws if the partition offers no format of that name; the job then ends with
			// an error, and JobsService stops the run.
			var fileSystem = partition.SupportedFileSystemFormats.First (x => x.Name == FileSystemName);
			var newVolume = partition.Format (fileSystem, label, _originDriveLetter);
			_meta.FinalDrivePath = new DirectoryInfo (newVolume.RootPath);
		}
	}
}
