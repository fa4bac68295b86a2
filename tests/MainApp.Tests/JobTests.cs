/*
 * Drives the jobs queue and the real job types against folder disks: run order and failure
 * handling, formatting, copying manifest items and documentation, package lookup from plists, and
 * removal-policy changes. Most tests queue jobs and then call RunJobs, which blocks until the
 * queue empties or a job fails. The tests then check the folders, the Volume registry and the
 * services. Plists are built with the PList and Array helpers, so the keys are the ones the
 * services read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using MainApp.Jobs;
using MainApp.Jobs.Implementations;
using MainApp.Library;
using MainApp.Services;
using Storage;
using Xunit;

namespace MainApp.Tests
{
	public class JobTests : ProgramTest
	{
		/// <summary>
		/// A job that logs its name when it runs and, when told to fail, throws an IOException; the
		/// test later finds that message in GlobalState.ErrorDescription.
		/// </summary>
		class RecordingJob : Job
		{
			readonly List<string> _log;
			readonly string _name;
			readonly bool _fails;

			public RecordingJob (List<string> log, string name, bool fails = false)
			{
				_log = log;
				_name = name;
				_fails = fails;
			}

			protected override void Work (BackgroundWorker worker, DoWorkEventArgs e)
			{
				_log.Add (_name);
				if (_fails)
					throw new IOException (_name + " failed");
			}
		}

		[Fact]
		public void QueueRunsInOrderAndStopsAtAFailure ()
		{
			var jobs = IoC.Get<JobsService> ();
			var log = new List<string> ();
			var second = new RecordingJob (log, "second", fails: true);
			var third = new RecordingJob (log, "third");
			jobs.Add (second);
			jobs.Add (third);
			// Inserted at index 0 after the other two were added, so the run order is first,
			// second, third.
			jobs.Insert (new RecordingJob (log, "first"), 0);
			var progress = new List<float> ();
			// Records Progress at each completion. First succeeds with 1 of 3 jobs done, giving
			// 1/3. Second then fails and progress stays at 1/3, so there are two entries and third
			// never runs.
			jobs.JobCompleted += job => progress.Add (jobs.Progress);

			RunJobs ();

			Assert.Equal (new[] { "first", "second" }, log);
			// The failed job and every job after it stay queued; only the finished first job is
			// removed.
			Assert.Equal (new Job[] { second, third }, jobs.ToArray ());
			Assert.False (second.CompletedSuccessfully);
			Assert.Equal ("second failed", GlobalState.ErrorDescription);
			Assert.Equal (new[] { 1f / 3, 1f / 3 }, progress);
			Assert.True (jobs.WorkWasPerformed);
		}

		/// <summary>
		/// Each row pairs a format choice with the file system name that FolderDisk offers and the
		/// expected label: NewVolumeName for NTFS, NewVolumeNameShort for exFAT.
		/// </summary>
		[Theory]
		[InlineData (DiskFormatJob.FormatChoice.NTFS, "NTFS", "SETUP DRIVE")]
		[InlineData (DiskFormatJob.FormatChoice.EXFAT, "exFAT", "SETUP")]
		public void FormatLeavesAnEmptyLabelledVolume (DiskFormatJob.FormatChoice format, string fileSystem, string label)
		{
			var disk = MakeDriveGuideDisk ("Mac Drive");
			IoC.Get<HardwareDeviceService> ().SelectedDisk = OpenVolume (disk, ("NewVolumeName", "SETUP DRIVE"), ("NewVolumeNameShort", "SETUP"));
			// FolderDisk ignores the drive letter it is handed; the new volume's root is the disk
			// folder itself.
			IoC.Get<JobsService> ().Add (new DiskFormatJob ("E:\\") { Format = format });

			RunJobs ();

			Assert.Empty (Directory.GetFileSystemEntries (disk));
			// FromPath finds the entry that Volume.Format registered for this folder, which
			// carries its file system and label.
			var volume = Volume.FromPath (disk);
			Assert.Equal (fileSystem, volume.FileSystem);
			Assert.Equal (label, volume.FriendlyName);
			Assert.Equal (new DirectoryInfo (disk).FullName, IoC.Get<MetaService> ().FinalDrivePath.FullName);
		}

		[Fact]
		public void ManifestItemsAndDocumentationReachTheNewVolume ()
		{
			var target = Path.Combine (Root, "new volume");
			Directory.CreateDirectory (target);
			// The manifest lists a root file, a relative file and a folder; Other.txt is left
			// unlisted and must not reach the target.
			Write (Path.Combine (Origin, ".ixdefen/Manifest.plist"), PList (Array ("SetupVolumeItems", "/Start Here.exe", "ReadMe.txt", "/.PackageFiles/")));
			Write (Path.Combine (Origin, "Start Here.exe"), "start");
			Write (Path.Combine (Origin, "ReadMe.txt"), "read me");
			Write (Path.Combine (Origin, ".PackageFiles", "setup.exe"), "package");
			Write (Path.Combine (Origin, "Other.txt"), "other");
			IoC.Get<MetaService> ().FinalDrivePath = new DirectoryInfo (target);
			IoC.Get<HardwareDeviceService> ().SelectedDisk = OpenVolume (MakeDriveGuideDisk ("D"),
				("DocumentationFileName", "Guide.pdf"), ("DocumentationFileContents", new byte[] { 1, 2, 3 }));
			var jobs = IoC.Get<JobsService> ();
			jobs.Add (new CopyManifestJob ());
			jobs.Add (new CopyDeviceDocsJob ());

			RunJobs ();

			Assert.Empty (jobs);
			Assert.Equal ("start", File.ReadAllText (Path.Combine (target, "Start Here.exe")));
			Assert.Equal ("read me", File.ReadAllText (Path.Combine (target, "ReadMe.txt")));
			Assert.Equal (new byte[] { 1, 2, 3 }, File.ReadAllBytes (Path.Combine (target, "Guide.pdf")));
			// Sorting ordinally fixes the order. Only these three are expected, so neither
			// Other.txt nor the listed .PackageFiles folder appears in the target.
			Assert.Equal (new[] { "Guide.pdf", "ReadMe.txt", "Start Here.exe" }, Directory.GetFileSystemEntries (target).Select (Path.GetFileName).OrderBy (x => x, StringComparer.Ordinal));
		}

		[Fact]
		public void PackageIsFoundByNameWithItsActions ()
		{
			// Packages.plist in the Windows drive-guide folder points by Mac path to the package's
			// own plist.
			Write (Path.Combine (Origin, ".ixdefen/Drive Guide/Windows/Packages.plist"), PList (Array ("Packages", "/Packages/Backup.plist")));
			Write (Path.Combine (Origin, "Packages/Backup.plist"), PList (
				"<key>PackageName</key><string>Backup App</string>" +
				"<key>LaunchPathWindows</key><string>/Backup/setup.exe</string>" +
				"<key>LaunchRequiredWindows</key><true/>" +
				"<key>SourceNameWindows</key><dict>" + Array ("Product", "/Backup/setup.exe") + Array ("Documentation", "/Backup/Guide.pdf") + "</dict>" +
				"<key>DestPathWindows</key><dict>" + Array ("Product", "TARGET_VOLUME/Backup/") + Array ("Documentation", "TARGET_VOLUME/Docs/") + "</dict>"));
			var packages = IoC.Get<PackageService> ();

			var package = packages.FindPackage ("Backup App");

			Assert.True (package.LaunchRequired);
			// Mac paths come back as Windows paths relative to the origin: the leading slash is
			// dropped and slashes become backslashes.
			Assert.Equal ("Backup\\setup.exe", package.LaunchPath);
			var product = Assert.Single (package._productActions);
			Assert.Equal ("Backup\\setup.exe", product.SourcePath);
			// TARGET_VOLUME is kept as written; only its slashes are turned into backslashes.
			Assert.Equal ("TARGET_VOLUME\\Backup\\", product.DestPath);
			Assert.True (package.HasDocumentation);
			Assert.True (package.InstallDocumentation);
			Assert.Equal ("Backup\\Guide.pdf", Assert.Single (package._documentActions).SourcePath);
			// A name with no matching package gives null rather than an error.
			Assert.Null (packages.FindPackage ("Other App"));
		}

		[Fact]
		public void RemovalPolicyReadsBackAndConfigErrorLeavesIt ()
		{
			var disk = MakeDriveGuideDisk ("D");
			var volume = OpenVolume (disk);
			IoC.Get<HardwareDeviceService> ().SelectedDisk = volume;
			var policy = new PolicyService ();
			Assert.Equal (PolicyValue.OptimizedForPerformance, policy.GetValue (volume.Disk));
			var jobs = IoC.Get<JobsService> ();
			jobs.Add (new PolicyChangeJob { Policy = PolicyValue.OptimizedForQuickRemoval });

			RunJobs ();
			Assert.Equal (PolicyValue.OptimizedForQuickRemoval, policy.GetValue (volume.Disk));

			// A ConfigError job leaves the stored value unchanged. The queue still empties, and
			// RunJobs leaves a failed job queued, so this job counts as a success.
			jobs.Add (new PolicyChangeJob { Policy = PolicyValue.ConfigError });
			RunJobs ();
			Assert.Equal (PolicyValue.OptimizedForQuickRemoval, policy.GetValue (volume.Disk));
			Assert.Empty (jobs);
		}
	}
}
