/*
 * Stage that runs the queued jobs and shows their progress. RequestNavigation skips it when no
 * jobs are queued and, when a format job is queued, first asks the user to confirm erasing the
 * disk. Activation hides all wizard buttons, blocks application exit through GlobalState,
 * subscribes to job start and completion events and then runs the job service. Deactivation
 * unsubscribes and allows exit again. Completion events update the progress bar, jump to the final
 * screen when a job fails and move on once no jobs remain.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Jobs.Implementations;
using MainApp.Library;
using MainApp.Services;
using MainApp.ViewModels.Wizard;
using Storage;

namespace MainApp.ViewModels.Stages
{
    public class ProgressViewModel : Screen, IWizardScreen
    {
        private readonly IWizard _wizard;
        private readonly HardwareDeviceService _hardwareDevice;
        private readonly IVolumeLockService _lockService;
        private readonly JobsService _jobs;

        private string _headerText = Properties.Resources.ProgressTitleTemplate;
        private string _jobText = "Current Step";
        private float _progress = 50.0f;
        private bool _hasProgress = true;

        public ProgressViewModel() : this(null) { }

        public ProgressViewModel(IWizard wizard)
        {
            _wizard = wizard;
            _lockService = IoC.Get<IVolumeLockService>();
            _hardwareDevice = IoC.Get<HardwareDeviceService>();
            _jobs = IoC.Get<JobsService>();
        }

        //  Navigation  --------------------------------------------

        public WizardNavigationResponse RequestNavigation
        {
            get
            {
                // skip screen if no more jobs
                if (_jobs.Count() == 0) return WizardNavigationResponse.SkipThisScreen;

                // Only a queued DiskFormatJob triggers the erase confirmation; declining it keeps
                // the user on the previous screen.
                if (FindDiskFormatJob() != null)
                {
                    // the first continue check
                    if (!CheckForPermissionToDelete()) return WizardNavigationResponse.DoNothing;

                    // the second check (de-prioritized for now)
                    return CheckForVolumeLock();
                }

                return WizardNavigationResponse.ShowThisScreen;
            }
        }

        /// <summary>
        /// Returns the dialog result; true lets navigation continue.
        /// </summary>
        private bool CheckForPermissionToDelete()
        {
            // Show a Continue/Cancel dialog to give the user a little more forewarning
            // before allowing us to go and blast out the file system
            return Dialogs.ShowEraseCancel(
                string.Format(Properties.Resources.ProgressConfirmationTitleTemplate,
                   _hardwareDevice.SelectedDisk.DisplayName),
                Properties.Resources.ProgressConfirmationMessage);
        }

        private WizardNavigationResponse CheckForVolumeLock()
        {
            // Always ShowThisScreen, so after a confirmed erase the screen is shown.
            return WizardNavigationResponse.ShowThisScreen;
        }

        protected override async Task OnInitializedAsync(CancellationToken cancellationToken)
        {
            await base.OnInitializedAsync(cancellationToken);
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);

            //  Setup Wizard Buttons
            _wizard.HasCancel = false;
            _wizard.HasNavigateNext = false;
            _wizard.HasNavigateBack = false;
            _wizard.HasFinish = false;
            _wizard.CanFinish = false;

            // Locks down the application from exiting via the 'x' button or the [esc] key
            // we also prevent the app from exiting in further ways...
            GlobalState.ApplicationCanExit = false;

            // Change UI Data
            _progress = 0.0f;

            var device = _hardwareDevice.SelectedDisk;
            if(device != null)
            {
                // Fields are assigned directly here, so no change notification is raised for the
                // header or the reset progress.
                _headerText = string.Format(Properties.Resources.ProgressTitleTemplate, device.Manufacturer, device.DisplayName);
            }
            	
            // Start operating on the files
            if (_jobs != null)
            {
                // Handlers are attached before Run is called so they are in place for any events
                // it raises.
                _jobs.JobStarted += OnJobStarted;
                _jobs.JobCompleted += OnJobCompleted;
                _jobs.Run();
            }
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);

            if (_jobs != null)
            {
                _jobs.JobStarted -= OnJobStarted;
                _jobs.JobCompleted -= OnJobCompleted;
            }

            // Exit is allowed again whenever this screen is left.
            GlobalState.ApplicationCanExit = true;
        }

        private void OnJobStarted(Jobs.Job job)
        {
            JobText = job.Description;
        }

        private void OnJobCompleted(Jobs.Job job)
        {
            // A failed job calls FinalScreen but the handler does not return, so the progress
            // update and the empty-queue check below still run.
            if (!job.CompletedSuccessfully) _wizard.FinalScreen();
            // A job count of zero is taken to mean every job is done.
            if (_jobs.Count() == 0)
            {
                Progress = 100.0f;
            }
            else
            {
                JobText = string.Empty;
                // Progress is scaled by 100 for the bar, so a service value of 0.25 shows as 25.
                Progress = _jobs.Progress * 100.0f;
            }

            // Onto the finish screen once we've completed all the Jobs
            if (_jobs.Count() <= 0) _wizard.NextScreen();
        }

        // Properties -----

        public string HeaderText
        {
            get => _headerText;
            set { Set(ref _headerText, value); }
        }

        public string JobText
        {
            get => _jobText;
            set { Set(ref _jobText, value); }
        }

        public float Progress
        {
            get => _progress;
            set { Set(ref _progress, value); }
        }

        public bool HasProgress
        {
            get => _hasProgress;
            set { Set(ref _hasProgress, value); }
        }

        // helpers
        DiskFormatJob FindDiskFormatJob()
        {
            // Returns the first job that is a DiskFormatJob or subclass, or null when none is
            // queued.
            foreach (var job in _jobs)
            {
                if (job is DiskFormatJob result) return result;
            }
            return null;
        }

    }

}
