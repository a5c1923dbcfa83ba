using System;
using System.IO;
using System.Text;

namespace ObroVik.Projects.Common
{
	/// <summary>Path and URL helpers of the publishers.</summary>
	internal static class PathUtil
	{
		/// <summary>
		/// Builds a path to relDirTo relative to absDirPath, comparing segments case-insensitively.
		/// Returns null when even the first segment differs, such as on another drive. For example,
		/// C:\a\b to C:\a\c\d gives "..\c\d\".
		/// </summary>
		public static string GetRelativeDirectory(string absDirPath, string relDirTo)
		{
			if (!absDirPath.EndsWith(@"\"))
				absDirPath = absDirPath + @"\";
			if (!relDirTo.EndsWith(@"\"))
				relDirTo = relDirTo + @"\";
			string[] strArray = absDirPath.Split(new char[] { '\\' });
			string[] strArray2 = relDirTo.Split(new char[] { '\\' });
			int num = (strArray.Length < strArray2.Length) ? strArray.Length : strArray2.Length;
			int num2 = -1;
			for (int i = 0; i < num; i++)
			{
				if (!strArray[i].Equals(strArray2[i], StringComparison.OrdinalIgnoreCase))
					break;
				num2 = i;
			}
			if (num2 == -1)
				return null;
			StringBuilder builder = new StringBuilder();
			for (int j = num2 + 1; j < strArray.Length; j++)
			{
				if (strArray[j].Length > 0)
					builder.Append(@"..\");
			}
			for (int k = num2 + 1; k < (strArray2.Length - 1); k++)
				builder.Append(strArray2[k] + @"\");
			builder.Append(strArray2[strArray2.Length - 1]);
			return builder.ToString();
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
