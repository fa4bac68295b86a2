/*
 * Confirmation stage that lists the queued jobs before work begins and guards the step onto this
 * screen. RequestNavigation skips the screen when no jobs are queued. It blocks navigation with an
 * error dialog when the selected disk already holds user files, and asks for extra confirmation
 * when the queued format job targets exFAT. On activation the screen fills Items with each job not
 * hidden from the summary, derives the two flags the view binds to, and relabels Finish as Start.
 * Deactivation clears the list and restores the Finish button.
 */
using Caliburn.Micro;
using MainApp.ViewModels.Wizard;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RocketHelpers;
using MainApp.ViewModels.Stages.Confirmation;
using MainApp.Library;
using MainApp.Services;
using MainApp.Jobs.Implementations;
using Storage;

namespace MainApp.ViewModels.Stages
{
    public class ConfirmationViewModel : Screen, IWizardScreen
    {
        private readonly IWizard _wizard;
        private readonly JobsService _jobs;
        private readonly HardwareDeviceService _hardware;
        public BindableCollection<ConfirmationListItemViewModel> Items { get; } = new BindableCollection<ConfirmationListItemViewModel>();

        private bool _hasOptionalJobs = true;
        private bool _hasDiskChangeJobs = true;

        public ConfirmationViewModel() : this(null) { }

        public ConfirmationViewModel(IWizard wizard)
        {
            _wizard = wizard;
            _jobs = IoC.Get<JobsService>();
            _hardware = IoC.Get<HardwareDeviceService>();
        }

        //  Navigation  --------------------------------------------

        public WizardNavigationResponse RequestNavigation
        {
            get
            {
                // bypass if there aren't jobs
                if (_jobs.Count() == 0) return WizardNavigationResponse.SkipThisScreen;

                // A disk with user files always yields DoNothing; the error dialog's result is not
                // consulted, so the user stays where they were.
                if (CheckForUserFiles()) return WizardNavigationResponse.DoNothing;
                else return CheckForExFATReallyActuallyOk();
            }
        }

        private bool CheckForUserFiles()
        {
            if (_hardware.SelectedDisk.HasUserFiles)
            {
                Dialogs.ShowErrorCancel(
                    string.Format(Properties.Resources.ErrorVolumeContainsOtherFilesTitle, _hardware.SelectedDisk.DisplayName),
                   Properties.Resources.ErrorVolumeContainsOtherFiles);
                return true;
            }
            return false;
        }

        // ask for confirmation if user chooses exFAT as the format
        private WizardNavigationResponse CheckForExFATReallyActuallyOk()
        {
            var diskFormatJob = FindDiskFormatJob();
            // Only the first DiskFormatJob found is checked; with no format job, or an NTFS one,
            // the screen is shown without asking.
            if (diskFormatJob != null && diskFormatJob.Format == DiskFormatJob.FormatChoice.EXFAT)
            {
                var result = Dialogs.ShowContinueCancel(Properties.Resources.ConfirmationViewEXFATReallyActuallyOkayTitle,
                   Properties.Resources.ConfirmationViewEXFATReallyActuallyOkayDesc);

                if (result)
                {
                    // they clicked Continue
                    return WizardNavigationResponse.ShowThisScreen;
                }
                else
                {
                    // they clicked cancel
                    return WizardNavigationResponse.DoNothing;
                }
            }
            return WizardNavigationResponse.ShowThisScreen;
        }

        // find the format job (or any job inheriting it)
        DiskFormatJob FindDiskFormatJob()
        {
            // Matches by type, so subclasses of DiskFormatJob count too; returns null when none is
            // queued.
            foreach (var job in _jobs)
            {
                if (job is DiskFormatJob result) return result;
            }
            return null;
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);

            // Populate jobs list
            foreach (var job in _jobs)
            {
                // Hidden jobs stay in _jobs and are only left out of Items, so HasOptionalJobs
                // becomes false when every job is hidden.
                if (job.HideInSummary) continue;
                Items.Add(new ConfirmationListItemViewModel(job.Description));
            }

            // Control the GUI state
            UpdateGUI();

            // Configure navigation buttons
            _wizard.HasCancel = false;
            _wizard.HasNavigateNext = false;
            _wizard.HasFinish = true;
            _wizard.CanFinish = true;
            // This flag is set back to false on deactivation, so later screens get a normal Finish
            // button.
            _wizard.FinishAsNavigateNext = true;
            _wizard.FinishText = Properties.Resources.WizardButtonStart;
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);
            // Clearing here keeps a later activation from adding each job a second time.
            Items.Clear();

            _wizard.HasFinish = false;
            _wizard.CanFinish = false;
            _wizard.FinishAsNavigateNext = false;
            _wizard.FinishText = Properties.Resources.WizardButtonFinish;
        }

        private void UpdateGUI()
        {
            if (_jobs == null || _jobs.Count() == 0)
            {
                HasOptionalJobs = false;
                HasDiskChangeJobs = false;
                return;
            }

            // This must run after Items is filled because it counts summary entries, not jobs: two
            // queued jobs that are both hidden give HasOptionalJobs false.
            HasOptionalJobs = Items.Count > 0;

            HasDiskChangeJobs = false;
            foreach (var job in _jobs)
            {
                // Any DiskFormatJob, including a subclass, sets the flag; the loop stops at the
                // first one.
                if (job is DiskFormatJob)
                {
                    HasDiskChangeJobs = true;
                    break;
                }
            }
        }


        // Properties -----
        public bool HasOptionalJobs
        {
            get => _hasOptionalJobs;
            set { Set(ref _hasOptionalJobs, value); }
        }

        public bool HasDiskChangeJobs
        {
            get => _hasDiskChangeJobs;
            set { Set(ref _hasDiskChangeJobs, value); }
        }
    }
}
