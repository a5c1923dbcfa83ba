using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ObroVik.Projects.Common
{
	/// <summary>Members that the setup project wizard calls: embedded files, folders, SDK location, assembly examination.</summary>
	internal static partial class Utilities
	{
		/// <summary>The bytes of a resource embedded in this assembly, by its manifest name.</summary>
		public static byte[] GetEmbeddedStream(string manifestResourceName)
		{
			// GetManifestResourceStream returns null for an unknown name; that becomes a
			// FileNotFoundException naming the resource.
			using (Stream stream = typeof(Utilities).Assembly.GetManifestResourceStream(manifestResourceName))
			{
				if (stream == null) throw new FileNotFoundException("The embedded resource is missing.", manifestResourceName);
				byte[] data = new byte[stream.Length];
				stream.Read(data, 0, data.Length);
				return data;
			}
		}

		/// <summary>The UTF-8 text of a resource embedded in this assembly (a template), by its manifest name.</summary>
		public static string GetEmbeddedText(string manifestResourceName)
		{
			using (StreamReader reader = new StreamReader(new MemoryStream(GetEmbeddedStream(manifestResourceName)), System.Text.Encoding.UTF8))
				return reader.ReadToEnd();
		}

		public static void SafelyDeleteDirectory(string path, bool recursive)
		{
			// A missing path is a no-op; with recursive false a non-empty folder still throws.
			if (Directory.Exists(path)) Directory.Delete(path, recursive);
		}

		/// <summary>InstallationFolder of a Windows SDK (a subkey name of HKLM\SOFTWARE\Microsoft\Microsoft SDKs\Windows, e.g. "v7.0A"); empty when absent.</summary>
		public static string GetSDKRootDirectory(string windowsSdkSubkeyName)
		{
			using (OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Microsoft SDKs\\Windows\\" + windowsSdkSubkeyName, false))
			{
				// A null CurrentKey or a missing value gives an empty string.
				if (key.CurrentKey != null)
					return (string)key.CurrentKey.GetValue("InstallationFolder", string.Empty);
			}
			return string.Empty;
		}

		/// <summary>
		/// Breadth-first walk of the references of the assembly at path. Each simple name is
		/// visited once, even across versions. Only files in the main assembly's folder are
		/// followed.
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
				// Adds one per assembly dequeued to the caller's count; it is never reset here.
				loopController++;
				foreach (AssemblyName reference in current.GetReferencedAssemblies())
				{
					if (seen.Contains(reference.Name)) continue;
					seen.Add(reference.Name);
					string found = null;
					// When both files exist the .exe wins, because it is checked last.
					foreach (string ext in new string[] { ".dll", ".exe" })
						if (File.Exists(Path.Combine(assemblyReferencesFolder, reference.Name + ext)))
							found = Path.Combine(assemblyReferencesFolder, reference.Name + ext);
					if (found != null)
					{
						// Needs a non-null externalFileLinks. Two hits give e.g.
						// "C:\a\X.dll;C:\a\Y.exe".
						externalFileLinks += (externalFileLinks.Length > 0 ? ";" : string.Empty) + found;
						if (recursive)
						{
							// A file that fails to load is logged, and the walk goes on without
							// it.
							try { queue.Enqueue(Assembly.ReflectionOnlyLoadFrom(found)); }
							catch (Exception ex) { exceptions += ex.Message + ";"; }
						}
					}
					else
					{
						// Any other reference is tried by full name; each failure is appended as
						// "name;".
						try { Assembly.ReflectionOnlyLoad(reference.FullName); }
						catch (Exception) { outputErrors += reference.FullName + ";"; }
					}
				}
			}
		}
	}
}
