/*
 * Code-behind that loads the XAML layout and passes the OnOpen event to FinishedViewModel.Open;
 * the DataContext must be that view model.
 */
using System.Windows;
using System.Windows.Controls;
using MainApp.ViewModels.Stages;

namespace MainApp.Views.Stages
{
	public partial class FinishedView : UserControl
	{
		public FinishedView ()
		{
			InitializeComponent ();
		}

		private void OnOpen (object sender, RoutedEventArgs e)
		{
			((FinishedViewModel)DataContext).Open ();
		}
	}
}
