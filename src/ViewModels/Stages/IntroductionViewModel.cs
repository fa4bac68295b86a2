/*
 * First wizard stage, where the user accepts the license and sets usage tracking. Next is enabled
 * only while LicenseAccepted is true. Each activation clears the selected disk from the shared
 * hardware service and reapplies the header and button state. UsageEnabled reads and writes the
 * tracking setting held by the usage service instead of keeping its own.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Services;
using MainApp.ViewModels.Wizard;

namespace MainApp.ViewModels.Stages
{
    public class IntroductionViewModel : Screen
    {
        private readonly IWizard _wizard;
        private HardwareDeviceService _hardware;
        private UsageDataService _usageService;

        private bool _licenseAccepted = false;
        private bool _usageEnabled;

        private static string HeaderTemplate => Properties.Resources.IntroductionViewTitleTemplate;
        private string _headerText = HeaderTemplate;

        public IntroductionViewModel() : this(null) { }

        public IntroductionViewModel(IWizard wizard)
        {
            _wizard = wizard;
            _hardware = IoC.Get<HardwareDeviceService>();
            _usageService = IoC.Get<UsageDataService>();
        }

        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);

            // Clearing the shared selection means later stages start with no disk chosen each time
            // this screen is shown.
            _hardware.SelectedDisk = null;
            UpdateUI();
        }

        private void UpdateUI()
        {
            HeaderText = IntroductionViewModel.HeaderTemplate;

            if (_wizard != null)
            {
                _wizard.HasCancel = false;
                _wizard.CanNavigateNext = _licenseAccepted;
            }
        }

        public string HeaderText
        {
            get => _headerText;
            set { Set(ref _headerText, value); }
        }

        public bool LicenseAccepted
        {
            get => _licenseAccepted;
            set
            {
                // Same-value writes are ignored; otherwise CanNavigateNext is updated before the
                // field, and a null wizard is tolerated for the parameterless constructor.
                if (_licenseAccepted != value)
                {
                    if (_wizard != null)
                    {
                        _wizard.CanNavigateNext = value;
                    }
                    Set(ref _licenseAccepted, value);
                }
            }
        }

        // Properties

        public string UsageCheckboxTitle => Properties.Resources.IntroductionViewCheckBoxUsageHeaderTemplate;

        public bool UsageEnabled
        {
            get
            {
                // The field is refreshed on every read so it mirrors the service.
                _usageEnabled = _usageService.TrackingEnabled;
                return _usageEnabled;
            }
            set
            {
                // The service is written first, and the field with its notification follows.
                _usageService.TrackingEnabled = value;
                Set(ref _usageEnabled, value);
            }
        }
    }
}
