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
	}
}
