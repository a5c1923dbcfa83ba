/*
 * Reads one command-line argument and uses it to choose a registry key under HKLM. The key's
 * install-directory value gives the folder of a help viewer executable, which is then launched
 * with fixed arguments. Each recognized argument fills in the process's file name and arguments.
 * An unrecognized argument, a missing key or an empty value leaves the file name empty, so nothing
 * is launched. The process object is closed and disposed in a finally block whether or not it was
 * started.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ralnotro
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			// Exactly one argument is required; with zero or several arguments Main returns
			// without doing anything.
			if (args != null && args.Length == 1)
			{
				// Declared outside the try so the finally block can release it even if a registry
				// read throws.
				Process process = null;
				try
				{
					process = new Process();
					if (args[0] == "2005")
					{
						// Opened read-only; OpenSubKey returns null when the key is absent, which
						// the null check below handles.
						using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSDN\8.0", false))
						{
							if (key != null)
							{
								// The empty-string default covers a missing value; the string cast
								// would throw if the value had a non-string registry type.
								string path = (string)key.GetValue("InstallDir", String.Empty);
								if (!String.IsNullOrEmpty(path))
								{
									process.StartInfo.FileName = Path.Combine(path, "dexplore.exe");
									process.StartInfo.Arguments = "/HelpCol ms-help://obrovik.ie";
								}
							}
						}
					}
					else if (args[0] == "2008")
					{
						using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSDN\9.0", false))
						{
							if (key != null)
							{
								string path = (string)key.GetValue("InstallDir", String.Empty);
								if(!String.IsNullOrEmpty(path))
								{
									process.StartInfo.FileName = Path.Combine(path, "dexplore.exe");
									process.StartInfo.Arguments = "/HelpCol ms-help://obrovik.ie";
								}
							}
						}
					}
					else if (args[0] == "11")
					{
						// Same pattern as the earlier branches, but reading AppRoot and launching
						// a different viewer executable with a catalog name tied to the argument.
						using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\\Microsoft\\Help\\v2.0", false))
						{
							if (key != null)
							{
								string path = (string)key.GetValue("AppRoot", String.Empty);
								if (!String.IsNullOrEmpty(path))
								{
									process.StartInfo.FileName = Path.Combine(path, "HlpViewer.exe");
									process.StartInfo.Arguments = @"/catalogName VisualStudio11 /helpQuery ""ms-xhelp:///?method=toc&id=3ec460af-48a3-4b54-a993-73a6d3218830&product=vs&productversion=100&locale=en-us""";
								}
							}
						}
					}
					else if (args[0] == "12")
					{
						using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\\Microsoft\\Help\\v2.1", false))
						{
							if (key != null)
							{
								string path = (string)key.GetValue("AppRoot", String.Empty);
								if (!String.IsNullOrEmpty(path))
								{
									process.StartInfo.FileName = Path.Combine(path, "HlpViewer.exe");
									process.StartInfo.Arguments = @"/catalogName VisualStudio12 /helpQuery ""ms-xhelp:///?method=toc&id=3ec460af-48a3-4b54-a993-73a6d3218830&product=vs&productversion=100&locale=en-us""";
								}
							}
						}
					}
					else if (args[0] == "14")
					{
						using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\\Microsoft\\Help\\v2.2", false))
						{
							if (key != null)
							{
								string path = (string)key.GetValue("AppRoot", String.Empty);
								if (!String.IsNullOrEmpty(path))
								{
									process.StartInfo.FileName = Path.Combine(path, "HlpViewer.exe");
									process.StartInfo.Arguments = @"/catalogName VisualStudio14 /helpQuery ""ms-xhelp:///?method=toc&id=3ec460af-48a3-4b54-a993-73a6d3218830&product=vs&productversion=100&locale=en-us""";
								}
							}
						}
					}
					// An empty FileName means no branch matched or the lookup failed; File.Exists
					// also skips a registry path whose executable is gone.
					if (!String.IsNullOrEmpty(process.StartInfo.FileName))
					{
						if (File.Exists(process.StartInfo.FileName))
						{
							process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
							process.StartInfo.UseShellExecute = true;
							process.Start();
						}
					}
				}
				finally
				{
					// The process is null only if its constructor threw; Close and Dispose do not
					// wait for the launched viewer, so Main exits right after starting it.
					if (process != null)
					{
						process.Close();
						process.Dispose();
					}
				}
			}
		}
	}
}
