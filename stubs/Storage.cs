// Stand-in for the disk-management library and the machine's disks. A disk is a folder under the
// folder that the environment variable STORAGE_DISKS names (none set: no disks); it has one
// partition at offset 0 whose content is the folder. Formatting empties the folder and keeps the
// file system and label; the new volume's root is the folder itself, so the drive letter that the
// format call is handed is not assigned here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Devices;

namespace Devices
{
	public enum CM_REMOVAL_POLICY
	{
		EXPECT_NO_REMOVAL = 1,
		EXPECT_ORDERLY_REMOVAL = 2,
		EXPECT_SURPRISE_REMOVAL = 3
	}

	public class Device
	{
		public CM_REMOVAL_POLICY RemovalPolicy { get; } = CM_REMOVAL_POLICY.EXPECT_SURPRISE_REMOVAL;
	}
}

namespace Storage
{
	public interface IDisk
	{
		string FilePath { get; }
		long Size { get; }
		bool IsOnline { get; }
		IEnumerable<IPartition> Partitions { get; }
		DiskInterface DiskInterface { get; }
	}

	public interface IPartition
	{
		long Offset { get; }
		long Size { get; }
		IEnumerable<FileSystemFormat> SupportedFileSystemFormats { get; }
		Volume Format (FileSystemFormat fileSystem, string label, string driveLetter);
	}

	public class DiskInterface
	{
		public Device Device { get; } = new Device ();
	}

	public class FileSystemFormat
	{
		public FileSystemFormat (string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public class Volume
	{
		static readonly ConcurrentDictionary<string, Volume> Formatted = new ConcurrentDictionary<string, Volume> ();

		Volume (string rootPath, string fileSystem, string friendlyName)
		{
			RootPath = rootPath;
			FileSystem = fileSystem;
			FriendlyName = friendlyName;
		}

		public string RootPath { get; }
		public string FileSystem { get; }
		public string FriendlyName { get; }

		// The volume that holds the path: a formatted disk's with its label, else the path's own.
		public static Volume FromPath (string path)
		{
			var full = Path.GetFullPath (path).TrimEnd (Path.DirectorySeparatorChar);
			var formatted = Formatted.Values.FirstOrDefault (v => full == v.RootPath || full.StartsWith (v.RootPath + Path.DirectorySeparatorChar));
			return formatted ?? new Volume (full, null, new DirectoryInfo (path).Name);
		}

		internal static Volume Format (string rootPath, string fileSystem, string label)
		{
			var root = new DirectoryInfo (rootPath);
			foreach (var file in root.GetFiles ())
				file.Delete ();
			foreach (var dir in root.GetDirectories ())
				dir.Delete (true);
			var volume = new Volume (root.FullName.TrimEnd (Path.DirectorySeparatorChar), fileSystem, label);
			Formatted [volume.RootPath] = volume;
			return volume;
		}
	}

	public class FolderDisk : IDisk, IPartition
	{
		static readonly FileSystemFormat[] Formats = { new FileSystemFormat ("NTFS"), new FileSystemFormat ("exFAT") };

		public FolderDisk (string path)
		{
			FilePath = path;
		}

		public string FilePath { get; }
		public long Size { get { return new DriveInfo (Path.GetPathRoot (Path.GetFullPath (FilePath))).TotalSize; } }
		public bool IsOnline { get { return Directory.Exists (FilePath); } }
		public IEnumerable<IPartition> Partitions { get { return new IPartition[] { this }; } }
		public DiskInterface DiskInterface { get; } = new DiskInterface ();
		public long Offset { get { return 0; } }
		public IEnumerable<FileSystemFormat> SupportedFileSystemFormats { get { return Formats; } }

		public Volume Format (FileSystemFormat fileSystem, string label, string driveLetter)
		{
			return Volume.Format (FilePath, fileSystem.Name, label);
		}
	}

	// Lists the disks there are and tells of disks that arrive and are removed.
	public class DiskWatcher : IDisposable
	{
		readonly FileSystemWatcher _watcher;

		public DiskWatcher ()
		{
			var root = Environment.GetEnvironmentVariable ("STORAGE_DISKS");
			if (string.IsNullOrEmpty (root) || !Directory.Exists (root))
				return;
			Disks = Directory.GetDirectories (root).OrderBy (x => x).Select (x => new FolderDisk (x)).ToList ();
			_watcher = new FileSystemWatcher (root) { NotifyFilter = NotifyFilters.DirectoryName };
			_watcher.Created += (s, e) => DiskArrived?.Invoke (new FolderDisk (e.FullPath));
			_watcher.Deleted += (s, e) => DiskRemoved?.Invoke (new FolderDisk (e.FullPath));
			_watcher.EnableRaisingEvents = true;
		}

		public IEnumerable<IDisk> Disks { get; } = new IDisk[0];

		public event Action<IDisk> DiskArrived;
		public event Action<IDisk> DiskRemoved;

		public void Dispose ()
		{
			_watcher?.Dispose ();
		}
	}
}
