/*
 * Pins down pure path, string and size rules that need no program set-up, so the class has no
 * ProgramTest base.
 */
using MainApp.Library;
using Xunit;

namespace MainApp.Tests
{
	public class RulesTests
	{
		/// <summary>
		/// Traced rows: the input is appended to the root as given, forward slashes included. A
		/// leading backslash is not doubled. TARGET_VOLUME becomes the final drive plus a
		/// backslash. Without TARGET_VOLUME the final drive is unused.
		/// </summary>
		[Theory]
		[InlineData ("E:\\", "/.PackageFiles/", "", "E:\\/.PackageFiles/")]
		[InlineData ("E:\\", "TARGET_VOLUME\\Backup\\", "F:", "F:\\Backup\\")]
		[InlineData ("E:\\", "\\Backup\\setup.exe", "", "E:\\Backup\\setup.exe")]
		[InlineData ("E:\\Staged", "Backup\\setup.exe", "F:", "E:\\Staged\\Backup\\setup.exe")]
		public void DriveGuidePathsAreJoinedOrReplaced (string root, string input, string finalDrive, string expected)
		{
			Assert.Equal (expected, Paths.ProcessDriveGuidePath (root, input, finalDrive));
		}

		[Fact]
		public void MacPathsBecomeRelativeWindowsPaths ()
		{
			Assert.Equal ("Drive Guide\\Windows\\Packages.plist", Strings.MacPathToWinPath ("/Drive Guide/Windows/Packages.plist"));
		}

		/// <summary>
		/// Boundaries fall on exact binary sizes: 100 GiB is 107374182400, so one byte less falls
		/// in the lower group. 1099511627776 is 1 TiB and 4398046511104 is 4 TiB.
		/// </summary>
		[Theory]
		[InlineData (107374182399L, "less than 100 GB")]
		[InlineData (107374182400L, "100 GB to 250 GB")]
		[InlineData (1099511627776L, "1 TB to 2 TB")]
		[InlineData (4398046511104L, "more than 4 TB")]
		public void SizesFallIntoTheirGroups (long size, string description)
		{
			Assert.Equal (description, SizeHelper.GetSizeGroupDescription (size));
		}
	}
}
