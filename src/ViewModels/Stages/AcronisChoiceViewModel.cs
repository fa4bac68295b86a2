/*
 * Offers an optional package install as a wizard step, and the screen is shown only when
 * PackageService finds the named package. Activation removes any jobs this screen queued earlier,
 * so the user can change the choice. Deactivation queues them again if install is still chosen.
 * The docs checkbox reads and writes the package's InstallDocumentation flag, and it is enabled
 * only while app install is chosen and the package has documentation.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Jobs.Implementations;
using MainApp.Library;
using MainApp.Services;
using MainApp.ViewModels.Wizard;

namespace MainApp.ViewModels.Stages
{
	internal class AcronisChoiceViewModel : Screen, IWizardScreen
	{
		private bool _installApp = true;
		private bool _installDocsEnabled = true;
		private bool _installDocs = true;

		private IWizard _wizard;
		private MetaService _meta;
		private PackageService _packages;
		private JobsService _jobs;
		private PackagePreFormatJob _acronisFilesJob;
		private PackageProcessorJob _acronisAppJob;
		private OptionalPackage _acronisAppPackage;

		public WizardNavigationResponse RequestNavigation
		{
			get
			{
				// The package is looked up once, in the constructor, so this answer is fixed for
				// the screen's lifetime.
				if (_acronisAppPackage != null)
				{
					return WizardNavigationResponse.ShowThisScreen;
				}
				else
				{
					return WizardNavigationResponse.SkipThisScreen;
				}
			}
		}

		public AcronisChoiceViewModel() : this(null) { }

		public AcronisChoiceViewModel(IWizard wizard)
		{
			_wizard = wizard;
			_meta = IoC.Get<MetaService>();
			_jobs = IoC.Get<JobsService>();
			_packages = IoC.Get<PackageService>();

			_acronisAppPackage = _packages.FindPackage("Acronis Cyber Protect Home Office");
			if (_acronisAppPackage != null)
			{
				// Both jobs are built once and reused, so the Contains and Remove calls in
				// activation find the same instances that were queued.
				_acronisFilesJob = new PackagePreFormatJob(_acronisAppPackage);
				_acronisAppPackage.Description = Properties.Resources.PackageDescriptionAcronis;
				_acronisAppJob = new PackageProcessorJob(_acronisAppPackage);
			}
		}

		public bool InstallApp
		{
			get => _installApp;
			set
			{
				Set(ref _installApp, value);
				// Unchecking the app only disables the docs option; it leaves InstallDocumentation
				// on the package as it was.
				InstallDocsEnabled = value && _acronisAppPackage.HasDocumentation;
			}
		}

		public bool InstallDocsEnabled
		{
			get => _installDocsEnabled;
			set => Set(ref _installDocsEnabled, value);
		}

		public bool InstallDocs
		{
			get
			{
				// The package is the source of truth here; the backing field is refreshed on each
				// read and exists only to feed Set's change notification.
				_installDocs = _acronisAppPackage.InstallDocumentation;
				return _installDocs;
			}
			set
			{
				Set(ref _installDocs, value);
				_acronisAppPackage.InstallDocumentation = value;
			}
		}

		protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
		{
			await base.OnActivatedAsync(cancellationToken);

			// Returning to this screen, for example via Back, undoes the earlier enqueue, and
			// OnDeactivateAsync adds the jobs again if install is still chosen.
			if (_jobs.Contains(_acronisAppJob))
			{
				// In editor mode the pre-format job is never inserted, so it is not removed
				// either.
				if (_meta.LaunchMode != DriveGuideMode.InEditor)
					_jobs.Remove(_acronisFilesJob);

				_jobs.Remove(_acronisAppJob);
			}

			InstallDocsEnabled = _installApp && _acronisAppPackage.HasDocumentation;
		}

		protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
		{
			// This runs on any deactivation, including leaving via Back, and the Contains check
			// prevents queuing the job twice.
			if (_installApp && !_jobs.Contains(_acronisAppJob))
			{
				if (_meta.LaunchMode != DriveGuideMode.InEditor)
				{
					// Index 0 puts the pre-format job ahead of jobs already queued, while the
					// processor job goes to the end.
					_jobs.Insert(_acronisFilesJob, 0);
				}
				_jobs.Add(_acronisAppJob);
			}
			return Task.CompletedTask;
		}
	}
}
