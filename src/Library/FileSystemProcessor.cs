/*
 * Copies and deletes files and directory trees, skipping any path whose string exactly matches an
 * entry in an ignore list. Every method checks that list first, so callers add paths with
 * AddPathToIgnoreList before copying or deleting. Deletion runs depth-first, and when asked, items
 * that fail to delete are handed to the native delayed-delete call for the next reboot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MainApp.Library.Native;

namespace MainApp.Library
{
	internal class FileSystemProcessor : System.IDisposable
	{
		/// <summary>
		/// Clears and drops the ignore list, so every method throws once the instance is disposed.
		/// </summary>
		public void Dispose ()
		{
			_blackList.Clear ();
			_blackList = null;
		}

		public void AddPathToIgnoreList (string path)
		{
			var trimmed = path.Trim ();
			// Matching is by exact, case-sensitive string, so a trimmed entry only blocks a path
			// passed in the same form; blank input is dropped.
			if (!string.IsNullOrWhiteSpace (trimmed) && !_blackList.Contains (trimmed)) {
				_blackList.Add (trimmed);
			}
		}

		public bool CopyFile (string sourcePath, string destPath)
		{
			if (!_blackList.Contains (sourcePath)) {
				System.IO.FileInfo fi = new System.IO.FileInfo (sourcePath);
				if (!fi.Exists) {
					throw new System.IO.FileNotFoundException ("Unable to locate file " + fi);
				}
				System.IO.FileInfo df = new System.IO.FileInfo (destPath);
				// Creates the destination folder chain first, since CopyTo fails when the target
				// directory is missing; the true flag overwrites an existing file.
				df.Directory.Create ();
				fi.CopyTo (destPath, true);
				return true;
			}
			return false;
		}

		public void CopyDirectoryAndChildren (string sourcePath, string destPath)
		{
			if (!_blackList.Contains (sourcePath)) {
				System.IO.DirectoryInfo srcdi = new System.IO.DirectoryInfo (sourcePath);
				if (!srcdi.Exists) {
					throw new System.IO.DirectoryNotFoundException ("Unable to locate directory, " + sourcePath);
				}
				System.IO.DirectoryInfo destdi = new System.IO.DirectoryInfo (destPath);
				System.IO.Directory.CreateDirectory (destdi.FullName);
				// Only the top directory receives the source attributes; subdirectories created
				// below keep default attributes.
				destdi.Attributes = srcdi.Attributes;
				CopyDirectoryRecursive (srcdi, destdi);
			}
		}

		private void CopyDirectoryRecursive (System.IO.DirectoryInfo source, System.IO.DirectoryInfo dest)
		{
			if (!_blackList.Contains (source.FullName)) {
				foreach (System.IO.FileInfo fi in source.GetFiles()) {
					fi.CopyTo (System.IO.Path.Combine (dest.FullName, fi.Name), true);
				}

				foreach (System.IO.DirectoryInfo di in source.GetDirectories()) {
					// The subdirectory is created before the recursive call checks the ignore
					// list, so an ignored child still appears empty at the destination.
					System.IO.DirectoryInfo next = dest.CreateSubdirectory (di.Name);
					CopyDirectoryRecursive (di, next);
				}
			}
		}

		public void DeleteAllRecursive (DirectoryInfo src, bool deleteOnReboot)
		{
			if (!_blackList.Contains (src.FullName)) {
				// Children are removed before the parent because Directory.Delete without the
				// recursive flag fails on a non-empty directory.
				DirectoryInfo[] dirs = src.GetDirectories ();
				foreach (DirectoryInfo di in dirs) {
					DeleteAllRecursive (di, deleteOnReboot);
				}
				TryDeleteDirectory (src, deleteOnReboot);
			}
		}

		private void TryDeleteDirectory (DirectoryInfo dir, bool deleteOnReboot)
		{
			if (!_blackList.Contains (dir.FullName)) {
				DeleteAllFiles (dir, deleteOnReboot);
				try {
					Directory.Delete (dir.FullName);
				} catch {
					if (deleteOnReboot) {
						DeleteOnReboot (dir);
					}
				}
			}
		}

		private void DeleteAllFiles (DirectoryInfo dir, bool deleteOnReboot)
		{
			if (!_blackList.Contains (dir.FullName)) {
				FileInfo[] files = dir.GetFiles ();
				foreach (FileInfo fi in files) {
					try {
						fi.Delete ();
					} catch {
						if (deleteOnReboot) {
							DeleteOnReboot (fi);
						}
					}
				}
			}
		}

		private void DeleteOnReboot (DirectoryInfo dir)
		{
			if (!_blackList.Contains (dir.FullName) && dir.Exists) {
				// A null new name with MOVEFILE_DELAY_UNTIL_REBOOT asks Windows to delete the item
				// at the next restart.
				NativeMethods.MoveFileEx (dir.FullName, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
			}
		}

		private void DeleteOnReboot (FileInfo file)
		{
			if (!_blackList.Contains (file.FullName) && file.Exists) {
				NativeMethods.MoveFileEx (file.FullName, null, MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
			}
		}

		private System.Collections.Generic.HashSet<string> _blackList = new System.Collections.Generic.HashSet<string> ();
	}
}
