/*
 * Drives the setup wizard on the fresh program from ProgramTest, covering the screen list,
 * navigation and disk choice. It also checks how screens queue and reorder jobs, and how Progress,
 * Finished and Cancelled follow a run. Each wizard comes from Bootstrapper.CreateWizard and is
 * activated, screens are switched with ActivateItemAsync, and the jobs queue is checked after
 * those switches. Disks are folder disks whose drive-guide info is set through OpenVolume. Screens
 * reached at the end of a run are awaited by polling ActiveItem for up to ten seconds, because the
 * queue runs in the background.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Jobs;
using MainApp.Jobs.Implementations;
using MainApp.Library;
using MainApp.Services;
using MainApp.ViewModels.Stages;
using MainApp.ViewModels.Wizard;
using Xunit;

namespace MainApp.Tests
{
	public class WizardTests : ProgramTest
	{
		/// <summary>
		/// A job that succeeds, or throws InvalidOperationException with Failure as its message
		/// when Failure is set.
		/// </summary>
		class TestJob : Job
		{
			public string Failure;

			protected override void Work (BackgroundWorker worker, DoWorkEventArgs e)
			{
				if (Failure != null)
					throw new InvalidOperationException (Failure);
			}
		}

		JobsService Jobs => IoC.Get<JobsService> ();

		async Task<WizardViewModel> StartWizard ()
		{
			var wizard = Bootstrapper.CreateWizard ();
			await ((IActivate)wizard).ActivateAsync ();
			return wizard;
		}

		/// <summary>
		/// Finds the one screen of type T among the wizard's items; Single throws if there is none
		/// or more than one.
		/// </summary>
		static T Screen<T> (WizardViewModel wizard) => wizard.Items.OfType<T> ().Single ();

		MacVolume SelectDisk (params (string, object)[] info)
		{
			var volume = OpenVolume (MakeDriveGuideDisk ("Mac Drive", "/Start Here.exe"), info);
			// ManifestItems is set to match the one item written into the disk's manifest,
			// whatever info the caller passes.
			typeof (MacVolume).GetProperty ("ManifestItems").SetValue (volume, new[] { "/Start Here.exe" });
			IoC.Get<HardwareDeviceService> ().SelectedDisk = volume;
			return volume;
		}

		[Fact]
		public async Task WizardOpensOnIntroductionOfItsEightScreens ()
		{
			var wizard = await StartWizard ();

			Assert.Equal (new[] { typeof (IntroductionViewModel), typeof (ChooseDiskViewModel), typeof (FormatChoiceViewModel),
				typeof (AcronisChoiceViewModel), typeof (ConfirmationViewModel), typeof (ProgressViewModel),
				typeof (FinishedViewModel), typeof (CancelledViewModel) }, wizard.Items.Select (x => x.GetType ()));
			Assert.IsType<IntroductionViewModel> (wizard.ActiveItem);
			Assert.False (wizard.CanNavigateBack);
			Assert.False (wizard.HasFinish);
		}

		[Fact]
		public async Task LicenceEnablesNextAndUsageChoiceReachesTheService ()
		{
			var wizard = await StartWizard ();
			var introduction = (IntroductionViewModel)wizard.ActiveItem;
			// Next stays off until the licence is accepted.
			Assert.False (wizard.CanNavigateNext);

			introduction.LicenseAccepted = true;
			introduction.UsageEnabled = true;

			Assert.True (wizard.CanNavigateNext);
			// The usage switch is expected to reach UsageDataService while the introduction is
			// still the active screen.
			Assert.True (IoC.Get<UsageDataService> ().TrackingEnabled);
		}

		[Fact]
		public async Task NavigationSkipsScreensAndFinishCanActAsNext ()
		{
			var wizard = await StartWizard ();
			var volume = OpenVolume (MakeDriveGuideDisk ("Only Drive"));
			var hardware = IoC.Get<HardwareDeviceService> ();
			// With exactly one compatible disk, Next from the introduction selects that disk and
			// lands on FormatChoice, passing over ChooseDisk.
			hardware.CompatibleDisks.Add (volume);

			wizard.NextScreen ();
			Assert.IsType<FormatChoiceViewModel> (wizard.ActiveItem);
			Assert.Same (volume, hardware.SelectedDisk);

			// Back from FormatChoice also passes over ChooseDisk and returns to the introduction.
			wizard.PreviousScreen ();
			Assert.IsType<IntroductionViewModel> (wizard.ActiveItem);

			// With FinishAsNavigateNext set, Finish moves forward instead of ending the wizard.
			wizard.FinishAsNavigateNext = true;
			wizard.Finish ();
			Assert.IsType<FormatChoiceViewModel> (wizard.ActiveItem);
		}

		[Fact]
		public async Task ChooseDiskKeepsTheSelectionOnlyWhileItsDiskIsThere ()
		{
			var wizard = await StartWizard ();
			var hardware = IoC.Get<HardwareDeviceService> ();
			var second = OpenVolume (MakeDriveGuideDisk ("Second"));
			hardware.CompatibleDisks.AddRange (new[] { OpenVolume (MakeDriveGuideDisk ("First")), second });
			var chooseDisk = Screen<ChooseDiskViewModel> (wizard);
			await wizard.ActivateItemAsync (chooseDisk);
			// Picking the second entry lets a kept selection be told apart from a default first
			// pick.
			chooseDisk.SelectedItem = chooseDisk.DiskList[1];

			// Leaving the screen and coming back keeps the choice while its disk is still
			// compatible, and Next stays on.
			await wizard.ActivateItemAsync (Screen<IntroductionViewModel> (wizard));
			await wizard.ActivateItemAsync (chooseDisk);
			Assert.Same (second, chooseDisk.SelectedItem.Drive);
			Assert.True (wizard.CanNavigateNext);

			await wizard.ActivateItemAsync (Screen<IntroductionViewModel> (wizard));
			// Removing the chosen disk while another screen is active clears both the screen's and
			// the service's selection on the next activation, and Next turns off.
			hardware.CompatibleDisks.Remove (second);
			await wizard.ActivateItemAsync (chooseDisk);
			Assert.Null (chooseDisk.SelectedItem);
			Assert.Null (hardware.SelectedDisk);
			Assert.False (wizard.CanNavigateNext);
		}

		[Fact]
		public async Task FormatChoiceQueuesFormatContentAndDocs ()
		{
			var wizard = await StartWizard ();
			SelectDisk (("DocumentationFileContents", new byte[] { 1 }));
			var formatChoice = Screen<FormatChoiceViewModel> (wizard);

			// With a selected disk that has documentation contents, activating FormatChoice queues
			// the format, content-copy and docs-copy jobs in that order.
			await wizard.ActivateItemAsync (formatChoice);
			Assert.Equal (new[] { typeof (DiskFormatJob), typeof (CopyManifestJob), typeof (CopyDeviceDocsJob) }, Jobs.Select (x => x.GetType ()));

			// Changing the choices updates the queue at once: the docs job goes, and the first job
			// now formats as exFAT.
			formatChoice.NTFSSelected = false;
			formatChoice.EXFATSelected = true;
			formatChoice.CopyDocumentationEnabled = false;
			Assert.Equal (new[] { typeof (DiskFormatJob), typeof (CopyManifestJob) }, Jobs.Select (x => x.GetType ()));
			Assert.Equal (DiskFormatJob.FormatChoice.EXFAT, ((DiskFormatJob)Jobs.First ()).Format);
		}

		[Theory]
		[InlineData (DriveGuideMode.Normal)]
		[InlineData (DriveGuideMode.InEditor)]
		public async Task PackageScreenIsSkippedWithoutThePackageAndQueuesAroundTheOtherJobs (DriveGuideMode mode)
		{
			// A wizard made before any Packages.plist exists skips the package screen; the plists
			// are written only after this check.
			Assert.Equal (WizardNavigationResponse.SkipThisScreen, Screen<AcronisChoiceViewModel> (Bootstrapper.CreateWizard ()).RequestNavigation);

			Write (Path.Combine (Origin, ".ixdefen/Drive Guide/Windows/Packages.plist"), PList (Array ("Packages", "/Backup.plist")));
			// With this package present the screen is shown; the empty SourceNameWindows dict
			// gives it no copy actions.
			Write (Path.Combine (Origin, "Backup.plist"), PList ("<key>PackageName</key><string>Acronis Cyber Protect Home Office</string>" +
				"<key>LaunchPathWindows</key><string>setup.exe</string><key>LaunchRequiredWindows</key><false/><key>SourceNameWindows</key><dict/>"));
			IoC.Get<MetaService> ().LaunchMode = mode;
			var other = new TestJob ();
			// A job queued before the wizard starts shows where the package jobs land relative to
			// existing ones.
			Jobs.Add (other);
			var wizard = await StartWizard ();
			var packageScreen = Screen<AcronisChoiceViewModel> (wizard);
			Assert.Equal (WizardNavigationResponse.ShowThisScreen, packageScreen.RequestNavigation);

			await wizard.ActivateItemAsync (packageScreen);
			await wizard.ActivateItemAsync (Screen<IntroductionViewModel> (wizard));

			// In the editor no pre-format job is queued. Otherwise it goes first, ahead of the
			// existing job. In both modes the processor job goes last, as the description check
			// expects.
			var expected = mode == DriveGuideMode.InEditor
				? new[] { typeof (TestJob), typeof (PackageProcessorJob) }
				: new[] { typeof (PackagePreFormatJob), typeof (TestJob), typeof (PackageProcessorJob) };
			Assert.Equal (expected, Jobs.Select (x => x.GetType ()));
			Assert.Equal ("Install the backup application", Jobs.Last ().Description);
		}

		[Fact]
		public async Task ConfirmationListsVisibleJobsAndIsSkippedWithoutJobs ()
		{
			var wizard = await StartWizard ();
			SelectDisk ();
			var confirmation = Screen<ConfirmationViewModel> (wizard);
			// With an empty queue the confirmation screen is skipped.
			Assert.Equal (WizardNavigationResponse.SkipThisScreen, confirmation.RequestNavigation);

			Jobs.Add (new PackagePreFormatJob (new OptionalPackage (null)));
			Jobs.Add (new PolicyChangeJob { Policy = PolicyValue.OptimizedForQuickRemoval });
			Assert.Equal (WizardNavigationResponse.ShowThisScreen, confirmation.RequestNavigation);
			// Queued after the check above: with exFAT chosen it would ask the user first.
			Jobs.Insert (new DiskFormatJob (null) { Format = DiskFormatJob.FormatChoice.EXFAT }, 0);
			// Format, content copy and docs copy end up at indexes 0 to 2, ahead of the two jobs
			// added earlier.
			Jobs.Insert (new CopyManifestJob (), 1);
			Jobs.Insert (new CopyDeviceDocsJob (), 2);
			await wizard.ActivateItemAsync (confirmation);

			// Six jobs are queued but four lines are expected: the pre-format and docs-copy jobs
			// have no entry, and the rest keep queue order.
			Assert.Equal (new[] { "Format the drive as exFAT", "Copy the drive's content back onto it", "Copy the drive's documentation onto it",
				"Set the drive for quick removal" }, confirmation.Items.Select (x => x.ItemText));
			// Confirmation turns Finish into a Start button that moves forward instead of closing.
			Assert.True (confirmation.HasDiskChangeJobs);
			Assert.True (wizard.FinishAsNavigateNext);
			Assert.Equal ("Start", wizard.FinishText);
		}

		[Fact]
		public async Task ProgressRunsTheQueueThenMovesOn ()
		{
			var wizard = await StartWizard ();
			SelectDisk ();
			Jobs.Add (new TestJob ());
			var progress = Screen<ProgressViewModel> (wizard);

			await wizard.ActivateItemAsync (progress);

			// Finished's own activation reads the free space through kernel32, which is not here.
			Assert.True (SpinWait.SpinUntil (() => wizard.ActiveItem is FinishedViewModel, 10000));
			// Once the run has moved on, Progress reads 100, the queue is empty and the program
			// may exit.
			Assert.Equal (100f, progress.Progress);
			Assert.Empty (Jobs);
			Assert.True (GlobalState.ApplicationCanExit);
		}

		[Fact]
		public async Task FinishedNamesTheDriveAndTheNewVolumeAndAsksForARestart ()
		{
			// Starts the program again with /restart on the same origin before this test's wizard
			// is made.
			Bootstrapper.Start (new[] { "/restart" }, Origin, null);
			var wizard = await StartWizard ();
			SelectDisk (("Manufacturer", "Maker"), ("DisplayName", "Drive"), ("NewVolumeName", "SETUP DRIVE"));
			Jobs.Add (new DiskFormatJob (null));
			GlobalState.FormatWasPerformed = true;
			var finished = Screen<FinishedViewModel> (wizard);

			await wizard.ActivateItemAsync (Screen<ProgressViewModel> (wizard));

			// The volume's name is set just before the free space is read through kernel32, which is not here.
			Assert.True (SpinWait.SpinUntil (() => finished.DriveNameText != "Drive Name", 10000));
			Assert.Equal ("SETUP DRIVE", finished.DriveNameText);
			// ContentText joins Manufacturer and DisplayName: Maker and Drive give "Your Maker
			// Drive".
			Assert.Equal ("Your Maker Drive is ready to use with Windows.", finished.ContentText);
			Assert.True (finished.RestartRequired);
			Assert.False (finished.OpenButtonVisible);
			Assert.False (wizard.HasFinish);
		}

		[Fact]
		public async Task FailedJobGoesToCancelledWithItsError ()
		{
			var wizard = await StartWizard ();
			Jobs.Add (new TestJob { Failure = "The drive was removed." });

			await wizard.ActivateItemAsync (Screen<ProgressViewModel> (wizard));

			// Waits until Cancelled is active and its ErrorDescription no longer holds "Error
			// message here...".
			Assert.True (SpinWait.SpinUntil (() => wizard.ActiveItem is CancelledViewModel cancelled && cancelled.ErrorDescription != "Error message here...", 10000));
			Assert.Equal ("The drive was removed.", ((CancelledViewModel)wizard.ActiveItem).ErrorDescription);
			// After a failure, Finish reads Close and there is no Back button.
			Assert.Equal ("Close", wizard.FinishText);
			Assert.False (wizard.HasNavigateBack);
		}

		[Fact]
		public void SwitchesAndRemovalPolicyReachTheProgram ()
		{
			var bootstrapper = new AppBootstrapper ();
			// /EDITOR in capitals still selects editor mode, and a policy name that matches no
			// value, Sideways, is expected to queue a ConfigError policy job.
			bootstrapper.Start (new[] { "/restart", "/EDITOR" }, Origin, "Sideways");

			Assert.True (GlobalState.RestartForcedByCommandLine);
			var meta = IoC.Get<MetaService> ();
			Assert.Equal (DriveGuideMode.InEditor, meta.LaunchMode);
			// The package files path is the .PackageFiles folder under the origin.
			Assert.Equal (Path.Combine (Origin, ".PackageFiles"), meta.PackageFilePath);
			Assert.Equal (PolicyValue.ConfigError, Assert.IsType<PolicyChangeJob> (Assert.Single (Jobs)).Policy);

			// A second start with no switches resets them to their defaults, and the queue again
			// holds just one job, now for the named policy.
			new AppBootstrapper ().Start (new string[0], Origin, "OptimizedForQuickRemoval");
			Assert.False (GlobalState.RestartForcedByCommandLine);
			Assert.Equal (DriveGuideMode.Normal, IoC.Get<MetaService> ().LaunchMode);
			Assert.Equal (PolicyValue.OptimizedForQuickRemoval, ((PolicyChangeJob)Assert.Single (Jobs)).Policy);
		}
	}
}
