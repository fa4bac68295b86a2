/*
 * Lists compatible disks from HardwareDeviceService and writes the user's pick back to the
 * service's SelectedDisk. Activation rebuilds the list from CompatibleDisks and restores the
 * earlier selection by matching Drive. Arrival and removal events then update the list on the UI
 * thread. Next is enabled only while a disk is selected.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Services;
using MainApp.ViewModels.Wizard;

namespace MainApp.ViewModels.Stages
{
	public class ChooseDiskViewModel : Screen, IWizardScreen
	{
		private readonly IWizard _wizard;

		private HardwareDeviceService _hardwareService;

		public ObservableCollection<ChooseDiskListItemViewModel> DiskList { get; } = new ObservableCollection<ChooseDiskListItemViewModel>();

		private ChooseDiskListItemViewModel _selectedItem;
		public ChooseDiskListItemViewModel SelectedItem
		{
			get => _selectedItem;
			set
			{
				Set(ref _selectedItem, value);

				if (_selectedItem != null)
				{
					_hardwareService.SelectedDisk = _selectedItem.Drive;
				}
				else
				{
					_hardwareService.SelectedDisk = null;
				}

				// While another screen is active, the wizard's buttons belong to that screen, so
				// CanNavigateNext is left alone.
				if (IsActive)
				{
					_wizard.CanNavigateNext = _selectedItem != null;
				}
			}
		}

		private bool _anyDisksConnected;
		public bool AnyDisksConnected
		{
			get => _anyDisksConnected;
			set => Set(ref _anyDisksConnected, value);
		}

		public ChooseDiskViewModel() : this(null) { }
		public ChooseDiskViewModel(IWizard wizard)
		{
			_wizard = wizard;

			_hardwareService = IoC.Get<HardwareDeviceService>();
			_hardwareService.DiskArrived += OnDiskArrived;
			_hardwareService.DiskRemoved += OnDiskRemoved;
		}

		private void OnDiskArrived (MacVolume disk)
		{
			OnUIThread(() =>
			{
				DiskList.Add(new ChooseDiskListItemViewModel(disk));

				AnyDisksConnected = DiskList.Count > 0;
			});
		}

		private void OnDiskRemoved (MacVolume disk)
		{
			OnUIThread(() =>
			{
				// Rows are matched to the removed volume with ==; if no row matches, the list and
				// AnyDisksConnected stay unchanged.
				var diskItem = DiskList.Where(x => x.Drive == disk).FirstOrDefault();
				if (diskItem != null)
				{
					DiskList.Remove(diskItem);

					AnyDisksConnected = DiskList.Count > 0;
				}
			});
		}

		public WizardNavigationResponse RequestNavigation
		{
			get
			{
				// Reading this property has a side effect. With one compatible disk and none
				// selected, it selects that disk and skips. With one disk already selected, it
				// skips. With zero or two or more disks, it shows the screen.
				if (_hardwareService.SelectedDisk == null && _hardwareService.CompatibleDisks.Count == 1)
				{
					//Automatic select first item
					_hardwareService.TrySelectFirstCompatibleDisk();

					return WizardNavigationResponse.SkipThisScreen;
				}
				else if (_hardwareService.SelectedDisk != null && _hardwareService.CompatibleDisks.Count == 1)
				{
					return WizardNavigationResponse.SkipThisScreen;
				}
				else
				{
					return WizardNavigationResponse.ShowThisScreen;
				}
			}
		}

		protected override void OnViewLoaded (object view)
		{
			base.OnViewLoaded(view);
		}

		protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
		{
			await base.OnActivatedAsync(cancellationToken);

			// The old row is saved first because setting SelectedItem to null also clears the
			// service's SelectedDisk.
			var selected = _selectedItem;

			DiskList.Clear();
			SelectedItem = null;

			foreach(var disk in _hardwareService.CompatibleDisks)
			{
				var diskVM = new ChooseDiskListItemViewModel(disk);
				DiskList.Add(diskVM);

				if (selected != null && selected.Drive == disk)
				{
					// A new row view model is made for each disk, so the old selection is restored
					// by its Drive rather than by the row object.
					SelectedItem = diskVM;
				}
			}

			AnyDisksConnected = DiskList.Count > 0;
			// This is set after the rebuild so Next reflects whether a selection was restored.
			_wizard.CanNavigateNext = _selectedItem != null;
		}
	}
}
