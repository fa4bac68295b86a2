/*
 * Holds process-wide flags shared across the application; RestartNotificationRequired is true when
 * a package or the command line asked for a restart, whatever the user answered.
 */
namespace MainApp.Library
{
	public static class GlobalState
	{
		public static bool ApplicationCanExit = true;
		public static string ErrorDescription { get; set; }
		public static bool RestartForcedByCommandLine = false;
		public static bool RestartRequestedByPackage = false;
		public static bool FormatWasPerformed = false;
		public static bool RestartAcceptedByUser = false;

		public static bool RestartNotificationRequired
		{
			get { return (RestartRequestedByPackage) || (RestartForcedByCommandLine); }
		}
	}
}
