using System;
using System.IO;

namespace ObroVik.Projects.Common
{
	/// <summary>Joins and compares the paths and URLs of the publishing locations.</summary>
	internal static class PathUtil
	{
		private static bool IsUrl(string path)
		{
			return path.IndexOf("://", StringComparison.Ordinal) > 0;
		}

		/// <summary>Ends the path or URL with its separator ('/' for a URL) unless it already ends with one.</summary>
		public static string AddTrailingSlash(string path)
		{
			if (String.IsNullOrEmpty(path) || path.EndsWith("/") || path.EndsWith("\\"))
				return path;
			return path + (IsUrl(path) ? '/' : Path.DirectorySeparatorChar);
		}

		/// <summary>Joins a base URL and a relative part with exactly one '/' between them.</summary>
		public static string CombineUrl(string baseUrl, string relative)
		{
			if (String.IsNullOrEmpty(baseUrl))
				return relative;
			if (String.IsNullOrEmpty(relative))
				return baseUrl;
			return baseUrl.TrimEnd('/', '\\') + "/" + relative.TrimStart('/', '\\');
		}

		/// <summary>The full path of a path relative to baseDir; a rooted path or a URL is returned as it is.</summary>
		public static string Resolve(string path, string baseDir)
		{
			if (String.IsNullOrEmpty(path) || IsUrl(path) || Path.IsPathRooted(path))
				return path;
			return Path.GetFullPath(Path.Combine(baseDir, path));
		}

		/// <summary>Whether two paths or URLs name the same place, ignoring case and trailing separators.</summary>
		public static bool IsEqualPath(string path1, string path2)
		{
			if (String.IsNullOrEmpty(path1) || String.IsNullOrEmpty(path2))
				return String.IsNullOrEmpty(path1) && String.IsNullOrEmpty(path2);
			string a = path1.Trim().TrimEnd('/', '\\');
			string b = path2.Trim().TrimEnd('/', '\\');
			if (!IsUrl(a) && !IsUrl(b))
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
