/*
 * Wraps WPF message boxes that all offer OK and Cancel, with an error, question or warning icon;
 * the two bool methods return true only when the user picks OK.
 */
using System.Windows;

namespace MainApp.Library
{
	/// <summary>
	/// The message boxes the screens ask the user with.
	/// </summary>
	public static class Dialogs
	{
		public static void ShowErrorCancel (string title, string message)
		{
			MessageBox.Show (message, title, MessageBoxButton.OKCancel, MessageBoxImage.Error);
		}

		public static bool ShowContinueCancel (string title, string message)
		{
			return MessageBox.Show (message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
		}

		public static bool ShowEraseCancel (string title, string message)
		{
			return MessageBox.Show (message, title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
		}
	}
}
