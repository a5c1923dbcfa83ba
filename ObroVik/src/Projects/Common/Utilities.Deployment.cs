using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace ObroVik.Projects.Common
{
	internal static partial class Utilities
	{
		/// <summary>
		/// What a publishing location or installation URL points at. The publisher says None and
		/// the publish dialog says Unknown for a location that is not correctly formed: both names
		/// stand for the one value.
		/// </summary>
		internal enum PublishType
		{
			None,
			Unknown = None,
			Local,
			Server,
			Ftp,
			WebSite
		}

		/// <summary>
		/// Tells the kind of a location: http(s):// is a web site, ftp:// an FTP server, a UNC path
		/// (\\server\share) or a file:// URL of one a server share, and any other well-formed path,
		/// rooted or relative to baseDir, a local folder. A file:// URL is rewritten to its path;
		/// other locations are only trimmed. An empty or malformed location gives None.
		/// </summary>
		public static PublishType ParseTargetLocation(ref string location, string baseDir)
		{
			if (string.IsNullOrEmpty(location) || location.Trim().Length == 0)
				return PublishType.None;
			location = location.Trim();
			Uri uri;
			if (location.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || location.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				return Uri.TryCreate(location, UriKind.Absolute, out uri) ? PublishType.WebSite : PublishType.None;
			if (location.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
				return Uri.TryCreate(location, UriKind.Absolute, out uri) ? PublishType.Ftp : PublishType.None;
			if (location.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				if (!Uri.TryCreate(location, UriKind.Absolute, out uri))
					return PublishType.None;
				location = uri.LocalPath;
			}
			if (location.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || location.IndexOf("://", StringComparison.Ordinal) >= 0)
				return PublishType.None;
			if (location.StartsWith(@"\\"))
				return location.Trim('\\').Length > 0 ? PublishType.Server : PublishType.None;
			try
			{
				Path.GetFullPath(Path.IsPathRooted(location) || string.IsNullOrEmpty(baseDir) ? location : Path.Combine(baseDir, location));
			}
			catch (Exception)
			{
				return PublishType.None;
			}
			return PublishType.Local;
		}

		/// <summary>
		/// Lists the public classes of an assembly that derive, directly or not, from the type
		/// named baseTypeFullName, as full names joined by ';'. Returns false when the assembly
		/// can't be loaded.
		/// </summary>
		public static bool CollectAssemblyPublicTypes(string assemblyPath, string baseTypeFullName, out string types)
		{
			types = string.Empty;
			Type[] assemblyTypes;
			try
			{
				assemblyTypes = Assembly.LoadFrom(assemblyPath).GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				assemblyTypes = ex.Types;
			}
			catch (Exception)
			{
				return false;
			}
			StringBuilder list = new StringBuilder();
			foreach (Type type in assemblyTypes)
			{
				if ((type == null) || !type.IsPublic || !type.IsClass)
					continue;
				for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
				{
					if (baseType.FullName == baseTypeFullName)
					{
						if (list.Length > 0)
							list.Append(';');
						list.Append(type.FullName);
						break;
					}
				}
			}
			types = list.ToString();
			return true;
		}

		/// <summary>
		/// Makes the path of fileName in the folder a template names. The template may use
		/// environment variables (%TEMP%, %APPDATA%...); a relative folder is taken against
		/// baseDir when one is given. Returns an empty string when a variable stays unknown or the
		/// folder is not a well-formed path.
		/// </summary>
		public static string ParseFilePathTemplate(string template, string fileName, string baseDir)
		{
			if (string.IsNullOrEmpty(template))
				return string.Empty;
			string folder = Environment.ExpandEnvironmentVariables(template.Trim());
			if ((folder.IndexOf('%') >= 0) || (folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0))
				return string.Empty;
			try
			{
				if (!Path.IsPathRooted(folder) && !string.IsNullOrEmpty(baseDir))
					folder = Path.Combine(baseDir, folder);
				return Path.Combine(folder, fileName);
			}
			catch (ArgumentException)
			{
				return string.Empty;
			}
		}
	}
}
