using System;
using System.IO;

namespace ObroVik.Projects.Common
{
	/// <summary>Members that the setup project wizard calls: embedded files, folders, SDK location, GUID parsing.</summary>
	internal static partial class Utilities
	{
		/// <summary>The bytes of a resource embedded in this assembly, by its manifest name.</summary>
		public static byte[] GetEmbeddedStream(string manifestResourceName)
		{
			using (Stream stream = typeof(Utilities).Assembly.GetManifestResourceStream(manifestResourceName))
			{
				if (stream == null) throw new FileNotFoundException("The embedded resource is missing.", manifestResourceName);
				byte[] data = new byte[stream.Length];
				stream.Read(data, 0, data.Length);
				return data;
			}
		}

		public static void SafelyDeleteDirectory(string path, bool recursive)
		{
			if (Directory.Exists(path)) Directory.Delete(path, recursive);
		}

		/// <summary>InstallationFolder of a Windows SDK (a subkey name of HKLM\SOFTWARE\Microsoft\Microsoft SDKs\Windows, e.g. "v7.0A"); empty when absent.</summary>
		public static string GetSDKRootDirectory(string windowsSdkSubkeyName)
		{
			using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Microsoft SDKs\\Windows\\" + windowsSdkSubkeyName, false))
			{
				if (key.CurrentKey != null)
					return (string)key.CurrentKey.GetValue("InstallationFolder", string.Empty);
			}
			return string.Empty;
		}

		public static bool TryParseGuid(string s, out Guid guid)
		{
			return Guid.TryParse(s, out guid);
		}
	}
}
