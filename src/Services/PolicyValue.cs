/*
 * ConfigError stands for a RemovalPolicy setting that names no known policy.
 */
namespace MainApp.Services
{
	public enum PolicyValue
	{
		OptimizedForPerformance,
		OptimizedForQuickRemoval,
		ConfigError
	}
}
