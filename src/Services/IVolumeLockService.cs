namespace MainApp.Services
{
	/// <summary>
	/// Nothing registers an implementation: the volume lock check always lets navigation go on.
	/// </summary>
	public interface IVolumeLockService
	{
	}
}
