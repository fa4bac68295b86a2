/*
 * Stage where the user picks the file system for the selected disk and decides whether device
 * documentation is copied. Three job objects are created once per instance and kept. Each
 * activation, and every change to the NTFS, exFAT or documentation choice, removes them from the
 * shared JobsService and inserts them again at the front of the queue in a fixed order. The format
 * job's format follows the selected radio option. The documentation job is queued only when the
 * disk has documentation content and copying is enabled.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Jobs.Implementations;
using MainApp.Services;
using MainApp.ViewModels.Wizard;
using RocketHelpers;

namespace MainApp.ViewModels.Stages
{
    public class FormatChoiceViewModel : Screen
    {
        private readonly IWizard _wizard;
        private HardwareDeviceService _hardware;
        private MetaService _metaService;
        private JobsService _jobsService;
        private PackageService _packageService;

        /// <summary>
        /// Keeping the same instances is what lets Contains and Remove find the jobs queued by an
        /// earlier call.
        /// </summary>
        private DiskFormatJob _formatJob;
        private CopyManifestJob _copyContentJob;
        private CopyDeviceDocsJob _copyDocsJob;

        private bool _ntfsSelected = true;
        private bool _exfatSelected;
        private bool _copyDocumentationEnabled = true;

        private static string _optionDescTemplate => Properties.Resources.FormatChoiceOptionDescriptionTemplate;
        /// <summary>
        /// The template is read through a static property; the field starts as the raw template and
        /// is formatted on activation.
        /// </summary>
        private string _optionDescText = _optionDescTemplate;

        private static string _copyFilesDescTemplate => Properties.Resources.FormatChoiceCopyFilesDescriptionTemplate;
        private string _copyFilesDescText = _copyFilesDescTemplate;

        private bool _hasDocumentation = true;

        public FormatChoiceViewModel() : this(null) { }

        public FormatChoiceViewModel(IWizard wizard)
        {
            _wizard = wizard;
            _hardware = IoC.Get<HardwareDeviceService>();
            _metaService = IoC.Get<MetaService>();
            _jobsService = IoC.Get<JobsService>();
            _packageService = IoC.Get<PackageService>();

            _formatJob = new DiskFormatJob(_metaService.OriginDriveLetter);
            _copyContentJob = new CopyManifestJob();
            _copyDocsJob = new CopyDeviceDocsJob();
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);
            // Assigns the field rather than OptionDescText, so Set raises no change notification
            // for this value.
            _optionDescText = string.Format(_optionDescTemplate, _hardware.DisplaySize);

            // Null and zero-length documentation contents both count as no documentation.
            if ((_hardware.SelectedDisk.DocumentationFileContents != null) &&
                (_hardware.SelectedDisk.DocumentationFileContents.Length > 0))
            {
                _hasDocumentation = true;
            }
            else
            {
                _hasDocumentation = false;
            }

            // Runs after _hasDocumentation is known, so the documentation job decision uses the
            // current disk.
            UpdateFormatJobs();
        }

        public bool NTFSSelected
        {
            get => _ntfsSelected;
            set
            {
                Set(ref _ntfsSelected, value);
                // Each setter rebuilds the queue, so switching radio options can rebuild it twice,
                // once per changed option.
                UpdateFormatJobs();
            }
        }

        public bool EXFATSelected
        {
            get => _exfatSelected;
            set
            {
                Set(ref _exfatSelected, value);
                UpdateFormatJobs();
            }
        }

        public bool IsEXFATSupported => (_hardware.SelectedDisk != null)
            ? _hardware.SelectedDisk.IsEXFATSupported
            : false;

        public string PageTitle
        {
            get => string.Format(Properties.Resources.FormatChoiceTitle, _hardware.SelectedDisk.DisplayName);
        }

        public string EXFATOptionTitle
        {
            get => (IsEXFATSupported)
                ? Properties.Resources.FormatChoiceExFATTitle
                : Properties.Resources.FormatChoiceExFATTitle + " " + Properties.Resources.FormatChoiceFormatNotSupported;
        }

        public bool CopyDocumentationEnabled
        {
            get => _copyDocumentationEnabled;
            set
            {
                Set(ref _copyDocumentationEnabled, value);
                UpdateFormatJobs();
            }
        }

        private void UpdateFormatJobs()
        {
            if (_jobsService.Contains(_formatJob))
            {
                _jobsService.Remove(_formatJob);
                // Reset on removal but set true again at the end, so the flag is always true once
                // this method returns.
                Library.GlobalState.FormatWasPerformed = false;
            }

            if (_jobsService.Contains(_copyContentJob))
            {
                _jobsService.Remove(_copyContentJob);
            }

            if (_jobsService.Contains(_copyDocsJob))
            {
                _jobsService.Remove(_copyDocsJob);
            }

            if (NTFSSelected)
            {
                _formatJob.Format = DiskFormatJob.FormatChoice.NTFS;
            }
            // If both selections are true, exFAT wins because it is assigned last.
            if (EXFATSelected)
            {
                _formatJob.Format = DiskFormatJob.FormatChoice.EXFAT;
            }

            // With NTFS chosen and documentation present and enabled, the format job goes to index
            // 0, the manifest copy to 1 and the documentation copy to 2; without documentation
            // only the first two are queued.
            _jobsService.Insert(_formatJob, 0);
            _jobsService.Insert(_copyContentJob, 1);

            if (_hasDocumentation && _copyDocumentationEnabled)
            {
                _jobsService.Insert(_copyDocsJob, 2);
            }

            Library.GlobalState.FormatWasPerformed = true;
        }

        public string OptionDescText
        {
            get => _optionDescText;
            set { Set(ref _optionDescText, value); }
        }

        public string CopyFilesDescText
        {
            get => _copyFilesDescText;
            set { Set(ref _copyFilesDescText, value); }
        }

        public bool HasDocumentation
        {
            get => _hasDocumentation;
            set { Set(ref _hasDocumentation, value); }
        }
    }
}
