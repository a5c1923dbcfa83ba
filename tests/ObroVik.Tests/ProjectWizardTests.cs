using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.Win32;
using ObroVik.IE.Wizard;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// J11 and J12: the new-project and add-item wizards run through ADXIEWizard.Execute as a .vsz
	/// file starts them, with their dialogs answered the way a user clicks them.
	/// </summary>
	public class ProjectWizardTests
	{
		const string NewProject = "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}";
		const string AddItem = "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}";
		static readonly string SdkDir;

		static ProjectWizardTests()
		{
			// The machine registry of this process: the languages this IDE offers and the
			// Windows SDK whose Bin\sn.exe (here Mono's) makes key pairs.
			if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestEnv.NewTempDir());
			SdkDir = TestEnv.NewTempDir();
			Directory.CreateDirectory(Path.Combine(SdkDir, "Bin"));
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "sn.exe"), Path.Combine(SdkDir, "Bin", "sn.exe"));
			foreach (string language in new[] { "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}" })
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\10.0\Projects\" + language))
					key.SetValue("ProjectTemplatesDir", SdkDir);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows"))
				key.SetValue("CurrentInstallFolder", SdkDir);
		}

		/// <summary>
		/// Clicks through the first dialog of type T (with the given caption) once it shows; closes
		/// it if it is still open 20 seconds later, so that a broken dialog fails the test instead
		/// of hanging it. Dispose the timer when the wizard returns.
		/// </summary>
		static Timer Answer<T>(Action<T> clicks, string caption = null) where T : Form
		{
			var timer = new Timer { Interval = 50 };
			DateTime clicked = DateTime.MaxValue;
			timer.Tick += (s, e) =>
			{
				T ui = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (caption == null || f.Text == caption));
				if (ui == null) return;
				if (clicked == DateTime.MaxValue)
				{
					clicked = DateTime.Now;
					clicks(ui);
				}
				else if (DateTime.Now - clicked > TimeSpan.FromSeconds(20))
					ui.Close();
			};
			timer.Start();
			return timer;
		}

		static void Click(Form form, string button)
		{
			((Button)form.Controls.Find(button, true)[0]).PerformClick();
		}

		static wizardResult Run(FakeIde ide, string wizard, string location, Action<OBDELIXWizUI> clicks)
		{
			using (Answer(clicks))
				return ide.Execute(
					new object[] { NewProject, "My Addon", location, "", false, "", false },
					new object[] { "WIZARD_NAME = " + wizard, "", "WIZARD_UI = TRUE" });
		}

		static void Finish(OBDELIXWizUI ui, RadioButton language)
		{
			language.PerformClick();
			Click(ui, "btnNext");
			Click(ui, "btnFinish");
		}

		static int LastLanguage()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ObroVik\User Settings\ObroVik for Internet Explorer and .NET"))
				return (int)key.GetValue("LastLanguage");
		}

		static void AssertWritten(string dir, params string[] files)
		{
			foreach (string file in files)
			{
				string path = Path.Combine(dir, file);
				Assert.True(File.Exists(path), file);
				if (!file.EndsWith(".ico") && !file.EndsWith(".dll"))
					Assert.DoesNotMatch(new Regex(@"\$[A-Za-z]+\$"), File.ReadAllText(path));
			}
		}

		[Theory]
		[InlineData("ADXIEMODULEWIZ", "IEModule", "ObroVik.IE.ADXIEModule", "administrator")]
		[InlineData("ADXIEBARWIZ", "IEBarModule", "ObroVik.IE.ADXIEBarModule", "user")]
		[InlineData("ADXIETOOLBARWIZ", "IEToolbarModule", "ObroVik.IE.ADXIEToolbarModule", "administrator")]
		public void NewCSharpProjectIsWrittenAndAddedToTheSolution(string wizard, string module, string baseClass, string privileges)
		{
			string dir = Path.Combine(TestEnv.NewTempDir(), "My Addon");
			var ide = new FakeIde("10.0");

			Assert.Equal(wizardResult.wizardResultSuccess, Run(ide, wizard, dir, ui => Finish(ui, ui.CSharp)));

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
			Assert.Matches("name=\"My Addon, PublicKeyToken=[0-9a-f]{16}\"", manifest);
			Assert.Contains("privileges=\"" + privileges + "\"", manifest);

			Assert.Equal(Path.Combine(dir, "My Addon.csproj"), ide.Projects.Single().FileName);
			Assert.Contains("\"My Addon.csproj\"", File.ReadAllText(Path.Combine(dir, "My Addon.sln")));
			Assert.Equal(new[] { module + ".cs|" + EnvDTE.Constants.vsViewKindDesigner }, ide.Opened);
			Assert.Equal(0, LastLanguage());
		}

		[Fact]
		public void NewCSharpBrokerApplicationHasNoLoaderAndNamesItsGuid()
		{
			string dir = Path.Combine(TestEnv.NewTempDir(), "My Addon");
			var ide = new FakeIde("10.0");

			Assert.Equal(wizardResult.wizardResultSuccess, Run(ide, "ADXIEBROKERAPPWIZ", dir, ui => Finish(ui, ui.CSharp)));

			AssertWritten(dir, "My Addon.csproj", "Program.cs", "IEBrokerModule.cs", @"Properties/AssemblyInfo.cs", "App.config");
			Assert.False(Directory.Exists(Path.Combine(dir, "Loader")));
			Assert.False(Directory.Exists(Path.Combine(dir, "Interops")));
			Assert.Contains("<OutputType>WinExe</OutputType>", File.ReadAllText(Path.Combine(dir, "My Addon.csproj")));
			Assert.Matches("<add key=\"BROKER_GUID\" value=\"[0-9A-F-]{36}\"/>", File.ReadAllText(Path.Combine(dir, "App.config")));
			Assert.Equal("My Addon", ide.Projects.Single().Name);
		}

		[Fact]
		public void NewVBBarProjectIsWritten()
		{
			string dir = Path.Combine(TestEnv.NewTempDir(), "My Addon");
			var ide = new FakeIde("10.0");

			Assert.Equal(wizardResult.wizardResultSuccess, Run(ide, "ADXIEBARWIZ", dir, ui => Finish(ui, ui.VB)));

			AssertWritten(dir, "My Addon.vbproj", "IEBarModule.vb", @"My Project/AssemblyInfo.vb", @"My Project/Application.myapp",
				@"My Project/Resources.resx", @"My Project/Settings.settings", "Icons.resx", @"Loader/adxloader.dll.manifest");
			Assert.Contains("Inherits ObroVik.IE.ADXIEBarModule", File.ReadAllText(Path.Combine(dir, "IEBarModule.vb")));
			Assert.Contains("<Assembly: ComVisible(True)>", File.ReadAllText(Path.Combine(dir, "My Project", "AssemblyInfo.vb")));
			Assert.Equal(Path.Combine(dir, "My Addon.vbproj"), ide.Projects.Single().FileName);
			Assert.Equal(1, LastLanguage());
		}

		static wizardResult Add(FakeIde ide, string wizard, string itemName)
		{
			FakeProject project = ide.Projects.Single();
			return ide.Execute(
				new object[] { AddItem, project.Name, project.Items, Path.GetDirectoryName(project.FileName), itemName, "", false },
				new object[] { "WIZARD_NAME = " + wizard, "WIZARD_UI = TRUE" });
		}

		[Theory]
		[InlineData("IEMODULEWIZ", "ObroVik.IE.ADXIEModule", true)]
		[InlineData("IETOOLBARWIZ", "ObroVik.IE.ADXIEToolbar", true)]
		[InlineData("IEBARWIZ", "ObroVik.IE.ADXIEBar", true)]
		[InlineData("IEADVANCEDBARWIZ", "ObroVik.IE.ADXIEAdvancedBar", true)]
		[InlineData("IESHAREDMEMORYWIZ", "", false)]
		[InlineData("IECLICKTWICEMODULEWIZ", "ObroVik.Deployment.OBDELIXClickTwiceModule", true)]
		public void ItemIsAddedToANewCSharpProject(string wizard, string baseClass, bool designer)
		{
			string dir = Path.Combine(TestEnv.NewTempDir(), "My Addon");
			var ide = new FakeIde("10.0");
			Run(ide, "ADXIEMODULEWIZ", dir, ui => Finish(ui, ui.CSharp));
			ide.Opened.Clear();

			Assert.Equal(wizardResult.wizardResultSuccess, Add(ide, wizard, "My Item.cs"));

			AssertWritten(dir, "My Item.cs");
			Assert.Contains("public class MyItem" + (baseClass == "" ? "" : " : " + baseClass), File.ReadAllText(Path.Combine(dir, "My Item.cs")));
			Assert.Contains("namespace MyAddon", File.ReadAllText(Path.Combine(dir, "My Item.cs")));
			Assert.Equal(new[] { "My Item.cs|" + (designer ? EnvDTE.Constants.vsViewKindDesigner : EnvDTE.Constants.vsViewKindTextView) }, ide.Opened);
			string project = File.ReadAllText(Path.Combine(dir, "My Addon.csproj"));
			Assert.Contains("<Compile Include=\"My Item.cs\" />", project);
			Assert.Contains("<Reference Include=\"System.Windows.Forms\">", project);
			if (wizard != "IECLICKTWICEMODULEWIZ")
				Assert.Contains("<Reference Include=\"Microsoft.MSHTML\">", project);
		}

		[Fact]
		public void ItemIsRefusedForAProjectWithoutTheLoaderManifest()
		{
			string dir = Path.Combine(TestEnv.NewTempDir(), "My Addon");
			var ide = new FakeIde("10.0");
			Run(ide, "ADXIEMODULEWIZ", dir, ui => Finish(ui, ui.CSharp));
			File.Delete(Path.Combine(dir, "Loader", "adxloader.dll.manifest"));
			string before = File.ReadAllText(Path.Combine(dir, "My Addon.csproj"));
			bool warned = false;

			using (Answer<Form>(box => { warned = true; box.Close(); }, "ObroVik for Internet Explorer"))
				Assert.Equal(wizardResult.wizardResultFailure, Add(ide, "IEMODULEWIZ", "My Item.cs"));

			Assert.True(warned);
			Assert.False(File.Exists(Path.Combine(dir, "My Item.cs")));
			Assert.Equal(before, File.ReadAllText(Path.Combine(dir, "My Addon.csproj")));
		}

		[Theory]
		[InlineData("btnCancel", wizardResult.wizardResultCancel)]
		[InlineData("btnBack", wizardResult.wizardResultBackOut)]
		public void CancelOrBackOnTheFirstPageWritesNothing(string button, wizardResult expected)
		{
			string dir = Path.Combine(TestEnv.NewTempDir(), "My Addon");
			var ide = new FakeIde("10.0");

			Assert.Equal(expected, Run(ide, "ADXIEMODULEWIZ", dir, ui => Click(ui, button)));

			Assert.False(Directory.Exists(dir));
			Assert.Empty(ide.Projects);
			Assert.Equal(string.Empty, ide.SolutionFile);
		}
	}
}
