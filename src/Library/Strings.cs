/*
 * Turns /Apps/Tool into Apps\Tool by removing leading slashes and flipping separators.
 */
namespace MainApp.Library
{
	public static class Strings
	{
		public static string MacPathToWinPath(string path)
		{
			return path.TrimStart(new char[] { '/' }).TrimStart(new char[] {'\\'}).Replace("/", "\\");
		}
	}
}
