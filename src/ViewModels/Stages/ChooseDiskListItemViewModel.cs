/*
 * Wraps one MacVolume as a disk list row. The label and icon are read on a worker thread after the
 * view loads, so the placeholder title shows until then.
 */
using System.Security;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using MainApp.Library;

namespace MainApp.ViewModels.Stages
{
	public class ChooseDiskListItemViewModel : Screen
	{
		private string _title = "Disk Title";

		/// <summary>
		/// ChooseDiskViewModel finds a row by comparing this field with a volume using ==.
		/// </summary>
		public MacVolume Drive;
		private ImageSource _icon;
		public ImageSource Icon
		{
			get => _icon;
			private set => Set(ref _icon, value);
		}

		public string Title
		{
			get => _title;
			private set => Set(ref _title, value);
		}

		public ChooseDiskListItemViewModel(MacVolume drive)
		{
			Drive = drive;
		}

		protected override void OnViewLoaded (object view)
		{
			base.OnViewLoaded(view);

			UpdateAsync();
		}

		private void UpdateAsync()
		{
			Task.Run(() =>
			{
				Title = Drive.Label;
				Icon = Drive.VolumeIcon;
			});
		}
	}
}
