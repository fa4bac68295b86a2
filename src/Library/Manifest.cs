/*
 * Loads the SetupVolumeItems list from a property-list file, sorting each entry into directories
 * or files by whether it exists as a directory under the given root, then copies those items from
 * one base path to another.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace MainApp.Library
{
	class Manifest
	{
		public Manifest() : this(null, string.Empty)
		{
		}

		public Manifest(DirectoryInfo root, string path)
		{
			_path = path;
			_root = root;

			if (!String.IsNullOrEmpty(_path))
			{
				string pList = File.ReadAllText(_path);
				if (!string.IsNullOrEmpty(pList))
				{
					LoadPList(pList);
				}
			}
		}

		public IEnumerable<string> Files
		{
			get
			{
				return _files;
			}
		}

		public IEnumerable<string> Directories
		{
			get
			{
				return _dirs;
			}
		}

		public void CopyFilesAndDirectories(string source, string dest)
		{
			using (var fsProc = new FileSystemProcessor())
			{
				//
				// Make sure that we do NOT copy the source (installer media) back over itself if the source is also
				// the destination.
				//
				var fileToIgnore = Paths.ProcessDriveGuidePath(source, Paths.PackageFiles, string.Empty);
				fsProc.AddPathToIgnoreList(fileToIgnore);

				//
				// Copy directories.
				//
				foreach (string dirPath in Directories)
				{
					try
					{
						// Paths are joined by plain concatenation, so source and dest must end
						// with a separator: D:\ plus Apps\Tool gives D:\Apps\Tool. Each failure is
						// swallowed so one bad item does not stop the rest.
						fsProc.CopyDirectoryAndChildren(source + dirPath, dest + dirPath);
					}
					catch (Exception)
					{
					}
				}

				//
				// Copy files
				//
				foreach (string filePath in Files)
				{
					try
					{
						fsProc.CopyFile(source + filePath, dest + filePath);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void LoadPList(string plist)
		{
			_plist = PListLibrary.PList.Parse(plist);

			PListLibrary.Documents.PListEntry setupVolumeItems = _plist.Root["SetupVolumeItems"];
			if (setupVolumeItems == null)
				return;

			foreach (PListLibrary.Documents.PListEntry child in setupVolumeItems.Children)
			{
				string s = (string)child;
				if (!string.IsNullOrWhiteSpace(s))
				{
					s = Strings.MacPathToWinPath(s);
					// An item that is not an existing directory is treated as a file, including
					// one that does not exist at all; this needs a non-null root.
					if (Directory.Exists(_root.FullName + "\\" + s))
						_dirs.Add(s);
					else
						_files.Add(s);
				}
			}
		}

		string _path;
		List<string> _files = new List<string>();
		List<string> _dirs = new List<string>();
		DirectoryInfo _root;
		PListLibrary.Documents.PListDocument _plist;
	}
}
