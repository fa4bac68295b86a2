/*
 * Last stage, reached after the jobs finish. On activation it reads GlobalState to decide whether
 * a restart notice replaces the Open and Finish buttons. It fills the body text with the selected
 * disk's manufacturer and name, submits usage data with true, and shows the name and size of a
 * destination volume. The destination is the final drive path when GlobalState reports a format
 * and that path exists, C:\ when it does not, and the origin directory otherwise. The Finished
 * handler, attached on activation and removed on deactivation, shuts the application down through
 * WPF.
 */
using Caliburn.Micro;
using MainApp.ViewModels.Wizard;
using MainApp.Services;
using System.Diagnostics;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using RocketHelpers;
using MainApp.Library.Native;
using MainApp.Library;

namespace MainApp.ViewModels.Stages
{
    public class FinishedViewModel : Screen
    {
        //   Vars ---------------------------

        readonly IWizard _wizard;
        readonly MetaService _meta;
        readonly JobsService _jobs;
        readonly HardwareDeviceService _hardwareDevice;
        readonly UsageDataService _usage;

        /// <summary>
        /// Replaced on activation by the template formatted with the disk's details.
        /// </summary>
        string _contentText = Properties.Resources.FinishedBodyTemplate;

        string _driveName = "Drive Name";
        string _driveSize = Properties.Resources.FinishedViewDriveSizeText;

        bool _restartRequired;
        bool _openButtonVisible = true;
        /// <summary>
        /// Copied from JobsService.WorkWasPerformed on activation; true until then.
        /// </summary>
        bool _workWasPerformed = true;

        //   Constructors

        public FinishedViewModel() : this(null) { }

        public FinishedViewModel(IWizard wizard)
        {
            _wizard = wizard;
            _meta = IoC.Get<MetaService>();
            _jobs = IoC.Get<JobsService>();
            _hardwareDevice = IoC.Get<HardwareDeviceService>();
            _usage = IoC.Get<UsageDataService>();
        }

        //   ViewState ----------------------

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);

            // determines if user needs to restart
            RestartRequired = GlobalState.RestartNotificationRequired;
            // A required restart hides the Open button and, below, the Finish button, so no
            // navigation button is left visible.
            OpenButtonVisible = !_restartRequired;

            // Configure buttons
            _wizard.HasCancel = false;
            _wizard.HasNavigateBack = false;
            _wizard.HasNavigateNext = false;

            // Configure custom navigation buttons
            _wizard.FinishAsNavigateNext = false;
            // CanFinish is still set to true even when HasFinish hides the button.
            _wizard.HasFinish = !_restartRequired;
            _wizard.CanFinish = true;
            _wizard.FinishText = Properties.Resources.WizardButtonClose;

            ((WizardViewModel)_wizard).Finished += OnWizardFinished;

            // update content ui and adjust labels to account for manufacturer
            var device = _hardwareDevice.SelectedDisk;
            var template = Properties.Resources.FinishedBodyTemplate;
            // Format argument 0 is the manufacturer and argument 1 the display name.
            ContentText = string.Format(template, device.Manufacturer, device.DisplayName);

            WorkWasPerformed = _jobs.WorkWasPerformed;

            // submit usage data
            _usage?.Submit(true);

            // let's get info about the destination drive!
            if (GlobalState.FormatWasPerformed == true)
            {
                // FormatChoiceViewModel sets FormatWasPerformed to true each time it rebuilds the
                // job queue, so this branch follows the format being queued.
                if (_meta.FinalDrivePath != null && _meta.FinalDrivePath.Exists)
                {
                    UpdateDriveDetails(_meta.FinalDrivePath.FullName);
                }
                else
                {
                    // fallback to a drive we know will (probably) be there...
                    UpdateDriveDetails(@"C:\");
                }
            }
            else
            {
                // destination was not initialized
                UpdateDriveDetails(_meta.OriginDirectory.FullName);
            }

        }

        // refreshes drive info we can display as "destination"
        private void UpdateDriveDetails(string path)
        {
            var volume = _hardwareDevice.FindVolumeWithDriveLetter(path);
            DriveNameText = volume.FriendlyName;
            ulong freeBytesAvailable, totalBytes, totalFreeBytes;
            // When the call returns false, DriveSizeText keeps its previous text, which starts as
            // the unformatted template.
            if (NativeMethods.GetDiskFreeSpaceEx(path, out freeBytesAvailable, out totalBytes, out totalFreeBytes))
            {
                // The counts are cast from ulong to long for ByteSize; values above long.MaxValue
                // would turn negative. The total size comes first, then the bytes free to this user.
                DriveSizeText = string.Format(Properties.Resources.FinishedViewDriveSizeText,
                    ByteSize.ToString((long)totalBytes, ByteSizeUnits.Automatic),
                    ByteSize.ToString((long)freeBytesAvailable, ByteSizeUnits.Automatic)
                );
            }
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);
            ((WizardViewModel)_wizard).Finished -= OnWizardFinished;
        }

        private void OnWizardFinished()
        {
            // Closes through WPF's Shutdown, whereas the cancelled screen ends the process with
            // Environment.Exit.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Opens the destination in Explorer: the new volume after a format, else the origin.
        /// </summary>
        public void Open()
        {
            // OriginDirectory is used only when FinalDrivePath is null; unlike activation,
            // existence is not checked here.
            var destination = _meta.FinalDrivePath ?? _meta.OriginDirectory;
            Process.Start("explorer.exe", destination.FullName);
        }

        //  Properties ---------------------------

        public string ContentText
        {
            get => _contentText;
            set { Set(ref _contentText, value); }
        }

        public string DriveNameText
        {
            get => _driveName;
            set { Set(ref _driveName, value); }
        }

        public string DriveSizeText
        {
            get => _driveSize;
            set { Set(ref _driveSize, value); }
        }

        public bool RestartRequired
        {
            get => _restartRequired;
            set { Set(ref _restartRequired, value); }
        }

        public bool OpenButtonVisible
        {
            get => _openButtonVisible;
            set { Set(ref _openButtonVisible, value); }
        }

        public bool WorkWasPerformed
        {
            get => _workWasPerformed;
            set { Set(ref _workWasPerformed, value); }
        }
    }
}
