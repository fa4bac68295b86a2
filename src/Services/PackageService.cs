/*
 * FindPackage reads the origin's Packages.plist and builds an OptionalPackage for each path in its
 * Packages array. It returns the first package whose Name equals the given name, compared
 * case-sensitively, and null when the file or a match is missing.
 */
using System.IO;
using Caliburn.Micro;
using MainApp.Library;
using PListLibrary;
using PListLibrary.Documents;
using RocketApp.Attributes;

namespace MainApp.Services
{
	/// <summary>
	/// Finds the optional packages that the origin's Packages.plist lists.
	/// </summary>
	[Singleton]
	public class PackageService
	{
		public OptionalPackage FindPackage (string name)
		{
			var origin = IoC.Get<MetaService> ().OriginDirectory.FullName;
			var packagesFile = Path.Combine (origin, Paths.Packages.TrimStart ('/'));
			if (!File.Exists (packagesFile))
				return null;

			foreach (PListEntry entry in PList.Parse (File.ReadAllText (packagesFile)).Root ["Packages"].Children) {
				var package = new OptionalPackage (Path.Combine (origin, ((string)entry).TrimStart ('/')));
				if (package.Name == name)
					return package;
			}
			return null;
		}
	}
}
