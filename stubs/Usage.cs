// Stand-in for the usage-report server: each report is appended as one line to a local file, the
// one that the environment variable USAGE_REPORT_FILE names, else usage-reports.txt in the temp folder.
using System;
using System.IO;

namespace Usage
{
	public static class UsageReport
	{
		public static string FilePath {
			get {
				return Environment.GetEnvironmentVariable ("USAGE_REPORT_FILE") ?? Path.Combine (Path.GetTempPath (), "usage-reports.txt");
			}
		}

		public static void Send (bool success, string product)
		{
			File.AppendAllText (FilePath, string.Format ("{0:o}\tsuccess={1}\tproduct={2}{3}", DateTime.UtcNow, success, product, Environment.NewLine));
		}
	}
}
