using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ObroVik.Projects.Common
{
	/// <summary>The helpers of the publish dialog: strings, errors, frameworks, bootstrapper and FTP.</summary>
	internal static partial class Utilities
	{
		/// <summary>Shows an error; with details the exception's type and stack trace are shown too.</summary>
		public static void ReportError(string caption, Exception ex, bool details)
		{
			string text = details ? ex.ToString() : ex.Message;
			System.Windows.Forms.MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>The folder that holds Framework\vX.Y... (the parent of the .NET InstallRoot).</summary>
		public static string GetRootFrameworkFolder()
		{
			string installRoot = GetFrameworkInstallRoot();
			if (String.IsNullOrEmpty(installRoot))
				return String.Empty;
			DirectoryInfo root = new DirectoryInfo(installRoot.TrimEnd('\\', '/'));
			return root.Parent != null ? root.Parent.FullName : root.FullName;
		}

		/// <summary>The framework folders (v2.0.50727, v4.0.30319...) under the InstallRoot, oldest first.</summary>
		public static ArrayList GetFrameworkVersions()
		{
			ArrayList versions = new ArrayList();
			string installRoot = GetFrameworkInstallRoot();
			if (!String.IsNullOrEmpty(installRoot) && Directory.Exists(installRoot))
			{
				foreach (string dir in Directory.GetDirectories(installRoot, "v*"))
				{
					string name = Path.GetFileName(dir);
					Version v;
					if (Version.TryParse(name.Substring(1), out v))
						versions.Add(name);
				}
				versions.Sort(new FrameworkVersionComparer());
			}
			return versions;
		}

		private class FrameworkVersionComparer : IComparer
		{
			public int Compare(object a, object b)
			{
				return Version.Parse(((string)a).Substring(1)).CompareTo(Version.Parse(((string)b).Substring(1)));
			}
		}

		/// <summary>The newest framework folder name under the InstallRoot, or an empty string.</summary>
		public static string GetLatestFrameworkVersion()
		{
			ArrayList versions = GetFrameworkVersions();
			return versions.Count > 0 ? (string)versions[versions.Count - 1] : String.Empty;
		}

		private static string GetFrameworkInstallRoot()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework"))
				return key != null ? key.GetValue("InstallRoot", String.Empty) as string : String.Empty;
		}

		/// <summary>
		/// The bootstrapper folder (Engine\setup.bin, Packages) of the SDK that goes with the IDE
		/// version: HKLM\SOFTWARE\Microsoft\GenericBootstrapper\&lt;version&gt;\Path, falling back
		/// to the newest version registered. Empty when none is.
		/// </summary>
		public static string GetDetectedBootstrapperDirectory(string dteVersion, string imageRuntimeVersion)
		{
			string wanted;
			switch (dteVersion)
			{
				case "8.0": wanted = "2.0"; break;
				case "9.0": wanted = "3.5"; break;
				case "10.0": wanted = "4.0"; break;
				default: wanted = dteVersion; break;
			}
			using (RegistryKey root = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\GenericBootstrapper"))
			{
				if (root == null)
					return String.Empty;
				string found = null;
				using (RegistryKey key = root.OpenSubKey(wanted ?? String.Empty))
					if (key != null)
						found = key.GetValue("Path") as string;
				if (String.IsNullOrEmpty(found))
				{
					Version best = null;
					foreach (string name in root.GetSubKeyNames())
					{
						Version v;
						if (!Version.TryParse(name, out v) || (best != null && v <= best))
							continue;
						using (RegistryKey key = root.OpenSubKey(name))
						{
							string path = key != null ? key.GetValue("Path") as string : null;
							if (!String.IsNullOrEmpty(path))
							{
								best = v;
								found = path;
							}
						}
					}
				}
				return found ?? String.Empty;
			}
		}

		#region FTP

		public static FtpWebRequest FtpGetRequest(string url, ICredentials credentials, int passive)
		{
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
			request.Credentials = credentials;
			request.UsePassive = passive == 1;
			request.KeepAlive = false;
			return request;
		}

		public static string FtpGetStringResponse(FtpWebRequest request)
		{
			using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}

		private static bool FtpRun(string url, string method, ICredentials credentials, int passive, string renameTo = null)
		{
			try
			{
				FtpWebRequest request = FtpGetRequest(url, credentials, passive);
				request.Method = method;
				if (renameTo != null)
					request.RenameTo = renameTo;
				FtpGetStringResponse(request);
				return true;
			}
			catch (WebException)
			{
				return false;
			}
		}

		/// <summary>Makes the folder unless it is there already (the publishing location, say).</summary>
		public static void FtpCreateDirectory(string url, ICredentials credentials, int passive)
		{
			if (FtpDirectoryExists(url, credentials, passive))
				return;
			FtpWebRequest request = FtpGetRequest(url, credentials, passive);
			request.Method = WebRequestMethods.Ftp.MakeDirectory;
			FtpGetStringResponse(request);
		}

		/// <summary>Asks for the file's time: servers refuse SIZE in ASCII mode, which FtpWebRequest keeps for commands.</summary>
		public static bool FtpFileExists(string url, ICredentials credentials, int passive)
		{
			return FtpRun(url, WebRequestMethods.Ftp.GetDateTimestamp, credentials, passive);
		}

		/// <summary>False when url names no file (for instance a folder).</summary>
		public static bool FtpDeleteFile(string url, ICredentials credentials, int passive)
		{
			return FtpRun(url, WebRequestMethods.Ftp.DeleteFile, credentials, passive);
		}

		public static bool FtpFileRename(string url, string newName, ICredentials credentials, int passive)
		{
			return FtpRun(url, WebRequestMethods.Ftp.Rename, credentials, passive, newName);
		}

		public static bool FtpDirectoryExists(string url, ICredentials credentials, int passive)
		{
			return FtpRun(url.EndsWith("/") ? url : url + "/", WebRequestMethods.Ftp.ListDirectory, credentials, passive);
		}

		/// <summary>The names in an FTP folder, or null when it can't be listed.</summary>
		public static string[] FtpGetDirectoryList(string url, ICredentials credentials, int passive)
		{
			try
			{
				FtpWebRequest request = FtpGetRequest(url, credentials, passive);
				request.Method = WebRequestMethods.Ftp.ListDirectory;
				return FtpGetStringResponse(request).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			}
			catch (WebException)
			{
				return null;
			}
		}

		public static void FtpDownloadFile(string url, string localPath, int anonymous, string userName, string password)
		{
			FtpWebRequest request = FtpGetRequest(url, new NetworkCredential(anonymous == 1 ? "anonymous" : userName, password), 1);
			request.Method = WebRequestMethods.Ftp.DownloadFile;
			request.UseBinary = true;
			using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
			using (Stream source = response.GetResponseStream())
			using (FileStream target = new FileStream(localPath, FileMode.Create))
				source.CopyTo(target);
		}

		#endregion
	}
}
