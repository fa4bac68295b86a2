/*
 * Code-behind for the progress screen; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MainApp.Views.Stages
{
	public partial class ProgressView : UserControl
	{
		public ProgressView ()
		{
			InitializeComponent ();
		}
	}
}
