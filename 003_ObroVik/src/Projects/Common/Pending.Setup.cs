// Minimal working versions of members that other parts of the work own (the new-project wizard's
// Utilities members and project language, Utilities.MessageBox with its enums, the Projects.Common
// exception manager, the registry wrapper, PathUtil.GetRelativeDirectory). The setup wizard calls
// them; they are folded into their owners' versions when the parts are joined.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ObroVik
{
	/// <summary>Language of a user's project; kept as an int in the user settings, so CSharp stays 0.</summary>
	internal enum OBDELIXProjectLang
	{
		CSharp,
		VB,
		CPP,
		JSharp,
		Chrome,
		Oxygene = Chrome
	}
}

namespace ObroVik.Projects.Common
{
	internal enum MessageBoxExButtons
	{
		Ok
	}

	internal enum MessageBoxExIcon
	{
		Error,
		Information,
		Warning
	}

	internal static partial class Utilities
	{
		public static DialogResult MessageBox(IWin32Window owner, string text, string caption, MessageBoxExButtons buttons, MessageBoxExIcon icon)
		{
			MessageBoxIcon boxIcon = icon == MessageBoxExIcon.Error ? MessageBoxIcon.Error :
				(icon == MessageBoxExIcon.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
			return System.Windows.Forms.MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, boxIcon);
		}

		public static int IndexOfOBDELIXString(string s, string value)
		{
			return OBDELIXCultureInfo.CompareInfo.IndexOf(s, value, CompareOptions.IgnoreCase);
		}

		public static int IndexOfOBDELIXString(string s, int startIndex, string value)
		{
			return OBDELIXCultureInfo.CompareInfo.IndexOf(s, value, startIndex, CompareOptions.IgnoreCase);
		}

		/// <summary>The product's Bin folder: the folder this assembly is installed in (not a shadow copy of it).</summary>
		public static string GetOBDELIXProductBinDirectory()
		{
			return Path.GetDirectoryName(new Uri(typeof(Utilities).Assembly.CodeBase).LocalPath);
		}

		public static void SaveItem(string path, string text)
		{
			File.WriteAllText(path, text);
		}

		public static void SaveDataItem(string path, byte[] data)
		{
			File.WriteAllBytes(path, data);
		}

		/// <summary>
		/// Reads an assembly and the assemblies it references from its own folder, recursively:
		/// asm gets its full name, asmCore its runtime version, assemblyReferencesFolder its folder,
		/// externalFileLinks the ';'-separated paths of the referenced files found beside it,
		/// outputErrors the references found nowhere, loopController the number of assemblies read.
		/// </summary>
		public static void ExamineAssembly(bool recursive, string path, IntPtr hwnd, ref string asm, ref string asmCore,
			ref string bindingRedirects, ref string exceptions, ref string externalFileLinks, ref string assemblyReferencesFolder,
			ref string outputErrors, ref int loopController, ref string dependencyLocations)
		{
			Assembly main = Assembly.ReflectionOnlyLoadFrom(path);
			asm = main.FullName;
			asmCore = main.ImageRuntimeVersion;
			assemblyReferencesFolder = Path.GetDirectoryName(path);
			var seen = new List<string>();
			var queue = new Queue<Assembly>();
			queue.Enqueue(main);
			while (queue.Count > 0)
			{
				Assembly current = queue.Dequeue();
				loopController++;
				foreach (AssemblyName reference in current.GetReferencedAssemblies())
				{
					if (seen.Contains(reference.Name)) continue;
					seen.Add(reference.Name);
					string found = null;
					foreach (string ext in new string[] { ".dll", ".exe" })
						if (File.Exists(Path.Combine(assemblyReferencesFolder, reference.Name + ext)))
							found = Path.Combine(assemblyReferencesFolder, reference.Name + ext);
					if (found != null)
					{
						externalFileLinks += (externalFileLinks.Length > 0 ? ";" : string.Empty) + found;
						if (recursive)
						{
							try { queue.Enqueue(Assembly.ReflectionOnlyLoadFrom(found)); }
							catch (Exception ex) { exceptions += ex.Message + ";"; }
						}
					}
					else
					{
						try { Assembly.ReflectionOnlyLoad(reference.FullName); }
						catch (Exception) { outputErrors += reference.FullName + ";"; }
					}
				}
			}
		}
	}

	internal static class OBDELIXExceptionManager
	{
		public static void ShowError(IWin32Window owner, Exception ex)
		{
			System.Windows.Forms.MessageBox.Show(owner, ex.Message, "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	internal static class PathUtil
	{
		public static string GetRelativeDirectory(string absDirPath, string relDirTo)
		{
			return ObroVik.SetupWizard.SetupWizardForm.GetRelativeDirectory(absDirPath, relDirTo);
		}
	}

	/// <summary>The registry wrapper as the setup wizard uses it: OpenKey returns the wrapper, CurrentKey is null for a missing key.</summary>
	internal class OBDELIXRegistry : IDisposable
	{
		private readonly Microsoft.Win32.RegistryKey rootKey;
		private Microsoft.Win32.RegistryKey currentKey;

		private OBDELIXRegistry(Microsoft.Win32.RegistryKey rootKey)
		{
			this.rootKey = rootKey;
			this.currentKey = rootKey;
		}

		public static OBDELIXRegistry CurrentUser
		{
			get { return new OBDELIXRegistry(Microsoft.Win32.Registry.CurrentUser); }
		}

		public static OBDELIXRegistry LocalMachine
		{
			get { return new OBDELIXRegistry(Microsoft.Win32.Registry.LocalMachine); }
		}

		public Microsoft.Win32.RegistryKey CurrentKey
		{
			get { return currentKey; }
		}

		public static OBDELIXRegistry OpenSubKey(OBDELIXRegistry rootKey, string name, bool writable)
		{
			return new OBDELIXRegistry(rootKey.CurrentKey).OpenKey(name, writable);
		}

		public OBDELIXRegistry OpenKey(string name, bool writable)
		{
			try
			{
				currentKey = rootKey.OpenSubKey(name, writable);
			}
			catch (Exception)
			{
				currentKey = null;
			}
			return this;
		}

		void IDisposable.Dispose()
		{
			if (currentKey != null && currentKey != rootKey) currentKey.Close();
		}
	}
}
