/*
 * Opens a partition of a disk image through native calls and reads setup metadata stored on it.
 * The constructor opens the volume handle; LoadDriveGuideInfo then reads the manifest and info
 * property lists, and the info list names icon, guide and product image files that are read from
 * the resources folder on the same volume. Every file read goes through OpenFileOnMacVolume, which
 * yields null for a missing file. Dispose closes the volume handle.
 */
using System;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using PListLibrary;
using PListLibrary.Documents;
using MainApp.Library;
using MainApp.Library.Native;
using Storage;

namespace MainApp.Library
{
	public class MacVolume : System.IDisposable
	{
		private IntPtr _volumeHandle;
		private long _offset;
		private long _size;
		private bool _isInitialized;
		private PListDocument _infoPList;
		private PListDocument _manifestPList;
		private bool _isEXFATSupported;
		private IDisk _disk;

		public string DisplayName { get; private set; } = string.Empty;

		public string Manufacturer { get; private set; } = string.Empty;

		public string VolumeIconFileName { get; private set; }

		public byte[] VolumeIconFileContents { get; private set; }

		public BitmapImage VolumeIcon { get; private set; }

		public string NewVolumeName { get; private set; } = string.Empty;

		public string NewVolumeNameShort { get; private set; } = string.Empty;

		public string DocumentationFileName { get; private set; }

		public byte[] DocumentationFileContents { get; private set; }

		public string[] ManifestItems { get; private set; }

		public string HardwareImageFileName { get; private set; }

		public BitmapImage HardwareImage { get; private set; }

		public bool IsEXFATSupported { get { return _isEXFATSupported; } }

		public IDisk Disk { get { return _disk; } }

		public MacVolume (IDisk disk, long partitionOffset, long partitionSize)
		{
			_disk = disk;
			_offset = partitionOffset;
			_size = partitionSize;
			// A negative HRESULT from the native open becomes the matching .NET exception, so a
			// failed open never yields an instance.
			int hr = NativeMethods.OpenMacVolume (_disk.FilePath, _offset, _size, out _volumeHandle);
			if (hr < 0) {
				throw Marshal.GetExceptionForHR (hr);
			}
			// The exFAT check runs on a thread-pool thread and the constructor blocks until it
			// finishes; it uses the partition whose offset equals this volume's offset.
			Task.Run (() => {

				_isEXFATSupported = Partition.SupportedFileSystemFormats.Where (x => x.Name == "exFAT").Count () > 0;
			}).Wait ();
		}

		public bool IsValidDriveGuideVolume ()
		{
			// A volume counts as valid as soon as its info file opens; the contents are not read.
			using (var macFile = OpenFileOnMacVolume(Paths.Info)) {
				if (macFile != null)
					return true;
			}
			return false;
		}

		public void LoadDriveGuideInfo ()
		{
			// _isInitialized is set only when the info file opens, so on a volume without it each
			// call parses the manifest again.
			if (!_isInitialized) {
				using (var macFile = OpenFileOnMacVolume(Paths.Manifest)) {
					if (macFile != null) {
						// The buffer is sized from the native file size and filled in one read
						// from offset zero.
						byte[] data = new byte[macFile.Size];
						macFile.Read (data, 0, data.Length);

						string fileContents = Encoding.UTF8.GetString (data);

						ParseManifestFile(fileContents);
					}
				}

				using (var macFile = OpenFileOnMacVolume(Paths.Info)) {
					if (macFile != null) {
						byte[] data = new byte[macFile.Size];
						macFile.Read (data, 0, data.Length);

						string fileContents = Encoding.UTF8.GetString (data);
						
						ParseInfoFile(fileContents);
						
						// Mark me as loaded.
						_isInitialized = true;
					}
				}
			}
		}

		void ParseManifestFile (string fileContents)
		{
			_manifestPList = PList.Parse (fileContents);

			// ManifestItems stays null when the key is missing, and that null is what HasUserFiles
			// passes to the native check.
			PListEntry setupVolumeItems = _manifestPList.Root ["SetupVolumeItems"];
			if (setupVolumeItems != null) {
				List<string> items = new List<string> ();
				foreach (PListEntry child in setupVolumeItems.Children) {
					string item = (string)child;
					items.Add (item);
				}
				ManifestItems = items.ToArray ();
			}
		}

		void ParseInfoFile (string fileContents)
		{
			if (!string.IsNullOrEmpty (fileContents)) {
				_infoPList = PList.Parse (fileContents);

				// Grab the display name and manufacturer.
				DisplayName = (string)_infoPList.Root ["ProductName"];
				Manufacturer = (string)_infoPList.Root ["Manufacturer"];
				NewVolumeName = (string)_infoPList.Root ["UserVolumeName"];
				NewVolumeNameShort = (string)_infoPList.Root ["UserVolumeNameShort"];

				// Read the volume icon.
				VolumeIconFileName = (string)_infoPList.Root ["VolumeIconWindows"];
				// A missing resource gives null contents, and LoadImageFromBinary then returns a
				// null image rather than throwing.
				VolumeIconFileContents = LoadFileFromResources (VolumeIconFileName);
				VolumeIcon = LoadImageFromBinary (VolumeIconFileContents);

				// Read the documentation.
				DocumentationFileName = (string)_infoPList.Root ["UserGuideName"];
				DocumentationFileContents = LoadFileFromResources (DocumentationFileName);

				// Read the hardware image.
				HardwareImageFileName = (string)_infoPList.Root ["ProductImage"];
				HardwareImage = LoadImageFromResources (HardwareImageFileName);
			}
		}

		private BitmapImage LoadImageFromResources (string fileName)
		{
			// Load the raw data for the resource.
			byte[] contents = LoadFileFromResources (fileName);
			// Given the raw data, create the image.
			return LoadImageFromBinary (contents);
		}

		private BitmapImage LoadImageFromBinary (byte[] fileData)
		{
			if (fileData == null)
				return null;
			using (MemoryStream fileStream = new MemoryStream(fileData)) {
				fileStream.Seek (0, SeekOrigin.Begin);
				BitmapImage result = new BitmapImage ();
				result.BeginInit ();
				// OnLoad decodes the whole image during EndInit, so the stream may be disposed
				// afterwards; Freeze makes the image immutable so other threads may use it.
				result.CacheOption = BitmapCacheOption.OnLoad;
				result.StreamSource = fileStream;
				result.EndInit ();
				result.Freeze ();
				return result;
			}
		}

		private byte[] LoadFileFromResources (string fileName)
		{
			// Resources ends with a slash, so a name like icon.png becomes
			// /.ixdefen/Resources/icon.png.
			string fullPath = Paths.Resources + fileName;
			using (MacFile file = OpenFileOnMacVolume(fullPath)) {
				if (file == null)
					return null;
				byte[] result = new byte[file.Size];
				file.Read (result, 0, result.Length);
				return result;
			}
		}

		public string Label {
			get {
				string label;
				NativeMethods.GetVolumeLabel (_volumeHandle, out label);
				return label;
			}
		}

		public bool HasUserFiles {
			get {
				int hr;
				bool hasUserFiles;
				hr = NativeMethods.GetVolumeHasUserFiles (_volumeHandle, ManifestItems, out hasUserFiles);
				if (hr < 0) {
					throw Marshal.GetExceptionForHR (hr);
				}
				return hasUserFiles;
			}
		}

		public IPartition Partition {
			get {
				// Returns null when no partition of the disk starts at this volume's offset.
				return Disk.Partitions.Where (x => x.Offset == _offset).FirstOrDefault ();
			}
		}

		public void Dispose ()
		{
			NativeMethods.CloseMacVolume (_volumeHandle);
			_volumeHandle = IntPtr.Zero;
		}

		public MacFile OpenFileOnMacVolume (string path)
		{
			IntPtr fileHandle;
			NativeMethods.OpenMacFile (_volumeHandle, path, out fileHandle);
			// A zero handle yields null instead of a MacFile; callers must check for null and
			// dispose what they receive.
			if (fileHandle == IntPtr.Zero) {
				return null;
			}
			return new MacFile (fileHandle);
		}
	}
}
