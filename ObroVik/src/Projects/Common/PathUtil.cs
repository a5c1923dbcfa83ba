using System;
using System.IO;

namespace ObroVik.Projects.Common
{
	/// <summary>Path and URL helpers of the publishers.</summary>
	internal static class PathUtil
	{
		/// <summary>The setup wizard's relative directory, for the publishers too.</summary>
		public static string GetRelativeDirectory(string absDirPath, string relDirTo)
		{
			return ObroVik.SetupWizard.SetupWizardForm.GetRelativeDirectory(absDirPath, relDirTo);
		}

		/// <summary>
		/// Ends a URL with '/' and any other location with '\', unless it already ends with one of them.
		/// </summary>
		public static string AddTrailingSlash(string location)
		{
			if (string.IsNullOrEmpty(location) || location.EndsWith("/") || location.EndsWith(@"\"))
				return location;
			return location + (location.IndexOf("://", StringComparison.Ordinal) > 0 ? "/" : @"\");
		}

		/// <summary>Joins a base URL and a relative part with exactly one '/' between them.</summary>
		public static string CombineUrl(string baseUrl, string relative)
		{
			return baseUrl.TrimEnd('/') + "/" + relative.TrimStart('/');
		}

		/// <summary>Makes a relative path absolute against the base directory; a rooted path is only normalized.</summary>
		public static string Resolve(string path, string baseDir)
		{
			if (Path.IsPathRooted(path))
				return Path.GetFullPath(path);
			return Path.GetFullPath(Path.Combine(baseDir, path));
		}

		/// <summary>Whether two paths or URLs name the same place, ignoring case and trailing separators.</summary>
		public static bool IsEqualPath(string path1, string path2)
		{
			if (String.IsNullOrEmpty(path1) || String.IsNullOrEmpty(path2))
				return String.IsNullOrEmpty(path1) && String.IsNullOrEmpty(path2);
			string a = path1.Trim().TrimEnd('/', '\\');
			string b = path2.Trim().TrimEnd('/', '\\');
			if (a.IndexOf("://", StringComparison.Ordinal) < 0 && b.IndexOf("://", StringComparison.Ordinal) < 0)
			{
				try
				{
					a = Path.GetFullPath(a).TrimEnd('/', '\\');
					b = Path.GetFullPath(b).TrimEnd('/', '\\');
				}
				catch (Exception)
				{
				}
			}
			return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
