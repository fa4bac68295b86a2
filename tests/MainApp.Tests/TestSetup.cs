using System;
using System.IO;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using MainApp.Jobs;
using MainApp.Library;
using MainApp.Services;
using Storage;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace MainApp.Tests
{
	/// <summary>
	/// A fresh program for each test, set up through AppBootstrapper, with an origin folder and a
	/// folder of stand-in disks in a temp folder of its own.
	/// </summary>
	public abstract class ProgramTest : IDisposable
	{
		protected readonly string Root = Path.Combine (Path.GetTempPath (), "mainapp-tests-" + Guid.NewGuid ().ToString ("N"));
		protected string Origin => Path.Combine (Root, "origin");
		protected string Disks => Path.Combine (Root, "disks");
		protected readonly AppBootstrapper Bootstrapper = new AppBootstrapper ();

		protected ProgramTest ()
		{
			Directory.CreateDirectory (Origin);
			Directory.CreateDirectory (Disks);
			Environment.SetEnvironmentVariable ("STORAGE_DISKS", Disks);
			Environment.SetEnvironmentVariable ("USAGE_REPORT_FILE", Path.Combine (Root, "usage.txt"));
			GlobalState.ErrorDescription = null;
			Bootstrapper.Start (new string[0], Origin, null);
		}

		public void Dispose ()
		{
			Environment.SetEnvironmentVariable ("STORAGE_DISKS", null);
			Directory.Delete (Root, true);
		}

		protected static string PList (string body)
		{
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" + body + "</dict></plist>";
		}

		protected static string Array (string key, params string[] items)
		{
			return "<key>" + key + "</key><array>" + string.Concat (System.Array.ConvertAll (items, x => "<string>" + x + "</string>")) + "</array>";
		}

		protected static void Write (string path, string content)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (path));
			File.WriteAllText (path, content);
		}

		/// <summary>
		/// Runs the queue as Progress does and waits until it is empty or a job has failed.
		/// </summary>
		protected static void RunJobs ()
		{
			var jobs = IoC.Get<JobsService> ();
			using (var done = new ManualResetEventSlim ()) {
				Action<Job> completed = job => {
					if (!job.CompletedSuccessfully || !jobs.Any ())
						done.Set ();
				};
				jobs.JobCompleted += completed;
				jobs.Run ();
				Assert.True (done.Wait (10000), "the jobs did not finish");
				jobs.JobCompleted -= completed;
			}
		}

		/// <summary>
		/// A stand-in disk whose Mac volume carries the drive-guide files. It stands outside the disks
		/// that HardwareDeviceService finds, which load the drive-guide info and with it a WPF image.
		/// </summary>
		protected string MakeDriveGuideDisk (string name, params string[] manifestItems)
		{
			var disk = Path.Combine (Root, "volumes", name);
			Write (Path.Combine (disk, ".ixdefen/DriveInfo.plist"), PList ("<key>ProductName</key><string>Drive</string>"));
			Write (Path.Combine (disk, ".ixdefen/Manifest.plist"), PList (Array ("SetupVolumeItems", manifestItems)));
			return disk;
		}

		/// <summary>
		/// The volume on a disk folder, with the drive-guide info that LoadDriveGuideInfo would read
		/// set directly: loading it makes a WPF image, which can't be made here.
		/// </summary>
		protected static MacVolume OpenVolume (string diskPath, params (string Name, object Value)[] info)
		{
			var volume = new MacVolume (new FolderDisk (diskPath), 0, 0);
			foreach (var (name, value) in info)
				typeof (MacVolume).GetProperty (name).SetValue (volume, value);
			return volume;
		}
	}
}
