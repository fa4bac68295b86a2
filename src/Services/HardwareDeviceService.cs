using System;
using System.Collections.Generic;
using System.Linq;
using MainApp.Library;
using RocketApp.Attributes;
using Storage;

namespace MainApp.Services
{
	/// <summary>
	/// Keeps the disks whose Mac volume carries the drive-guide files, and the one the user chose.
	/// </summary>
	[Singleton]
	public class HardwareDeviceService
	{
		private readonly DiskWatcher _watcher = new DiskWatcher ();
		private readonly object _lock = new object ();

		public HardwareDeviceService ()
		{
			foreach (var disk in _watcher.Disks)
				AddDisk (disk);
			_watcher.DiskArrived += disk => {
				var volume = AddDisk (disk);
				if (volume != null)
					DiskArrived?.Invoke (volume);
			};
			_watcher.DiskRemoved += disk => {
				MacVolume volume;
				lock (_lock) {
					volume = CompatibleDisks.FirstOrDefault (x => x.Disk.FilePath == disk.FilePath);
					CompatibleDisks.Remove (volume);
				}
				if (volume != null)
					DiskRemoved?.Invoke (volume);
			};
		}

		public MacVolume SelectedDisk { get; set; }

		public List<MacVolume> CompatibleDisks { get; } = new List<MacVolume> ();

		public event Action<MacVolume> DiskArrived;
		public event Action<MacVolume> DiskRemoved;

		public string DisplaySize {
			get { return SizeHelper.GetSizeGroupDescription (SelectedDisk.Disk.Size); }
		}

		public bool TrySelectFirstCompatibleDisk ()
		{
			SelectedDisk = CompatibleDisks.FirstOrDefault ();
			return SelectedDisk != null;
		}

		public Volume FindVolumeWithDriveLetter (string path)
		{
			return Volume.FromPath (path);
		}

		/// <summary>
		/// Each partition whose Mac volume holds the drive-guide info joins CompatibleDisks, with
		/// that info loaded; the others are closed again.
		/// </summary>
		private MacVolume AddDisk (IDisk disk)
		{
			MacVolume compatible = null;
			foreach (var partition in disk.Partitions) {
				var volume = new MacVolume (disk, partition.Offset, partition.Size);
				if (volume.IsValidDriveGuideVolume ()) {
					volume.LoadDriveGuideInfo ();
					lock (_lock)
						CompatibleDisks.Add (volume);
					compatible = compatible ?? volume;
				} else {
					volume.Dispose ();
				}
			}
			return compatible;
		}
	}
}
