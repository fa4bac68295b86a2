using System.Windows;
using System.Windows.Controls;

namespace MainApp.Views.Stages.Confirmation
{
	/// <summary>
	/// Interaction logic for ConfirmationListItemView.xaml
	/// </summary>
	public partial class ConfirmationListItemView : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML; any behaviour comes from the bound view model.
		/// </summary>
		public ConfirmationListItemView()
		{
			InitializeComponent();
		}
	}
}
