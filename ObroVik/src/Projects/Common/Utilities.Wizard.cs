using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The members the project and item wizards call: strings, the product folder, files, keys
	/// and interops.
	/// </summary>
	internal static partial class Utilities
	{
		public static string ToUpperOBDELIXString(string str)
		{
			return str.ToUpper(OBDELIXCultureInfo);
		}

		/// <summary>Case-insensitive IndexOf in the invariant culture.</summary>
		public static int IndexOfOBDELIXString(string str, string value)
		{
			return OBDELIXCultureInfo.CompareInfo.IndexOf(str, value, System.Globalization.CompareOptions.IgnoreCase);
		}

		public static int IndexOfOBDELIXString(string str, int startIndex, string value)
		{
			return OBDELIXCultureInfo.CompareInfo.IndexOf(str, value, startIndex, System.Globalization.CompareOptions.IgnoreCase);
		}

		/// <summary>
		/// The product's Bin folder: the folder the add-in assembly is installed in (its code base,
		/// which stays put when the host shadow-copies it). The product's Redistributables and
		/// Interop Assemblies folders stand beside it.
		/// </summary>
		public static string GetOBDELIXProductBinDirectory()
		{
			return Path.GetDirectoryName(new Uri(typeof(Utilities).Assembly.CodeBase).LocalPath);
		}

		/// <summary>Writes a text file (UTF-8 with a byte order mark), replacing any file there.</summary>
		public static void SaveItem(string fileName, string text)
		{
			File.WriteAllText(fileName, text, Encoding.UTF8);
		}

		public static void SaveDataItem(string fileName, byte[] data)
		{
			File.WriteAllBytes(fileName, data);
		}

		/// <summary>Makes a new key pair with the SDK's sn.exe ("sn -k").</summary>
		public static void CreateSNKFile(string snExe, string snkFileName)
		{
			ProcessStartInfo info = new ProcessStartInfo(snExe, "-k \"" + snkFileName + "\"");
			info.UseShellExecute = false;
			info.CreateNoWindow = true;
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
				if (!File.Exists(snkFileName))
					throw new Exception("The strong name key file '" + snkFileName + "' could not be created.");
			}
		}

		/// <summary>
		/// The public key token (16 hex digits) of the key pair in a .snk file, or an empty string
		/// when the file is missing or holds no key pair.
		/// </summary>
		public static string ExtractPublicKeyToken(string snkFileName)
		{
			try
			{
				if (!File.Exists(snkFileName))
					return string.Empty;
				byte[] publicKey = new StrongNameKeyPair(File.ReadAllBytes(snkFileName)).PublicKey;
				byte[] hash;
				using (SHA1 sha1 = SHA1.Create())
					hash = sha1.ComputeHash(publicKey);
				StringBuilder token = new StringBuilder();
				for (int i = hash.Length - 1; i >= hash.Length - 8; i--)
					token.Append(hash[i].ToString("x2"));
				return token.ToString();
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// The references written in a project file: the HintPath (or RelativePath) where there is
		/// one, else the Include name.
		/// </summary>
		public static ArrayList GetReferenceList(EnvDTE.Project project)
		{
			ArrayList list = new ArrayList();
			XmlDocument doc = new XmlDocument();
			doc.Load(project.FileName);
			foreach (XmlElement reference in doc.SelectNodes("//*[local-name()='Reference' or local-name()='AssemblyReference']"))
			{
				XmlNode hintPath = reference.SelectSingleNode("*[local-name()='HintPath']");
				if (hintPath != null)
					list.Add(hintPath.InnerText);
				else if (reference.HasAttribute("RelativePath"))
					list.Add(reference.GetAttribute("RelativePath"));
				else
					list.Add(reference.GetAttribute("Include").Split(',')[0]);
			}
			return list;
		}

		/// <summary>
		/// Imports the registered type libraries with tlbimp into the project's Interops folder,
		/// signed with the key when the SDK is there; returns the files made.
		/// </summary>
		public static ArrayList CreateInterops(string projectFolder, string binFolder, string tlbimpExe, bool primary, string[] typeLibGuids, string[] namespaces, string[] outFiles, string snkFile, bool sdkPresent)
		{
			ArrayList result = new ArrayList();
			string interopFolder = Path.Combine(projectFolder, "Interops");
			for (int i = 0; i < typeLibGuids.Length; i++)
			{
				string typeLib = null;
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("TypeLib\\" + typeLibGuids[i]))
				{
					if (key == null) continue;
					string[] versions = key.GetSubKeyNames();
					Array.Sort(versions);
					for (int v = versions.Length - 1; v >= 0 && typeLib == null; v--)
						using (RegistryKey win32 = key.OpenSubKey(versions[v] + "\\0\\win32"))
							if (win32 != null) typeLib = (string)win32.GetValue("");
				}
				if (typeLib == null || !File.Exists(tlbimpExe)) continue;
				string outFile = Path.Combine(interopFolder, outFiles[i]);
				string args = "\"" + typeLib + "\" /out:\"" + outFile + "\" /namespace:" + namespaces[i] + " /silent";
				if (primary) args += " /primary";
				if (sdkPresent && !string.IsNullOrEmpty(snkFile)) args += " /keyfile:\"" + snkFile + "\"";
				ProcessStartInfo info = new ProcessStartInfo(tlbimpExe, args);
				info.UseShellExecute = false;
				info.CreateNoWindow = true;
				info.WorkingDirectory = binFolder;
				using (Process process = Process.Start(info))
					process.WaitForExit();
				if (File.Exists(outFile))
					result.Add(outFile);
			}
			return result;
		}
	}
}
