/*
 * Describes one optional install package read from a property list: product and documentation copy
 * steps, plus an optional program to launch. CopyRequiredFilesFromOrigin stages the steps' sources
 * from the origin media into the package file area, and DoActions later copies them to the final
 * drive and runs the launch program. Both rely on MetaService paths, and DoActions reads
 * MetaService.FinalDrivePath first, so that path must be set before it runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using MainApp.Services;
using Caliburn.Micro;

namespace MainApp.Library
{
	public class OptionalPackage
	{
		const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
		const int ERROR_SUCCESS_RESTART_REQUIRED = 3011;
		const int ERROR_FAIL_REBOOT_REQUIRED = 3017;

		public OptionalPackage(string filePath)
		{
			if (!string.IsNullOrEmpty(filePath))
			{
				string pList = File.ReadAllText(filePath);
				if (!string.IsNullOrEmpty(pList))
				{
					DeserializePList(pList);
				}

				// The services are fetched only when a file path is given; a package built with an
				// empty path has no MetaService for the copy methods.
				_meta = IoC.Get<MetaService>();
				_jobs = IoC.Get<JobsService>();
			}
		}

		public string Name { get; set; }
		public string Description { get; set; }
		public string LaunchPath { get; set; }
		public string LaunchParameters { get; set; }
		public bool LaunchRequired { get; set; }

		public bool HasDocumentation
		{
			get
			{
				return (_documentActions.Count > 0);
			}
		}

		public bool InstallDocumentation { get; set; }

		private void DeserializePList(string content)
		{
			if (!string.IsNullOrEmpty(content))
			{
				var document = PListLibrary.PList.Parse (content);
				if (document != null) {
					Name = (string)document.Root ["PackageName"];
					LaunchPath = Strings.MacPathToWinPath ((string)(document.Root ["LaunchPathWindows"]));
					LaunchParameters = (string)(document.Root ["LaunchParametersWindows"]);
					LaunchRequired = (bool)(document.Root ["LaunchRequiredWindows"]);

					// Sources and destinations are paired by index: entry i of SourceNameWindows
					// goes with entry i of DestPathWindows in the same group.
					if ((document.Root ["SourceNameWindows"] ["Product"]) != null) {
						var productActionsCount = document.Root ["SourceNameWindows"] ["Product"].Children.Count ();
						for (int i = 0; i < productActionsCount; ++i) {
							var action = new OptionalPackageAction ();
							action.SourcePath = Strings.MacPathToWinPath ((string)(document.Root ["SourceNameWindows"] ["Product"] [i]));
							action.DestPath = Strings.MacPathToWinPath ((string)(document.Root ["DestPathWindows"] ["Product"] [i]));

							_productActions.Add (action);
						}
					}
					if ((document.Root ["SourceNameWindows"] ["Documentation"]) != null) {
						var documentActionsCount = document.Root ["SourceNameWindows"] ["Documentation"].Children.Count ();
						for (int i = 0; i < documentActionsCount; ++i) {
							var action = new OptionalPackageAction ();
							action.SourcePath = Strings.MacPathToWinPath ((string)(document.Root ["SourceNameWindows"] ["Documentation"] [i]));
							action.DestPath = Strings.MacPathToWinPath ((string)(document.Root ["DestPathWindows"] ["Documentation"] [i]));

							_documentActions.Add (action);
						}
					}
				}
				// Documentation installs by default whenever any documentation steps were read;
				// callers may clear this before copying.
				InstallDocumentation = HasDocumentation;
			}
		}

		public void CopyRequiredFilesFromOrigin()
		{
			if (_productActions.Count > 0)
			{
				CopyPackageFilesForActions(_productActions);
			}
			if (InstallDocumentation && (_documentActions.Count > 0))
			{
				CopyPackageFilesForActions(_documentActions);
			}
		}

		public void DoActions()
		{
			// Trailing backslashes are trimmed so TARGET_VOLUME substitution keeps one separator:
			// E:\ becomes E:, and TARGET_VOLUME\App resolves to E:\App.
			_finalDrivePath = _meta.FinalDrivePath.FullName.TrimEnd(new char[] { '\\' });

			// Copy product by default.
			if (_productActions.Count > 0)
			{
				ProcessDataset(_productActions);
			}

			// Copy docs if requested.
			if (InstallDocumentation && (_documentActions.Count > 0))
			{
				ProcessDataset(_documentActions);
			}

			// If we are required to launch an application then do it.
			if (LaunchRequired)
			{
				var actualLaunchPath = Paths.ProcessDriveGuidePath(_meta.PackageFilePath, LaunchPath, _finalDrivePath);
				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					FileName = actualLaunchPath,
					WorkingDirectory = Path.GetDirectoryName(actualLaunchPath),
					WindowStyle = ProcessWindowStyle.Normal,
					CreateNoWindow = false,
					Verb = "runas"
				};

				if (!string.IsNullOrWhiteSpace(LaunchParameters))
				{
					startInfo.Arguments = LaunchParameters;
				}

				// The runas verb asks the shell to start the program elevated; the call then
				// blocks until the program exits.
				Process process = Process.Start(startInfo);
				process.WaitForExit();

				// Exit codes 3010, 3011 and 3017 all signal a needed restart, which is recorded in
				// the shared job state.
				if ((process.ExitCode == ERROR_SUCCESS_REBOOT_REQUIRED) ||
					(process.ExitCode == ERROR_SUCCESS_RESTART_REQUIRED) ||
					(process.ExitCode == ERROR_FAIL_REBOOT_REQUIRED))
				{
					Jobs.Implementations.PackageProcessorJobSharedState.RestartRequired = true;
				}
				process.Dispose();
			}
		}

		private void CopyPackageFilesForActions(List<OptionalPackageAction> actions)
		{
			foreach (var action in actions)
			{
				if ((!string.IsNullOrWhiteSpace(action.SourcePath)) && (!string.IsNullOrWhiteSpace(action.DestPath)))
				{
					// The source lies under the origin directory's package-files folder, and the
					// staging destination keeps the same relative source path under
					// PackageFilePath.
					var src = Paths.ProcessDriveGuidePath(Paths.ProcessDriveGuidePath(_meta.OriginDirectory.FullName, Paths.PackageFiles, string.Empty), action.SourcePath, string.Empty);
					var dest = Paths.ProcessDriveGuidePath(_meta.PackageFilePath, action.SourcePath, string.Empty);
					// Sources that are neither an existing file nor an existing directory are
					// skipped without error.
					if (File.Exists(src))
					{
						FileInfo fi = new FileInfo(src);
						// We are copying a file from source x to destination path y.
						// If source x ends with a dir sep char then we only want to add the source file
						if (!src.EndsWith(fi.Name))
						{
							dest += Path.GetFileName(src);
						}
						FileSystem.CopyFile(src, dest);
					}
					else if (Directory.Exists(src))
					{
						FileSystem.CopyDirectoryAndChildren(src, dest);
					}
				}
			}
		}

		public void ProcessDataset(List<OptionalPackageAction> actions)
		{
			foreach (var action in actions)
			{
				if (!string.IsNullOrWhiteSpace(action.SourcePath) && !string.IsNullOrWhiteSpace(action.DestPath) && _meta.FinalDrivePath != null)
				{
					// Sources resolve under the staging area and destinations under the final
					// drive, each with TARGET_VOLUME replaced by the trimmed drive path.
					var src = Paths.ProcessDriveGuidePath(_meta.PackageFilePath, action.SourcePath, _finalDrivePath);
					var dest = Paths.ProcessDriveGuidePath(_meta.FinalDrivePath.FullName, action.DestPath, _finalDrivePath);
					if (File.Exists(src))
					{
						// We are copying a file from source x to destination path y.
						dest += Path.GetFileName(src);
						// The file name is always appended, so DestPath names a folder: E:\ with
						// DestPath Apps\ and source tool.exe gives E:\Apps\tool.exe.
						FileSystem.CopyFile(src, dest);
					}
					else if (Directory.Exists(src))
					{
						// A directory source has its whole tree copied into dest.
						FileSystem.CopyDirectoryAndChildren(src, dest);
					}
				}
			}
		}

		private string _finalDrivePath = string.Empty;

		public List<OptionalPackageAction> _productActions = new List<OptionalPackageAction>();
		public List<OptionalPackageAction> _documentActions = new List<OptionalPackageAction>();

		internal FileSystemProcessor FileSystem { get; } = new FileSystemProcessor();

		private MetaService _meta;
		private JobsService _jobs;
	}
}
