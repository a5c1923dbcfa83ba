using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.IE.Wizard;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The new-project and add-item wizards, started by the Visual Studio stand-in's
	/// new-project and add-item commands as the IDE starts them from a .vsz file, with their dialogs
	/// answered the way a user clicks them.
	/// </summary>
	public class ProjectWizardTests
	{
		static readonly string SdkDir;

		/// <summary>
		/// Runs once for the class, before any test, so every wizard run sees the same registry
		/// keys and SDK folder.
		/// </summary>
		static ProjectWizardTests()
		{
			// The machine registry of this process: the languages this IDE offers and the
			// Windows SDK whose Bin\sn.exe (here Mono's) makes key pairs.
			if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestEnv.NewTempDir());
			// The SDK folder holds only Bin\sn.exe, copied from the runtime's own folder, and the
			// wizard looks there to make the project's key pair.
			SdkDir = TestEnv.NewTempDir();
			Directory.CreateDirectory(Path.Combine(SdkDir, "Bin"));
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "sn.exe"), Path.Combine(SdkDir, "Bin", "sn.exe"));
			// The C# and Visual Basic project GUIDs, both with their templates folder set to
			// SdkDir.
			foreach (string language in new[] { "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}" })
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\14.0\Projects\" + language))
					key.SetValue("ProjectTemplatesDir", SdkDir);
			// CurrentInstallFolder is where the wizard finds the SDK.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows"))
				key.SetValue("CurrentInstallFolder", SdkDir);
		}

		/// <summary>Runs the stand-in with the robot answering the dialogs; returns what it printed.</summary>
		static string RunVisualStudio(UiRobot robot, int exitCode, params string[] args)
		{
			var output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				robot.Run(() => Assert.Equal(exitCode, TestEnv.RunVisualStudio(args)));
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		/// <summary>The user picks a language on the wizard's first page, then clicks Next and Finish.</summary>
		internal static UiRobot Finish(Func<OBDELIXWizUI, RadioButton> language)
		{
			return new UiRobot().On<OBDELIXWizUI>(ui =>
			{
				// The language must be picked before Next leaves the first page.
				language(ui).PerformClick();
				UiRobot.Click(ui, "Next >");
				UiRobot.Click(ui, "Finish");
			});
		}

		static int LastLanguage()
		{
			// The wizard keeps the chosen language here: 0 after C#, 1 after Visual Basic. The
			// cast throws if the key or value is missing.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ObroVik\User Settings\ObroVik for Internet Explorer and .NET"))
				return (int)key.GetValue("LastLanguage");
		}

		static void AssertWritten(string dir, params string[] files)
		{
			foreach (string file in files)
			{
				string path = Path.Combine(dir, file);
				Assert.True(File.Exists(path), file);
				// Icons and DLLs are binary and are skipped. Every other file must have no $Word$
				// template token left.
				if (!file.EndsWith(".ico") && !file.EndsWith(".dll"))
					Assert.DoesNotMatch(new Regex(@"\$[A-Za-z]+\$"), File.ReadAllText(path));
			}
		}

		[Theory]
		[InlineData("module", "IEModule", "ObroVik.IE.ADXIEModule", "administrator")]
		[InlineData("bar", "IEBarModule", "ObroVik.IE.ADXIEBarModule", "user")]
		[InlineData("toolbar", "IEToolbarModule", "ObroVik.IE.ADXIEToolbarModule", "administrator")]
		public void NewCSharpProjectIsWrittenAndAddedToTheSolution(string kind, string module, string baseClass, string privileges)
		{
			// The space in the name stays in the file and assembly names but is dropped from the
			// root namespace: "My Addon" gives MyAddon.
			string parent = TestEnv.NewTempDir(), dir = Path.Combine(parent, "My Addon");

			string output = RunVisualStudio(Finish(ui => ui.CSharp), 0, "new-project", kind, parent, "My Addon");

			AssertWritten(dir, "My Addon.csproj", module + ".cs", @"Properties/AssemblyInfo.cs", "Icons.resx", "My Addon.snk",
				@"Resources/SampleIcon1.ico", @"Resources/SampleIcon2.ico", @"Loader/adxloader.dll", @"Loader/adxloader64.dll",
				@"Interops/Interop.SHDocVw.dll", @"Interops/Microsoft.mshtml.dll");
			string project = File.ReadAllText(Path.Combine(dir, "My Addon.csproj"));
			Assert.Contains("<RootNamespace>MyAddon</RootNamespace>", project);
			Assert.Contains("<AssemblyName>My Addon</AssemblyName>", project);
			Assert.Contains(@"<HintPath>Interops\Interop.SHDocVw.dll</HintPath>", project);
			Assert.Contains("<AssemblyOriginatorKeyFile>My Addon.snk</AssemblyOriginatorKeyFile>", project);
			Assert.Contains("public class " + module + " : " + baseClass, File.ReadAllText(Path.Combine(dir, module + ".cs")));
			string manifest = File.ReadAllText(Path.Combine(dir, "Loader", "adxloader.dll.manifest"));
			// The assembly name carries the 16-hex-digit token of the project's key.
			Assert.Matches("name=\"My Addon, PublicKeyToken=[0-9a-f]{16}\"", manifest);
			// The loader's privileges depend on the kind: user for a bar, administrator for a
			// module or a toolbar.
			Assert.Contains("privileges=\"" + privileges + "\"", manifest);

			Assert.Contains("\"My Addon.csproj\"", File.ReadAllText(Path.Combine(dir, "My Addon.sln")));
			// At VS 14 the wizard opens the main module from its timer, after Execute has returned.
			Assert.Contains("Opened " + Path.Combine(dir, module + ".cs") + " in the designer", output);
			Assert.Equal(0, LastLanguage());
		}

		[Fact]
		public void NewCSharpBrokerApplicationHasNoLoaderAndNamesItsGuid()
		{
			string parent = TestEnv.NewTempDir(), dir = Path.Combine(parent, "My Addon");

			RunVisualStudio(Finish(ui => ui.CSharp), 0, "new-project", "broker", parent, "My Addon");

			AssertWritten(dir, "My Addon.csproj", "Program.cs", "IEBrokerModule.cs", @"Properties/AssemblyInfo.cs", "App.config");
			Assert.False(Directory.Exists(Path.Combine(dir, "Loader")));
			Assert.False(Directory.Exists(Path.Combine(dir, "Interops")));
			Assert.Contains("<OutputType>WinExe</OutputType>", File.ReadAllText(Path.Combine(dir, "My Addon.csproj")));
			// An uppercase GUID with hyphens: 32 hex digits and 4 hyphens make 36 characters.
			Assert.Matches("<add key=\"BROKER_GUID\" value=\"[0-9A-F-]{36}\"/>", File.ReadAllText(Path.Combine(dir, "App.config")));
			Assert.Contains("\"My Addon.csproj\"", File.ReadAllText(Path.Combine(dir, "My Addon.sln")));
		}

		[Fact]
		public void NewVBBarProjectIsWritten()
		{
			string parent = TestEnv.NewTempDir(), dir = Path.Combine(parent, "My Addon");

			RunVisualStudio(Finish(ui => ui.VB), 0, "new-project", "bar", parent, "My Addon");

			AssertWritten(dir, "My Addon.vbproj", "IEBarModule.vb", @"My Project/AssemblyInfo.vb", @"My Project/Application.myapp",
				@"My Project/Resources.resx", @"My Project/Settings.settings", "Icons.resx", @"Loader/adxloader.dll.manifest");
			Assert.Contains("Inherits ObroVik.IE.ADXIEBarModule", File.ReadAllText(Path.Combine(dir, "IEBarModule.vb")));
			Assert.Contains("<Assembly: ComVisible(True)>", File.ReadAllText(Path.Combine(dir, "My Project", "AssemblyInfo.vb")));
			Assert.Contains("\"My Addon.vbproj\"", File.ReadAllText(Path.Combine(dir, "My Addon.sln")));
			Assert.Equal(1, LastLanguage());
		}

		[Theory]
		[InlineData("module", "ObroVik.IE.ADXIEModule", true)]
		[InlineData("toolbar", "ObroVik.IE.ADXIEToolbar", true)]
		[InlineData("bar", "ObroVik.IE.ADXIEBar", true)]
		[InlineData("advanced-bar", "ObroVik.IE.ADXIEAdvancedBar", true)]
		[InlineData("shared-data", "", false)]
		[InlineData("clicktwice", "ObroVik.Deployment.OBDELIXClickTwiceModule", true)]
		public void ItemIsAddedToANewCSharpProject(string kind, string baseClass, bool designer)
		{
			string parent = TestEnv.NewTempDir(), dir = Path.Combine(parent, "My Addon");

			string output = RunVisualStudio(Finish(ui => ui.CSharp), 0, "new-project", "module", parent, "My Addon", "add-item", kind, "My Addon", "My Item");

			AssertWritten(dir, "My Item.cs");
			// The item name loses its space in the class name. shared-data has no base class and
			// opens in the text editor instead of the designer.
			Assert.Contains("public class MyItem" + (baseClass == "" ? "" : " : " + baseClass), File.ReadAllText(Path.Combine(dir, "My Item.cs")));
			Assert.Contains("namespace MyAddon", File.ReadAllText(Path.Combine(dir, "My Item.cs")));
			Assert.Contains("Opened " + Path.Combine(dir, "My Item.cs") + (designer ? " in the designer" : " in the text editor"), output);
			string project = File.ReadAllText(Path.Combine(dir, "My Addon.csproj"));
			Assert.Contains("<Compile Include=\"My Item.cs\" />", project);
			Assert.Contains("<Reference Include=\"System.Windows.Forms\"", project);
			// A ClickTwice module needs no ObroVik.IE reference.
			if (kind != "clicktwice")
				Assert.Contains("<Reference Include=\"ObroVik.IE\"", project);
		}

		[Fact]
		public void ItemAddsTheReferencesTheProjectLacks()
		{
			string parent = TestEnv.NewTempDir(), dir = Path.Combine(parent, "My Addon"), file = Path.Combine(dir, "My Addon.csproj");
			RunVisualStudio(Finish(ui => ui.CSharp), 0, "new-project", "module", parent, "My Addon");
			// Strips the references an item needs. Singleline lets .*? run across the lines of a
			// Reference element.
			File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "<Reference Include=\"(ObroVik.IE|Interop.SHDocVw.dll|Microsoft.mshtml.dll)\" ?>.*?</Reference>|<Reference Include=\"System.Windows.Forms\" />", "", RegexOptions.Singleline));

			RunVisualStudio(Finish(ui => ui.CSharp), 0, "open", dir, "add-item", "toolbar", "My Addon", "My Toolbar");

			string project = File.ReadAllText(file);
			// Re-added references point at their files. ObroVik.IE is not copied to the output and
			// is not bound to one version.
			Assert.Matches(@"<Reference Include=""ObroVik.IE, [^""]*""><HintPath>[^<]*ObroVik.IE.dll</HintPath><Private>False</Private><SpecificVersion>False</SpecificVersion></Reference>", project);
			Assert.Matches(@"<Reference Include=""Microsoft.MSHTML""><HintPath>[^<]*Interop Assemblies\\Microsoft.MSHTML.dll</HintPath></Reference>", project);
			Assert.Matches(@"<Reference Include=""Interop.SHDocVw""><HintPath>[^<]*Interop Assemblies\\Interop.SHDocVw.dll</HintPath></Reference>", project);
			Assert.Contains("<Reference Include=\"System.Windows.Forms\" />", project);
		}

		[Fact]
		public void ItemIsRefusedForAProjectWithoutTheLoaderManifest()
		{
			string parent = TestEnv.NewTempDir(), dir = Path.Combine(parent, "My Addon");
			RunVisualStudio(Finish(ui => ui.CSharp), 0, "new-project", "module", parent, "My Addon");
			// Without the loader manifest the item is refused with a box and exit code 1, and the
			// project file stays as it was.
			File.Delete(Path.Combine(dir, "Loader", "adxloader.dll.manifest"));
			string before = File.ReadAllText(Path.Combine(dir, "My Addon.csproj"));
			bool warned = false;

			RunVisualStudio(new UiRobot().OnTitle("ObroVik for Internet Explorer", box => { warned = true; UiRobot.Click(box, "OK"); }),
				1, "open", dir, "add-item", "module", "My Addon", "My Item");

			Assert.True(warned);
			Assert.False(File.Exists(Path.Combine(dir, "My Item.cs")));
			Assert.Equal(before, File.ReadAllText(Path.Combine(dir, "My Addon.csproj")));
		}

		[Theory]
		[InlineData("Cancel", "wizardResultCancel")]
		[InlineData("Back", "wizardResultBackOut")]
		public void CancelOrBackOnTheFirstPageWritesNothing(string button, string result)
		{
			string parent = TestEnv.NewTempDir();

			// The Back button is labelled "< Back", and on the first page it backs out of the
			// wizard.
			string output = RunVisualStudio(new UiRobot().On<OBDELIXWizUI>(ui => UiRobot.Click(ui, button == "Back" ? "< Back" : button)),
				0, "new-project", "module", parent, "My Addon");

			Assert.Contains("The wizard returned " + result + ".", output);
			// Nothing at all may be left in the parent folder.
			Assert.Empty(Directory.GetFileSystemEntries(parent));
		}
	}
}
