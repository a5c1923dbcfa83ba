using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using ObroVik.ToolbarControls;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// ObroVik.ToolbarControls.exe run the way the installer runs it, on a registry folder,
	/// a GAC and files that each test makes. Runs of the exe get no display, so an operation that
	/// fails ends without its dialog; the dialogs are driven in-process through Main.
	/// </summary>
	[Collection("Open forms")]
	public class InstallerHelperTests
	{
		/// <summary>
		/// The {0} is filled with the ObroVik .NET version that SeedCommands installs.
		/// </summary>
		const string Mso2003 = "ObroVik.MSO, Version={0}, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
		const string Ol2003 = "ObroVik.OL.2003, Version=1.1.897.0, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";
		const string Xl2003 = "ObroVik.XL.2003, Version=1.0.888.0, Culture=neutral, PublicKeyToken=e69a7e0f3592d2b8";

		[Fact]
		public void RemoveRegistryKeysDropsFormsManagerCommands()
		{
			string registry = TestEnv.NewTempDir(), home = TestEnv.NewTempDir();
			string entry = SeedCommands(registry, "2.6.1760.0");

			Assert.Equal(0, Run(registry, home, "ANY", "Install", "RemoveRegistryKeys"));
			Assert.False(KeyExists(registry, entry + @"\" + Ol2003));
			Assert.False(KeyExists(registry, entry + @"\" + Xl2003));
			// Only the products under the entry are removed; the key itself stays.
			Assert.True(KeyExists(registry, entry));

			// An ObroVik .NET older than 2.6.1760 stops the install clean-up, not the uninstall one.
			registry = TestEnv.NewTempDir();
			entry = SeedCommands(registry, "2.5.1700.0");
			// Operation names are matched regardless of case.
			Assert.Equal(0, Run(registry, home, "ADXOLFM", "install", "removeregistrykeys"));
			// With 2.5.1700.0, install leaves the commands in place.
			Assert.True(KeyExists(registry, entry + @"\" + Ol2003 + @"\Commands\Add Outlook Forms Manager"));
			Assert.Equal(0, Run(registry, home, "ADXOLFM", "UnInstall", "RemoveRegistryKeys"));
			Assert.False(KeyExists(registry, entry + @"\" + Ol2003));
		}

		[Fact]
		public void GacCheckRefusesMissingAssemblyAndPassesBuiltOne()
		{
			string dir = TestEnv.NewTempDir(), name = "GacCheck" + Guid.NewGuid().ToString("N");
			var shown = new List<string>();

			object result = RunMain(new[] { "ANY", "Install", "GAC", "1.0", dir, name }, form =>
			{
				shown.Add(UiRobot.MessageText(form));
				((Button)form.AcceptButton).PerformClick();
			});
			// A missing assembly ends with exit code 1 after the wrong-registration message.
			Assert.Equal(1, result);
			Assert.Equal(new[] { Consts.ExceptionWrongRegCode }, shown);

			BuildAssembly(dir, name, NewKey(), "public class A {}");
			result = RunMain(new[] { "ANY", "Install", "GAC", "1.0", dir, name }, form =>
			{
				// Past the check; under Mono, RegistrationServices is not implemented and the error dialog reports it.
				Assert.IsType<OBDELIXErrorForm>(form);
				((OBDELIXErrorForm)form).btn2.PerformClick();
			});
			// Pressing Continue on the error dialog still returns 0.
			Assert.Equal(0, result);
		}

		[Fact]
		public void GacInstallRefreshesCachedAssemblyAndUninstallRemovesIt()
		{
			string registry = TestEnv.NewTempDir(), home = TestEnv.NewTempDir(), dir = TestEnv.NewTempDir();
			byte[] key = NewKey();
			string first = BuildAssembly(TestEnv.NewTempDir(), "GacSample", key, "public class A {}");
			Assert.Contains("Installed", Gacutil(home, "-i \"" + first + "\""));
			// The same name and key and no version attribute give the same full name as the cached
			// copy, so only the content differs.
			string path = BuildAssembly(dir, "GacSample", key, "public class A {} public class B {}");
			string fullName = AssemblyName.GetAssemblyName(path).FullName;

			Assert.Equal(0, Run(registry, home, "ANY", "Install", "GAC", "1.0", dir, "GacSample"));
			// The GAC lies under <home>/lib/mono/gac, matching the -root that gacutil is given.
			string cached = Directory.GetFiles(Path.Combine(home, "lib", "mono", "gac", "GacSample"), "GacSample.dll", SearchOption.AllDirectories)[0];
			// Install must replace the cached file with the new build.
			Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(cached));

			// Uninstall takes the name and then the path, unlike install's version, folder and
			// name.
			Assert.Equal(0, Run(registry, home, "ANY", "UnInstall", "GAC", "GacSample", path));
			Assert.DoesNotContain(fullName, Gacutil(home, "-l GacSample"));
		}

		[Fact]
		public void FilesAreDeletedAndExtractedFromTheHelpersResources()
		{
			string registry = TestEnv.NewTempDir(), home = TestEnv.NewTempDir(), dir = TestEnv.NewTempDir();
			string file = Path.Combine(dir, "old.dll"), folder = Path.Combine(dir, "folder");
			File.WriteAllText(file, "x");
			// The read-only attribute must not stop the delete.
			File.SetAttributes(file, FileAttributes.ReadOnly);
			Directory.CreateDirectory(Path.Combine(folder, "sub"));
			File.WriteAllText(Path.Combine(folder, "sub", "a.txt"), "x");

			Assert.Equal(0, Run(registry, home, "ANY", "Install", "DeleteFile", file));
			Assert.Equal(0, Run(registry, home, "ANY", "UnInstall", "DeleteDir", folder));
			Assert.False(File.Exists(file));
			Assert.False(Directory.Exists(folder));

			string target = Path.Combine(dir, "out", "OBDELIXXlFormsManager.dll");
			Assert.Equal(0, Run(registry, home, "ADXXLFM", "Install", "ExtractFile", "ObroVik.XL.OBDELIXXlFormsManager", target));
			Assert.Equal(Resource("ObroVik.XL.OBDELIXXlFormsManager"), File.ReadAllBytes(target));

			target = Path.Combine(dir, "OBDELIXExt.dll");
			File.WriteAllText(target, "old");
			// The existing file is overwritten, and the second resource is written beside it with
			// ".crypt" added.
			Assert.Equal(0, Run(registry, home, "ADXOLFM", "Install", "ExtractCryptFile", "ObroVik.ToolbarControls.OBDELIXExt", target, "ObroVik.ToolbarControls.OBDELIXExtEncrypt"));
			Assert.Equal(Resource("ObroVik.ToolbarControls.OBDELIXExt"), File.ReadAllBytes(target));
			Assert.Equal(Resource("ObroVik.ToolbarControls.OBDELIXExtEncrypt"), File.ReadAllBytes(target + ".crypt"));

			string source = Path.Combine(dir, "src"), destination = Path.Combine(dir, "dst");
			Directory.CreateDirectory(source);
			File.WriteAllText(Path.Combine(source, "a.crypt"), "1");
			File.WriteAllText(Path.Combine(source, "b.crypt"), "2");
			// Names are separated by ';', and the files are taken out of the source folder.
			Assert.Equal(0, Run(registry, home, "ANY", "Install", "UncryptFiles", "a.crypt;b.crypt", source, destination));
			Assert.Equal("2", File.ReadAllText(Path.Combine(destination, "b.crypt")));
			Assert.False(File.Exists(Path.Combine(source, "a.crypt")));

			// A resource the helper does not hold ends in the error report and writes nothing.
			Assert.Equal(0, Run(registry, home, "ANY", "Install", "ExtractFile", "ObroVik.Missing", Path.Combine(dir, "missing.dll")));
			Assert.False(File.Exists(Path.Combine(dir, "missing.dll")));
		}

		[Fact]
		public void AssemblyFolderKeyIsCreatedOnceAndRemoved()
		{
			string registry = TestEnv.NewTempDir(), home = TestEnv.NewTempDir(), dir = TestEnv.NewTempDir();
			const string folders = @"LocalMachine\Software\Microsoft\.NETFramework\AssemblyFolders";
			TestEnv.SetRegistryValue(registry, folders + @"\Other", "", "/other");

			Assert.Equal(0, Run(registry, home, "ANY", "Install", "AssemblyFolder", "x", "ObroVik IE", dir));
			// A second install with another path keeps the first value.
			Assert.Equal(0, Run(registry, home, "ANY", "Install", "AssemblyFolder", "x", "ObroVik IE", "/elsewhere"));
			Assert.Contains(">" + dir + "<", File.ReadAllText(TestEnv.RegistryValuesFile(registry, folders + @"\ObroVik IE")));

			Assert.Equal(0, Run(registry, home, "ANY", "UnInstall", "AssemblyFolder", "x", "ObroVik IE", dir));
			Assert.False(KeyExists(registry, folders + @"\ObroVik IE"));
			// An unrelated assembly folder survives the uninstall.
			Assert.True(KeyExists(registry, folders + @"\Other"));
		}

		[Fact]
		public void ToolBoxTabIsRegisteredAndRemovedForVisualStudio2010To2015()
		{
			string registry = TestEnv.NewTempDir(), home = TestEnv.NewTempDir(), dir = TestEnv.NewTempDir();
			TestEnv.SetRegistryValue(registry, @"LocalMachine\Software\Microsoft\VisualStudio\14.0", "InstallDir", dir);
			string assembly = BuildAssembly(dir, "Toolbox.Controls", NewKey(), "public class A {}");
			string entry = @"LocalMachine\Software\Microsoft\VisualStudio\14.0\ToolboxControlsInstaller\" + AssemblyName.GetAssemblyName(assembly).FullName;
			string cache = Path.Combine(home, "Microsoft", "VisualStudio", "14.0");
			Directory.CreateDirectory(cache);
			File.WriteAllText(Path.Combine(cache, "toolbox.tbd"), "x");

			Assert.Equal(0, Run(registry, home, "ANY", "Install", "ToolBox", "2015", "ObroVik Controls", assembly));
			Assert.Equal(0, Run(registry, home, "ANY", "Install", "ToolBox", "2010", "ObroVik Controls", assembly));
			string values = File.ReadAllText(TestEnv.RegistryValuesFile(registry, entry));
			// Line breaks are flattened so the match holds even if the value's element spans
			// lines.
			Assert.Contains("name=\"\" type=\"string\">ObroVik Controls<", values.Replace("\n", " "));
			Assert.Contains(">" + assembly + "<", values);
			Assert.Contains(">.NETFramework,Version=v2.0<", values);
			// Only the 14.0 key, the one given an InstallDir here, is written; no 10.0 key
			// appears.
			Assert.False(KeyExists(registry, @"LocalMachine\Software\Microsoft\VisualStudio\10.0"));

			// An empty tab name still removes the entry and the cached toolbox.tbd.
			Assert.Equal(0, Run(registry, home, "ANY", "UnInstall", "ToolBox", "2015", "", assembly));
			Assert.False(KeyExists(registry, entry));
			Assert.False(File.Exists(Path.Combine(cache, "toolbox.tbd")));
		}

		[Fact]
		public void FailingOperationShowsErrorReportToContinueOrCancel()
		{
			// Too few arguments: the operation's argument is missing.
			string report = null;
			// With no operation argument, reading it overruns the argument array.
			object result = RunMain(new[] { "ANY", "Install" }, form =>
			{
				var dialog = (OBDELIXErrorForm)form;
				report = dialog.ScopeBox.Text + dialog.txtMore.Text;
				Assert.Equal("Continue", dialog.btn2.Text);
				dialog.btn2.PerformClick();
			});
			// Continue makes Main return 0.
			Assert.Equal(0, result);
			Assert.Contains("Toolbar Controls Installer", report);
			Assert.Contains("System.IndexOutOfRangeException", report);
			Assert.Contains(Environment.MachineName, report);

			// Cancel (btn3) lets the exception escape Main, and RunMain returns it.
			result = RunMain(new[] { "ANY", "UnInstall" }, form => ((OBDELIXErrorForm)form).btn3.PerformClick());
			Assert.IsType<IndexOutOfRangeException>(result);
		}

		/// <summary>Runs the helper under Mono without a display; home stands for the local application data folder and the GAC prefix.</summary>
		static int Run(string registry, string home, params string[] args)
		{
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnv.BinDir, "ObroVik.ToolbarControls.exe") + "\"");
			foreach (string arg in args) info.Arguments += " \"" + arg + "\"";
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			// Without DISPLAY no dialog can open, so a failing operation ends without one.
			info.EnvironmentVariables.Remove("DISPLAY");
			// MONO_IOMAP=all lets Mono resolve paths case-insensitively and with backslashes.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
			info.EnvironmentVariables["MONO_GAC_PREFIX"] = home;
			info.EnvironmentVariables["XDG_DATA_HOME"] = home;
			using (Process process = Process.Start(info))
			{
				// Standard error is read asynchronously while standard output is read to the end,
				// so neither pipe fills and blocks the helper.
				var error = process.StandardError.ReadToEndAsync();
				process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(60000));
				// Any output on standard error fails the test.
				Assert.Equal("", error.Result);
				return process.ExitCode;
			}
		}

		/// <summary>Calls the helper's Main in this process, where a display is; each dialog it opens is handed to the user action.</summary>
		static object RunMain(string[] args, Action<Form> user)
		{
			object result = null;
			var thread = new Thread(() =>
			{
				// Unwrapping the TargetInvocationException makes the result the exception Main
				// itself threw.
				try { result = typeof(OBDELIXErrorForm).Assembly.EntryPoint.Invoke(null, new object[] { args }); }
				catch (TargetInvocationException e) { result = e.InnerException; }
			});
			// Windows Forms dialogs need a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			var handled = new List<Form>();
			Exception failure = null;
			var watch = Stopwatch.StartNew();
			while (!thread.Join(100))
			{
				Assert.True(watch.ElapsedMilliseconds < 60000, "the dialog was not closed");
				var forms = new List<Form>();
				// OpenForms throws if the helper's thread opens or closes a form during
				// enumeration; the next poll simply retries.
				try { foreach (Form form in Application.OpenForms) forms.Add(form); } catch (InvalidOperationException) { continue; }
				foreach (Form form in forms)
					if (form != null && form.Visible && form.IsHandleCreated && !handled.Contains(form))
					{
						handled.Add(form);
						// The action runs on the form's own thread. On failure the form is closed
						// so Main can finish, and the exception is rethrown once the thread ends.
						form.BeginInvoke(new Action(() => { try { user(form); } catch (Exception e) { failure = e; form.Close(); } }));
					}
			}
			if (failure != null) throw failure;
			return result;
		}

		static string SeedCommands(string registry, string msoVersion)
		{
			string name = string.Format(Mso2003, msoVersion);
			TestEnv.SetRegistryValue(registry, @"LocalMachine\Software\Pelnonia\InstalledProducts\" + name, "Path", "x");
			string entry = @"LocalMachine\Software\ObroVik\InstalledProducts\" + name;
			TestEnv.SetRegistryValue(registry, entry + @"\" + Ol2003 + @"\Commands\Add Outlook Forms Manager", "", "ObroVik.OL.OBDELIXOlFormsManager");
			TestEnv.SetRegistryValue(registry, entry + @"\" + Xl2003 + @"\Commands\Add Excel Forms Manager", "", "ObroVik.XL.OBDELIXXlFormsManager");
			return entry;
		}

		static bool KeyExists(string registry, string keyPath)
		{
			// The Mono registry stores a key as a folder holding its values file, so the folder
			// stands for the key.
			return Directory.Exists(Path.GetDirectoryName(TestEnv.RegistryValuesFile(registry, keyPath)));
		}

		static byte[] Resource(string name)
		{
			using (Stream stream = typeof(OBDELIXErrorForm).Assembly.GetManifestResourceStream(name))
			using (var bytes = new MemoryStream())
			{
				stream.CopyTo(bytes);
				return bytes.ToArray();
			}
		}

		static byte[] NewKey()
		{
			// The blob includes the private key, which signing with /keyfile needs.
			using (var rsa = new RSACryptoServiceProvider(1024))
				return rsa.ExportCspBlob(true);
		}

		/// <summary>Compiles a strong-named library &lt;dir&gt;\&lt;name&gt;.dll from the source.</summary>
		static string BuildAssembly(string dir, string name, byte[] key, string source)
		{
			string keyFile = Path.Combine(dir, name + ".snk");
			File.WriteAllBytes(keyFile, key);
			var parameters = new CompilerParameters { OutputAssembly = Path.Combine(dir, name + ".dll"), CompilerOptions = "/keyfile:\"" + keyFile + "\"" };
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
			Assert.False(results.Errors.HasErrors);
			return parameters.OutputAssembly;
		}

		static string Gacutil(string home, string arguments)
		{
			// -root points gacutil at the same GAC the helper sees through MONO_GAC_PREFIX.
			var info = new ProcessStartInfo("gacutil", arguments + " -root \"" + Path.Combine(home, "lib") + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
