/*
 * Code-behind for the error screen; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace MainApp.Views.Stages
{
	public partial class CancelledView : UserControl
	{
		public CancelledView ()
		{
			InitializeComponent ();
		}
	}
}
