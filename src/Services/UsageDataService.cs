using Caliburn.Micro;
using RocketApp.Attributes;
using Usage;

namespace MainApp.Services
{
	/// <summary>
	/// Sends one usage report a run, while the user allows tracking.
	/// </summary>
	[Singleton]
	public class UsageDataService
	{
		public bool TrackingEnabled { get; set; }

		public void Submit (bool success)
		{
			if (TrackingEnabled)
				UsageReport.Send (success, IoC.Get<HardwareDeviceService> ().SelectedDisk?.DisplayName);
		}
	}
}
