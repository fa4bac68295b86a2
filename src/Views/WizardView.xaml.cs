using System.ComponentModel;
using System.Windows;
using MainApp.Library;
using MainApp.ViewModels.Wizard;

namespace MainApp.Views
{
	/// <summary>
	/// The main window: the wizard's active screen and its buttons.
	/// </summary>
	public partial class WizardView : Window
	{
		public WizardView ()
		{
			InitializeComponent ();
		}

		private WizardViewModel Wizard => (WizardViewModel)DataContext;

		private void OnBack (object sender, RoutedEventArgs e) => Wizard.PreviousScreen ();

		private void OnNext (object sender, RoutedEventArgs e) => Wizard.NextScreen ();

		private void OnFinish (object sender, RoutedEventArgs e) => Wizard.Finish ();

		private void OnCancel (object sender, RoutedEventArgs e) => Wizard.WizardCancel ();

		/// <summary>
		/// Refused while the jobs run, and while the wizard's close guard holds the request.
		/// </summary>
		private void OnClosing (object sender, CancelEventArgs e)
		{
			var canClose = Wizard.CanCloseAsync ();
			e.Cancel = !GlobalState.ApplicationCanExit || !(canClose.IsCompleted && canClose.Result);
		}
	}
}
