/*
 * Checks three things on the fresh program that ProgramTest sets up for each test: a drive-guide
 * volume read from a folder disk, disk discovery through the hardware service, and usage
 * reporting. The disks are folders under the test's own root. Usage reports land in usage.txt
 * under that root, since the base class names it through USAGE_REPORT_FILE.
 */
using System.IO;
using System.Text;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Services;
using Xunit;

namespace MainApp.Tests
{
	public class DriveTests : ProgramTest
	{
		[Fact]
		public void VolumeReadsItsFilesLabelAndUserFiles ()
		{
			// MakeDriveGuideDisk writes only the .ixdefen plists, with the listed items in the
			// manifest, so the items themselves are made by hand below.
			var disk = MakeDriveGuideDisk ("My Drive", "/Start Here.exe", "/Docs/");
			Write (Path.Combine (disk, "Start Here.exe"), "x");
			Directory.CreateDirectory (Path.Combine (disk, "Docs"));
			// A dot-named file next to the manifest items; HasUserFiles is still expected false
			// with it present.
			Write (Path.Combine (disk, ".hidden"), "x");

			using (var volume = OpenVolume (disk, ("ManifestItems", new[] { "/Start Here.exe", "/Docs/" }))) {
				Assert.True (volume.IsValidDriveGuideVolume ());
				Assert.Equal ("My Drive", volume.Label);
				Assert.Null (volume.OpenFileOnMacVolume ("/.ixdefen/Missing.plist"));
				using (var file = volume.OpenFileOnMacVolume (Paths.Manifest)) {
					var data = new byte[file.Size];
					Assert.Equal (data.Length, file.Read (data, 0, data.Length));
					Assert.Contains ("SetupVolumeItems", Encoding.UTF8.GetString (data));
				}
				Assert.False (volume.HasUserFiles);

				// Holiday.jpg is in no manifest list, and the volume was opened before it existed,
				// so HasUserFiles is expected to reflect files added later.
				Write (Path.Combine (disk, "Holiday.jpg"), "x");
				Assert.True (volume.HasUserFiles);
			}
		}

		[Fact]
		public void DiskWithoutDriveGuideFilesIsNotOffered ()
		{
			// Plain holds an ordinary file and no .ixdefen files, so it is not offered as
			// compatible.
			Write (Path.Combine (Disks, "Plain", "file.txt"), "x");
			var hardware = IoC.Get<HardwareDeviceService> ();

			Assert.Empty (hardware.CompatibleDisks);
			Assert.False (hardware.TrySelectFirstCompatibleDisk ());
		}

		[Fact]
		public void UsageIsReportedOnlyWhileTrackingIsOn ()
		{
			var usage = IoC.Get<UsageDataService> ();
			var reports = Path.Combine (Root, "usage.txt");
			// The report is expected to carry the selected disk's DisplayName, Drive X, as the
			// line checked below shows.
			IoC.Get<HardwareDeviceService> ().SelectedDisk = OpenVolume (MakeDriveGuideDisk ("D"), ("DisplayName", "Drive X"));

			usage.Submit (true);
			// Tracking starts off, so this first submit writes no report file.
			Assert.False (File.Exists (reports));

			usage.TrackingEnabled = true;
			usage.Submit (false);
			var line = Assert.Single (File.ReadAllLines (reports));
			Assert.Contains ("success=False", line);
			Assert.Contains ("Drive X", line);
		}
	}
}
