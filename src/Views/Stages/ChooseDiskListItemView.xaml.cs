using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace MainApp.Views.Stages
{
	public partial class ChooseDiskListItemView : UserControl
	{
		public ChooseDiskListItemView ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Attaching the view runs the row's OnViewLoaded, which reads the disk's label and icon.
		/// </summary>
		private void OnLoaded (object sender, RoutedEventArgs e)
		{
			((IViewAware)DataContext).AttachView (this);
		}
	}
}
