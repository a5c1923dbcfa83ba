using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The publish dialog as the package's Publish command opens it in the Visual Studio
	/// stand-in: an MSI made here with wixl, its data on screen, the options saved on close and
	/// loaded on the next open, the Preferences dialog.
	/// </summary>
	public class PublishDialogTests
	{
		/// <summary>
		/// Both GUIDs are written into the MSI and read back by the dialog. The component GUID
		/// belongs to the component holding MyAddon.dll.
		/// </summary>
		internal const string ProductCode = "{6F1C2B0A-3E4D-4C5B-9A8F-1D2E3F4A5B6C}";
		internal const string ComponentGuid = "{11111111-2222-4333-8444-555555555555}";

		[Fact]
		public void OpensTheLastMsiAndShowsItsData()
		{
			string sln, projectDir, msi = MakeProject(out sln, out projectDir);
			Directory.CreateDirectory(Path.Combine(projectDir, "Loader"));
			// The loader manifest says privileges="user", and the dialog reads it to decide on
			// elevation.
			File.WriteAllText(Path.Combine(projectDir, "Loader", "adxloader.dll.manifest"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><loaderSettings privileges=\"user\" /></configuration>\n");
			new UiRobot()
				.On<WebPublicationForm>(form =>
				{
					Assert.Equal("Publish - MyAddon", form.Text);
					// The downloader asks for no elevation: the loader runs with the user's privileges.
					Assert.False((bool)form.GetType().GetField("elevation", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
					Assert.Equal("Test Addon", Text(form, "msiProductNameText"));
					Assert.Equal(ProductCode, Text(form, "msiProductCodeText"));
					Assert.Equal("1.2.3", Text(form, "msiVersionText"));
					Assert.Equal("Test Maker", Text(form, "msiProductAuthorText"));
					Assert.Equal("1033", Text(form, "msiProductLanguagesText"));
					// The component that holds the primary output, found through the File table.
					Assert.Equal(ComponentGuid, Field(form, "componentId"));
					Assert.Equal("Cancel", Field(form, "cancelText"));
					// No options yet: the default location is the Publish folder under the project.
					Assert.Equal(@".\Publish\", Text(form, "msiPublishingLocationText"));
					form.Close();
				}, MsiRead)
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "publish", "MyAddon")));
		}

		[Fact]
		public void OptionsSavedOnCloseLoadOnTheNextOpen()
		{
			string sln, projectDir, msi = MakeProject(out sln, out projectDir);
			// Handlers follow the order in which the dialogs appear, and MsiRead makes the first
			// wait until the MSI has been read.
			new UiRobot()
				.On<WebPublicationForm>(form =>
				{
					SetText(form, "msiPublishingLocationText", @"\\server\share\addon");
					SetText(form, "msiUrlText", "http://example.test/addon/");
					SetText(form, "msiCertFileText", Path.Combine(projectDir, "key.pfx"));
					SetText(form, "msiTimestampText", "http://timestamp.test/");
					// This button opens the Preferences dialog, and the next handler fills it in.
					UiRobot.Named<Button>(form, "msiPreferencesButton").PerformClick();
				}, MsiRead)
				.On<PreferencesForm>(preferences =>
				{
					preferences.ChkSilentInstall.Checked = true;
					preferences.WebPageTbx.Text = "http://example.test/help";
					preferences.FTPUserNameTbx.Text = "publisher";
					preferences.FTPPasswordTbx.Text = "secret";
					preferences.AcceptButton.PerformClick();
				})
				.On<WebPublicationForm>(form => form.Close())
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "publish", "MyAddon")));
			// The FTP password is not written as plain text to the .publish file, yet it comes
			// back on the next open.
			Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(projectDir, "MyAddon.publish")));

			string[] shown = null;
			new UiRobot()
				.On<WebPublicationForm>(form =>
				{
					Assert.Equal(@"\\server\share\addon", Text(form, "msiPublishingLocationText"));
					Assert.Equal("http://example.test/addon/", Text(form, "msiUrlText"));
					Assert.Equal(Path.Combine(projectDir, "key.pfx"), Text(form, "msiCertFileText"));
					Assert.Equal("http://timestamp.test/", Text(form, "msiTimestampText"));
					UiRobot.Named<Button>(form, "msiPreferencesButton").PerformClick();
				}, MsiRead)
				.On<PreferencesForm>(preferences =>
				{
					shown = new[] { preferences.ChkSilentInstall.Checked.ToString(), preferences.WebPageTbx.Text, preferences.FTPUserNameTbx.Text, preferences.FTPPasswordTbx.Text };
					// Cancel is clicked, so reading the preferences changes nothing.
					preferences.CancelButton.PerformClick();
				})
				.On<WebPublicationForm>(form => form.Close())
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "publish", "MyAddon")));
			Assert.Equal(new[] { "True", "http://example.test/help", "publisher", "secret" }, shown);
		}

		[Fact]
		public void EditEntryKeepsTheRealEditionAndAnotherChoiceTakesItsPlace()
		{
			string sln, projectDir, msi = MakeProject(out sln, out projectDir);
			// Public is a supported edition, but no edition is chosen.
			File.WriteAllText(Path.Combine(projectDir, "MyAddon.publish"), "<publishConfiguration version=\"1.0\" lastOpenedMSI=\"" + msi
				+ "\"><application version=\"1.2.3\" language=\"1033\"><preferences supportedEditions=\"Public\" /></application></publishConfiguration>");
			string shown = null;
			// Picking "<Edit...>" opens the editions dialog. After it closes, the combo shows the
			// real edition, Public, not the "<Edit...>" entry.
			new UiRobot()
				.On<WebPublicationForm>(form => UiRobot.Pick(UiRobot.Named<ComboBox>(form, "msiEditionCmb"), "<Edit...>"), MsiRead)
				.On<EditEditionsForm>(editions => UiRobot.Click(editions, "Close"))
				.On<WebPublicationForm>(form =>
				{
					shown = Text(form, "msiEditionCmb");
					// Another edition then takes the place of the one before it among the supported editions.
					UiRobot.Pick(UiRobot.Named<ComboBox>(form, "msiEditionCmb"), "Test");
					form.Close();
				})
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "publish", "MyAddon")));

			Assert.Equal("Public", shown);
			var options = new System.Xml.XmlDocument();
			options.Load(Path.Combine(projectDir, "MyAddon.publish"));
			// Test is now both the chosen edition and the only supported one, in Public's place.
			Assert.Equal("Test", ((System.Xml.XmlElement)options.SelectSingleNode("//application")).GetAttribute("edition"));
			Assert.Equal("Test", ((System.Xml.XmlElement)options.SelectSingleNode("//*[@supportedEditions]")).GetAttribute("supportedEditions"));
		}

		/// <summary>The dialog has read its MSI.</summary>
		internal static bool MsiRead(WebPublicationForm form)
		{
			// The version box stays empty until the MSI has been read.
			return Text(form, "msiVersionText").Length > 0;
		}

		/// <summary>
		/// A solution with the project MyAddon and its installer Setup\MyAddon.msi (version 1.2.3),
		/// named in MyAddon.publish as the last opened MSI; returns the MSI's path.
		/// </summary>
		internal static string MakeProject(out string sln, out string projectDir)
		{
			string dir = TestEnv.NewTempDir();
			sln = TestEnv.MakeSolution(dir, "MyAddon");
			projectDir = Path.Combine(dir, "MyAddon");
			string msi = Path.Combine(projectDir, "Setup", "MyAddon.msi");
			MakeMsi(msi, "1.2.3");
			// lastOpenedMSI is the MSI the dialog opens first.
			File.WriteAllText(Path.Combine(projectDir, "MyAddon.publish"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<publishConfiguration version=\"1.0\" lastOpenedMSI=\"" + msi + "\" />\n");
			return msi;
		}

		internal static string Text(Form form, string name)
		{
			return UiRobot.Named<Control>(form, name).Text;
		}

		internal static void SetText(Form form, string name, string text)
		{
			UiRobot.Named<Control>(form, name).Text = text;
		}

		static string Field(object form, string name)
		{
			return (string)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		/// <summary>An installer for MyAddon.dll made with wixl, with the Cancel button of a progress dialog added.</summary>
		internal static void MakeMsi(string path, string version)
		{
			string dir = Path.GetDirectoryName(path);
			Directory.CreateDirectory(dir);
			// The content does not matter, because the MSI only needs a file to pack.
			File.WriteAllText(Path.Combine(dir, "MyAddon.dll"), "add-in");
			// The readme component comes first, so the primary output's component has to be found
			// through the File table, not by taking the first component.
			File.WriteAllText(Path.Combine(dir, "setup.wxs"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
				"<Wix xmlns=\"http://schemas.microsoft.com/wix/2006/wi\">\n" +
				"  <Product Id=\"" + ProductCode + "\" Name=\"Test Addon\" Language=\"1033\" Version=\"" + version + "\" Manufacturer=\"Test Maker\" UpgradeCode=\"{0A1B2C3D-4E5F-4061-8293-A4B5C6D7E8F9}\">\n" +
				"    <Package InstallerVersion=\"200\" Compressed=\"yes\" Comments=\"A test add-on\" />\n" +
				"    <Media Id=\"1\" Cabinet=\"product.cab\" EmbedCab=\"yes\" />\n" +
				"    <Directory Id=\"TARGETDIR\" Name=\"SourceDir\"><Directory Id=\"ProgramFilesFolder\"><Directory Id=\"INSTALLDIR\" Name=\"TestAddon\">\n" +
				"      <Component Id=\"Other\" Guid=\"{22222222-3333-4444-8555-666666666666}\"><File Id=\"Readme\" Name=\"readme.txt\" Source=\"setup.wxs\" /></Component>\n" +
				"      <Component Id=\"Main\" Guid=\"" + ComponentGuid + "\"><File Id=\"AddonDll\" Name=\"MyAddon.dll\" Source=\"MyAddon.dll\" /></Component>\n" +
				"    </Directory></Directory></Directory>\n" +
				"    <Feature Id=\"Complete\" Level=\"1\"><ComponentRef Id=\"Other\" /><ComponentRef Id=\"Main\" /></Feature>\n" +
				"  </Product>\n" +
				"</Wix>\n");
			// An IDT table archive holds column names, then column types (s72 a string of up to 72
			// characters, i2 a short, capital letters nullable, L localizable), then the table
			// name and its key columns. The row gives ProgressDlg a Cancel button whose text
			// "{\VSI_MS_Sans_Serif13.0_0_0}&Cancel" the dialog reads as "Cancel".
			File.WriteAllText(Path.Combine(dir, "Control.idt"),
				"Dialog_\tControl\tType\tX\tY\tWidth\tHeight\tAttributes\tProperty\tText\tControl_Next\tHelp\r\n" +
				"s72\ts50\ts20\ti2\ti2\ti2\ti2\tI4\tS72\tL0\tS50\tL50\r\nControl\tDialog_\tControl\r\n" +
				"ProgressDlg\tCancelButton\tPushButton\t304\t243\t56\t17\t3\t\t{\\VSI_MS_Sans_Serif13.0_0_0}&Cancel\t\t\r\n");
			// msibuild imports the Control table into the MSI that wixl has just built, so it must
			// run second.
			Run(dir, "wixl", "-o \"" + path + "\" setup.wxs");
			Run(dir, "msibuild", "\"" + path + "\" -i Control.idt");
		}

		internal static void Run(string dir, string program, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments);
			info.WorkingDirectory = dir;
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			info.RedirectStandardOutput = true;
			using (Process process = Process.Start(info))
			{
				// Standard output is read asynchronously while standard error is read to the end,
				// so neither pipe can fill up and stall the child.
				var output = process.StandardOutput.ReadToEndAsync();
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				// On failure the message carries the program's own output.
				Assert.True(process.ExitCode == 0, program + ": " + output.Result + error);
			}
		}
	}
}
