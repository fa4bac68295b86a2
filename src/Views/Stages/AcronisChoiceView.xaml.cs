/*
 * Code-behind for its screen; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MainApp.Views.Stages
{
	public partial class AcronisChoiceView : UserControl
	{
		public AcronisChoiceView ()
		{
			InitializeComponent ();
		}
	}
}
