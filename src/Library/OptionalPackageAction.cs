/*
 * Pairs one copy step's source path with its destination path.
 */
namespace MainApp.Library
{
	public class OptionalPackageAction
	{
		public string SourcePath { get; set; }
		public string DestPath { get; set; }
	}
}
