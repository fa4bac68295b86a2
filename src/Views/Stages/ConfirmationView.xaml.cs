/*
 * Code-behind for the confirmation screen; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MainApp.Views.Stages
{
	public partial class ConfirmationView : UserControl
	{
		public ConfirmationView ()
		{
			InitializeComponent ();
		}
	}
}
