/*
 * Code-behind for the introduction screen; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MainApp.Views.Stages
{
	public partial class IntroductionView : UserControl
	{
		public IntroductionView ()
		{
			InitializeComponent ();
		}
	}
}
