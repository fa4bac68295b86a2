/*
 * Code-behind for the disk list screen; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MainApp.Views.Stages
{
	public partial class ChooseDiskView : UserControl
	{
		public ChooseDiskView ()
		{
			InitializeComponent ();
		}
	}
}
