using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.CSharp;
using ObroVik.SetupWizard;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The package's Create Setup command calls SetupWizardForm.CreateSetupProject for an
	/// add-in project; the user goes through the wizard's pages and a setup project of the chosen
	/// kind is written and added to the solution.
	/// </summary>
	public class SetupWizardTests
	{
		/// <summary>
		/// Project GUID that MakeAddin writes into the add-in's csproj; the MSI test expects it
		/// back as the setup's OutputProjectGuid.
		/// </summary>
		private const string Guid = "{3F2504E0-4F89-11D3-9A0C-0305E82C3301}";
		/// <summary>
		/// Folder of Mono's file registry that PrepareRegistry filled; the field exists so its
		/// initializer runs the registration.
		/// </summary>
		private static readonly string registryDir = PrepareRegistry();

		/// <summary>
		/// Visual Studio 14.0 with its setup project package, InstallShield 2015 and WiX 3.10 registered,
		/// written through the registry API into Mono's file registry (in a folder of the tests' own
		/// unless MONO_REGISTRY_PATH already names one).
		/// </summary>
		private static string PrepareRegistry()
		{
			// An existing MONO_REGISTRY_PATH is kept, so the values below join that registry
			// instead of a new one.
			string dir = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			if (string.IsNullOrEmpty(dir))
			{
				dir = TestEnv.NewTempDir();
				// Set for this process before the first Registry call below, so SetValue writes
				// into this folder.
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
			}
			string package = Path.Combine(TestEnv.NewTempDir(), "package.dll");
			// An empty file, so the InprocServer32 and CodeBase values name a path that exists on
			// disk.
			File.WriteAllBytes(package, new byte[0]);
			string vs = @"SOFTWARE\Microsoft\VisualStudio\14.0\";
			// CreateSubKey in SetValue opens or creates each key, so two values under one key
			// simply accumulate; the ProductVersion values 22.0.0 and 3.10.0 are the ones read for
			// InstallShield and WiX.
			SetValue(vs + @"Projects\{54435603-DBB4-11D2-8724-00A0C9A8B90C}", "Package", "{B66E6B0C-6C0A-4C8E-B3C3-2E2C0D3E5A11}");
			SetValue(vs + @"Packages\{AE39794B-B2C0-4242-B922-A14BD0BD41C1}", "InprocServer32", package);
			SetValue(vs + @"Packages\{AE39794B-B2C0-4242-B922-A14BD0BD41C1}", "ProductName", "InstallShield 2015");
			SetValue(vs + @"Packages\{AE39794B-B2C0-4242-B922-A14BD0BD41C1}", "ProductVersion", "22.0.0");
			SetValue(vs + @"Packages\{E0EE8E7D-F498-459E-9E90-2B3D73124AD5}", "CodeBase", package);
			SetValue(vs + @"Packages\{E0EE8E7D-F498-459E-9E90-2B3D73124AD5}", "ProductVersion", "3.10.0");
			return dir;
		}

		private static void SetValue(string key, string name, string value)
		{
			// Keys go under LocalMachine; the using disposes the key after each single value is
			// set.
			using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key))
				k.SetValue(name, value);
		}

		/// <summary>
		/// A solution with an IE add-in project like the new-project wizard makes, built when asked
		/// (bin\\Debug\\ContosoBar.dll); returns the .sln path.
		/// </summary>
		private static string MakeAddin(bool build)
		{
			// MakeSolution writes an SDK-style csproj for ContosoBar; the file is replaced below
			// with the add-in's own project.
			string sln = TestEnv.MakeSolution(TestEnv.NewTempDir(), "ContosoBar");
			string dir = Path.Combine(Path.GetDirectoryName(sln), "ContosoBar");
			Directory.CreateDirectory(Path.Combine(dir, "Loader"));
			Directory.CreateDirectory(Path.Combine(dir, "Interops"));
			// Old-style project with the fixed Guid, target v4.0, output bin\Debug\ and references
			// to ObroVik.IE and Interop.SHDocVw (hinted under Interops), which the MSI test
			// expects the refresh to add as dependencies.
			File.WriteAllText(Path.Combine(dir, "ContosoBar.csproj"),
				"<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
				"  <PropertyGroup><ProjectGuid>" + Guid + "</ProjectGuid><TargetFrameworkVersion>v4.0</TargetFrameworkVersion><OutputPath>bin\\Debug\\</OutputPath></PropertyGroup>\n" +
				"  <ItemGroup><Reference Include=\"ObroVik.IE\" /><Reference Include=\"System\" />\n" +
				"    <Reference Include=\"Interop.SHDocVw\"><HintPath>Interops\\Interop.SHDocVw.dll</HintPath><EmbedInteropTypes>False</EmbedInteropTypes></Reference></ItemGroup>\n" +
				"</Project>\n");
			// Zero-filled 16-byte files; only their presence and names under Loader matter to the
			// tests.
			File.WriteAllBytes(Path.Combine(dir, "Loader", "adxloader.dll"), new byte[16]);
			File.WriteAllBytes(Path.Combine(dir, "Loader", "adxloader64.dll"), new byte[16]);
			// privileges="user" is what makes the MSI test expect a default location under
			// LocalAppDataFolder.
			File.WriteAllText(Path.Combine(dir, "Loader", "adxloader.dll.manifest"),
				"<?xml version=\"1.0\"?>\n<configuration><assemblyIdentity name=\"ContosoBar\" /><loaderSettings privileges=\"user\" /></configuration>\n");
			File.WriteAllBytes(Path.Combine(dir, "Interops", "Interop.SHDocVw.dll"), new byte[16]);
			if (build)
			{
				Directory.CreateDirectory(Path.Combine(dir, "bin", "Debug"));
				// Compiled with CodeDom so bin\Debug\ContosoBar.dll exists; without it the wizard
				// refuses, as UnbuiltProjectIsRefused shows.
				var options = new CompilerParameters { OutputAssembly = Path.Combine(dir, "bin", "Debug", "ContosoBar.dll") };
				CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options,
					"[assembly: System.Reflection.AssemblyTitle(\"Contoso Bar\")]\n" +
					"[assembly: System.Reflection.AssemblyDescription(\"Search bar for Contoso\")]\n" +
					"[assembly: System.Reflection.AssemblyCompany(\"Contoso Ltd\")]\n" +
					"[assembly: System.Reflection.AssemblyProduct(\"Contoso Search Bar\")]\n" +
					"[assembly: System.Reflection.AssemblyVersion(\"2.1.7.0\")]\n" +
					"namespace ContosoBar { public class IEBarModule { } }\n");
				// Compiler output joined line by line becomes the failure message.
				Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
			}
			return sln;
		}

		/// <summary>
		/// Runs the stand-in's setup command on the add-in, the user choosing the installer on the
		/// first page and going on to Finish (checking a language on the WiX one), then Save All.
		/// </summary>
		private static void RunWizard(string sln, string installer, string language = null)
		{
			// First page: the second argument is a check that the chosen installer's radio button
			// is enabled, then the button is clicked and Next pressed.
			UiRobot robot = new UiRobot().On<SetupWizardForm>(form =>
			{
				UiRobot.All<RadioButton>(form).First(r => r.Text == installer).PerformClick();
				UiRobot.Click(form, "Next >");
			}, form => UiRobot.All<RadioButton>(form).First(r => r.Text == installer).Enabled);
			// With a language, as in the WiX test, there is one more page to pass with Next before
			// the last one.
			if (language != null)
				robot.On<SetupWizardForm>(form => UiRobot.Click(form, "Next >"));
			robot.On<SetupWizardForm>(form =>
			{
				if (language != null)
				{
					CheckedListBox list = UiRobot.All<CheckedListBox>(form).First();
					// The item text must equal the culture's English name; IndexOf gives -1
					// otherwise and SetItemChecked throws.
					list.SetItemChecked(list.Items.IndexOf(language), true);
				}
				UiRobot.Click(form, "Finish");
			}, form => UiRobot.All<Button>(form).Any(b => b.Text == "Finish"))
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "setup", "ContosoBar", "save")));
		}

		/// <summary>Whether the solution file lists the setup project.</summary>
		private static bool InSolution(string sln, string setup)
		{
			// A plain substring test over the whole solution text.
			return File.ReadAllText(sln).Contains(SolutionPath(sln, setup));
		}

		private static string SolutionPath(string sln, string setup)
		{
			// The setup path must lie under the solution's folder: /t/ContosoBar.sln and
			// /t/ContosoBar/ContosoBarSetup/2.1.7/ContosoBarSetup(2.1.7).vdproj give
			// ContosoBar\ContosoBarSetup\2.1.7\ContosoBarSetup(2.1.7).vdproj.
			return setup.Substring(Path.GetDirectoryName(sln).Length + 1).Replace('/', '\\');
		}

		private static void AssertFilled(string file)
		{
			string text = File.ReadAllText(file);
			// Any $Word$ token left from a template fails the test, and the message names the
			// first one found, e.g. $ProductName$.
			Assert.True(!Regex.IsMatch(text, @"\$[A-Za-z_0-9]+\$"), "placeholder left in " + file + ": " + Regex.Match(text, @"\$[A-Za-z_0-9]+\$").Value);
		}

		[Fact]
		public void MsiSetupProjectHoldsTheAddinAndItsDependencies()
		{
			string sln = MakeAddin(true);
			string dir = Path.Combine(Path.GetDirectoryName(sln), "ContosoBar");

			RunWizard(sln, "Visual Studio Installer (MSI)");

			// Folder and file names come from the project name plus "Setup" and the three-part
			// assembly version.
			string setup = Path.Combine(dir, "ContosoBarSetup", "2.1.7", "ContosoBarSetup(2.1.7).vdproj");
			Assert.True(File.Exists(setup), setup);
			AssertFilled(setup);
			string text = File.ReadAllText(setup);
			Assert.Contains("\"ProductName\" = \"8:Contoso Search Bar\"", text);
			Assert.Contains("\"ProductVersion\" = \"8:2.1.7\"", text);
			Assert.Contains("\"Manufacturer\" = \"8:Contoso Ltd\"", text);
			Assert.Contains("\"OutputProjectGuid\" = \"8:" + Guid + "\"", text);
			Assert.Contains("ContosoBar.dll", text);
			// The refresh adds the product's and the interop assemblies the add-in references, and
			// a per-user loader (privileges="user") installs under the user's application data.
			Assert.Contains("\"AssemblyAsmDisplayName\" = \"8:ObroVik.IE\"", text);
			Assert.Contains("\"Name\" = \"8:Interop.SHDocVw.dll\"", text);
			// The backslash is doubled in the vdproj text and doubled again by C# escaping.
			Assert.Contains("\"DefaultLocation\" = \"8:[LocalAppDataFolder][Manufacturer]\\\\[ProductName]\"", text);
			Assert.True(InSolution(sln, setup), SolutionPath(sln, setup));
		}

		[Fact]
		public void InstallShieldSetupProjectHoldsTheAddinOutput()
		{
			string sln = MakeAddin(true);
			string dir = Path.Combine(Path.GetDirectoryName(sln), "ContosoBar");

			RunWizard(sln, "InstallShield");

			// InstallShield setups are English only: the culture is fixed and names the outputs.
			string setup = Path.Combine(dir, "ContosoBarSetup", "1033", "2.1.7", "ContosoBarSetup(1033)(2.1.7).isproj");
			// The .ism sits next to the .isproj under the same name.
			string ism = Path.ChangeExtension(setup, ".ism");
			Assert.True(File.Exists(setup), setup);
			AssertFilled(setup);
			AssertFilled(ism);
			Assert.Contains("<Name>ContosoBar</Name>", File.ReadAllText(setup));
			string text = File.ReadAllText(ism);
			Assert.Contains("<td>ProductName</td><td>Contoso Search Bar</td>", text);
			// The primary output path is the full bin\Debug folder of the add-in project.
			Assert.Contains("<td>PATH_TO_PRIMARY_OUTPUT</td><td>" + Path.Combine(dir, "bin", "Debug") + "</td>", text);
			// The angle brackets appear XML-escaped inside the .ism table.
			Assert.Contains("&lt;ContosoBar&gt;|Built", text);
			Assert.Contains("<td>adxloader.dll</td>", text);
			Assert.True(InSolution(sln, setup), SolutionPath(sln, setup));
		}

		[Fact]
		public void WixSetupProjectReferencesTheAddinProject()
		{
			// The add-in is a C# module made by the stand-in's new-project command and built with xbuild.
			string dir = Path.Combine(TestEnv.NewTempDir(), "ContosoBar");
			string sln = Path.Combine(dir, "ContosoBar.sln");
			ProjectWizardTests.Finish(ui => ui.CSharp).Run(() => Assert.Equal(0,
				TestEnv.RunVisualStudio("new-project", "module", Path.GetDirectoryName(dir), "ContosoBar")));
			string output;
			// xbuild is located relative to mscorlib's folder in the Mono installation.
			string xbuild = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "..", "xbuild", "14.0", "bin", "xbuild.exe");
			Assert.True(TestEnv.RunProgram(xbuild, null, out output, sln) == 0, output);
			// The generated project's GUID, expected below as the ProjectReference's Project and,
			// in lower case, as the Product Id.
			string guid = Regex.Match(File.ReadAllText(Path.Combine(dir, "ContosoBar.csproj")), "<ProjectGuid>(.*)</ProjectGuid>").Groups[1].Value;

			// A second language on the last page makes a multi-language setup.
			string french = new System.Globalization.CultureInfo(1036).EnglishName;
			RunWizard(sln, "Windows Installer XML (WiX)", french);

			string folder = Path.Combine(dir, "ContosoBarSetup", "1.0.0");
			string setup = Path.Combine(folder, "ContosoBarSetup(1.0.0).wixproj");
			Assert.True(File.Exists(setup), setup);
			AssertFilled(setup);
			AssertFilled(Path.Combine(folder, "Product.wxs"));
			string project = File.ReadAllText(setup);
			Assert.Contains("<Project>" + guid + "</Project>", project);
			Assert.Contains("<ProjectReference Include=\"..\\..\\ContosoBar.csproj\"", project);
			Assert.Contains("<OutputName>ContosoBarSetup(1.0.0)</OutputName>", project);
			string product = File.ReadAllText(Path.Combine(folder, "Product.wxs"));
			Assert.Contains("Name=\"ContosoBar\"", product);
			Assert.Contains("Version=\"1.0.0\"", product);
			// The package hands on the project's target framework (v4.0) for the setup's launch condition.
			Assert.Contains("NETFRAMEWORK40FULL OR NETFRAMEWORK40CLIENT", product);
			Assert.Contains("<Product Id=\"" + guid.ToLowerInvariant() + "\"", product);
			Assert.Contains("$(var.ContosoBar.ProjectDir)Loader\\adxloader.dll", product);
			Assert.Contains("Languages=\"1036,3072,0\"", product);
			Assert.Contains("Culture=\"fr-FR\"", File.ReadAllText(Path.Combine(folder, "StandardUI_fr-FR.wxl")));
			Assert.Contains("<EmbeddedResource Include=\"StandardUI_fr-FR.wxl\" />", project);
			Assert.True(File.Exists(Path.Combine(folder, "StandardUI_neutral.wxl")));
			Assert.True(File.Exists(Path.Combine(folder, "StandardUI.wxs")));
			Assert.True(File.Exists(Path.Combine(folder, "XSLT", "_ContosoBar.xml")));
			Assert.True(File.Exists(Path.Combine(folder, "Resources", "WiXDefBannerBitmap.bmp")));
			Assert.True(File.Exists(Path.Combine(folder, "Resources", "vdwtool.exe")));
			Assert.True(InSolution(sln, setup), SolutionPath(sln, setup));

			// The solution with the setup project in it still loads, and the add-in builds again.
			File.Delete(Path.Combine(dir, "bin", "Debug", "ContosoBar.dll"));
			// The exit code is not asserted here; the output and the rebuilt DLL are checked
			// instead.
			TestEnv.RunProgram(xbuild, null, out output, sln);
			// Guards against xbuild rejecting the setup project entry that the solution now holds.
			Assert.DoesNotContain("is unrecognized", output);
			Assert.True(File.Exists(Path.Combine(dir, "bin", "Debug", "ContosoBar.dll")), output);
		}

		[Fact]
		public void UnbuiltProjectIsRefused()
		{
			string sln = MakeAddin(false);
			string message = null;
			// The handler catches the message box by its title, records all its labels joined with
			// "|" and closes it with OK.
			new UiRobot()
				.OnTitle("ObroVik for Internet Explorer and .NET", box =>
				{
					message = string.Join("|", UiRobot.All<Label>(box).Select(l => l.Text));
					UiRobot.Click(box, "OK");
				})
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "setup", "ContosoBar", "save")));

			Assert.Contains("The project is not built.", message);
			// A refused setup leaves neither a setup folder nor any change to the solution file.
			Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(sln), "ContosoBar", "ContosoBarSetup")));
			Assert.DoesNotContain("Setup", File.ReadAllText(sln));
		}
	}
}
