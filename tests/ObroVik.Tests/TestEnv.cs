using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;

// The dialogs of one test must not meet another test's robot: Application.OpenForms is shared by the process.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ObroVik.Tests
{
	/// <summary>The build's output folder, temporary folders, Mono's file registry and child processes.</summary>
	static class TestEnv
	{
		public static string BinDir
		{
			get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..")); }
		}

		public static string NewTempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "obrovik-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>Writes a string value (key path "LocalMachine\...") the way Mono's emulated registry keeps it under MONO_REGISTRY_PATH.</summary>
		public static void SetRegistryValue(string registryDir, string keyPath, string name, string value)
		{
			string file = RegistryValuesFile(registryDir, keyPath);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			var values = new List<string>();
			if (File.Exists(file))
				foreach (string line in File.ReadAllLines(file))
					if (line != "<values>" && line != "</values>") values.Add(line);
			values.Add(string.Format("<value name=\"{0}\" type=\"string\">{1}</value>", SecurityElement.Escape(name), SecurityElement.Escape(value)));
			File.WriteAllText(file, "<values>\n" + string.Join("\n", values) + "\n</values>\n");
		}

		/// <summary>The file in which Mono's emulated registry keeps a key's values (key path "LocalMachine\...").</summary>
		public static string RegistryValuesFile(string registryDir, string keyPath)
		{
			int hive = keyPath.IndexOf('\\');
			return Path.Combine(registryDir, keyPath.Substring(0, hive) + keyPath.Substring(hive).ToLowerInvariant().Replace('\\', '/'), "values.xml");
		}

		/// <summary>Runs one of the built programs under Mono and waits for it; returns its exit code.</summary>
		public static int RunProgram(string exeName, string registryDir, params string[] args)
		{
			string output;
			return RunProgram(exeName, registryDir, out output, args);
		}

		public static int RunProgram(string exeName, string registryDir, out string output, params string[] args)
		{
			var info = new ProcessStartInfo("mono");
			info.Arguments = "\"" + Path.Combine(BinDir, exeName) + "\"";
			foreach (string arg in args) info.Arguments += " \"" + arg.Replace("\"", "\\\"") + "\"";
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			if (registryDir != null) info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryDir;
			using (Process process = Process.Start(info))
			{
				var error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd();
				if (!process.WaitForExit(120000)) { process.Kill(); throw new TimeoutException(exeName); }
				output += error.Result;
				return process.ExitCode;
			}
		}

		/// <summary>Places the recording stand-in under the name of an outside program; returns its log file.</summary>
		public static string InstallRecorder(string dir, string programName)
		{
			string target = Path.Combine(dir, programName);
			File.Copy(Path.Combine(BinDir, "Recorder.exe"), target, true);
			return target + ".log";
		}

		/// <summary>Waits for a file that another process writes, for at most the given time.</summary>
		public static bool WaitForFile(string path, int milliseconds)
		{
			var watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < milliseconds)
			{
				if (File.Exists(path) && new FileInfo(path).Length > 0) return true;
				System.Threading.Thread.Sleep(100);
			}
			return File.Exists(path);
		}

		/// <summary>A solution with one C# class library project, as files on disk; returns the .sln path.</summary>
		public static string MakeSolution(string dir, string projectName)
		{
			Directory.CreateDirectory(Path.Combine(dir, projectName));
			File.WriteAllText(Path.Combine(dir, projectName, projectName + ".csproj"),
				"<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup>\n    <TargetFramework>net48</TargetFramework>\n  </PropertyGroup>\n</Project>\n");
			string sln = Path.Combine(dir, projectName + ".sln");
			File.WriteAllText(sln, "Microsoft Visual Studio Solution File, Format Version 12.00\n" +
				"Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"" + projectName + "\", \"" + projectName + "\\" + projectName + ".csproj\", \"{" + Guid.NewGuid().ToString().ToUpper() + "}\"\nEndProject\n");
			return sln;
		}

		/// <summary>Runs the Visual Studio stand-in in this process, as a user starts it: its commands and arguments.</summary>
		public static int RunVisualStudio(params string[] args)
		{
			return (int)System.Reflection.Assembly.Load("VisualStudio").EntryPoint.Invoke(null, new object[] { args });
		}

		/// <summary>
		/// Puts cert.pfx (password "secret") of the folder into the current user's My store with Mono's
		/// certmgr, as the README says: its key, then its certificate. Disposing takes out the files
		/// that this added to Mono's store folders.
		/// </summary>
		public static IDisposable AddToUserStore(string dir)
		{
			string mono = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono");
			string[] folders = { Path.Combine(mono, "keypairs"), Path.Combine(mono, "certs", "My") };
			var before = new HashSet<string>();
			foreach (string folder in folders)
				if (Directory.Exists(folder)) before.UnionWith(Directory.GetFiles(folder));
			var added = new Cleanup(() =>
			{
				foreach (string folder in folders)
					if (Directory.Exists(folder))
						foreach (string file in Directory.GetFiles(folder))
							if (!before.Contains(file)) File.Delete(file);
			});
			PublishDialogTests.Run(dir, "openssl", "x509 -in cert.pem -outform der -out cert.cer");
			PublishDialogTests.Run(dir, "certmgr", "-importKey -c -p secret My cert.pfx");
			PublishDialogTests.Run(dir, "certmgr", "-add -c My cert.cer");
			return added;
		}

		class Cleanup : IDisposable
		{
			readonly Action action;
			public Cleanup(Action action) { this.action = action; }
			public void Dispose() { action(); }
		}

		/// <summary>
		/// The root designers keep the IDE's service provider of the first designer in a static field,
		/// as one IDE serves one process; each test is a new IDE, so the field is cleared before it.
		/// </summary>
		public static void ForgetIdeServices()
		{
			foreach (Type type in typeof(ObroVik.IE.Design.IEBaseControlDesigner).Assembly.GetTypes())
			{
				var field = type.GetField("VSOLEServises", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
				if (field != null) field.SetValue(null, null);
			}
		}
	}
}
