/*
 * Code-behind for the format choice screen; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MainApp.Views.Stages
{
	public partial class FormatChoiceView : UserControl
	{
		public FormatChoiceView ()
		{
			InitializeComponent ();
		}
	}
}
