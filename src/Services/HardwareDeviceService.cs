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
				foreach (var volume in AddDisk (disk))
					DiskArrived?.Invoke (volume);
			};
			_watcher.DiskRemoved += disk => {
				List<MacVolume> removed;
				lock (_lock) {
					removed = CompatibleDisks.Where (x => x.Disk.FilePath == disk.FilePath).ToList ();
					CompatibleDisks.RemoveAll (removed.Contains);
				}
				foreach (var volume in removed)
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
		private List<MacVolume> AddDisk (IDisk disk)
		{
			var compatible = new List<MacVolume> ();
			foreach (var partition in disk.Partitions) {
				var volume = new MacVolume (disk, partition.Offset, partition.Size);
				if (volume.IsValidDriveGuideVolume ()) {
					volume.LoadDriveGuideInfo ();
					compatible.Add (volume);
				} else {
					volume.Dispose ();
				}
			}
			lock (_lock)
				CompatibleDisks.AddRange (compatible);
			return compatible;
		}
	}
}
