using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The publish dialog (J15) as the package opens it: an MSI made here with wixl, its data on
	/// screen, the options saved on close and loaded on the next open, the Preferences dialog.
	/// </summary>
	public class PublishDialogTests : IDisposable
	{
		const string ProductCode = "{6F1C2B0A-3E4D-4C5B-9A8F-1D2E3F4A5B6C}";
		const string ComponentGuid = "{11111111-2222-4333-8444-555555555555}";

		readonly string projectDir = TestEnv.NewTempDir();
		// The IDE's main window, which owns the dialog.
		readonly Form ideWindow = new Form();
		readonly string msiPath;
		readonly List<string> unexpectedDialogs = new List<string>();
		Func<Form, bool> playDialog;
		bool playing;

		public PublishDialogTests()
		{
			msiPath = Path.Combine(projectDir, "Setup", "MyAddon.msi");
			MakeMsi(msiPath);
		}

		public void Dispose()
		{
			ideWindow.Dispose();
			try { Directory.Delete(projectDir, true); } catch (IOException) { }
		}

		[Fact]
		public void OpensTheLastMsiAndShowsItsData()
		{
			WriteLastOpenedMsi(msiPath);
			Directory.CreateDirectory(Path.Combine(projectDir, "Loader"));
			File.WriteAllText(Path.Combine(projectDir, "Loader", "adxloader.dll.manifest"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><loaderSettings privileges=\"user\" /></configuration>\n");
			using (WebPublicationForm form = OpenDialog())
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
			}
			Assert.Empty(unexpectedDialogs);
		}

		[Fact]
		public void AMissingMsiIsReported()
		{
			WriteLastOpenedMsi(Path.Combine(projectDir, "Gone.msi"));
			using (WebPublicationForm form = new WebPublicationForm(new ProjectDouble(projectDir), ideWindow, PrimaryOutput, null))
			{
				StartPlaying(form);
				form.Show();
				Wait(() => unexpectedDialogs.Count > 0);
				Assert.Contains("Gone.msi' doesn't exist", unexpectedDialogs[0]);
				Assert.Equal(String.Empty, Text(form, "msiProductNameText"));
				form.Close();
			}
		}

		[Fact]
		public void OptionsSavedOnCloseLoadOnTheNextOpen()
		{
			WriteLastOpenedMsi(msiPath);
			using (WebPublicationForm form = OpenDialog())
			{
				SetText(form, "msiPublishingLocationText", @"\\server\share\addon");
				SetText(form, "msiUrlText", "http://example.test/addon/");
				SetText(form, "msiCertFileText", Path.Combine(projectDir, "key.pfx"));
				SetText(form, "msiTimestampText", "http://timestamp.test/");
				playDialog = dialog => SetPreferences(dialog, "http://example.test/help", "publisher", "secret");
				Click(form, "msiPreferencesButton");
				form.Close();
			}
			string saved = File.ReadAllText(Path.Combine(projectDir, "MyAddon.publish"));
			Assert.DoesNotContain("secret", saved);

			using (WebPublicationForm form = OpenDialog())
			{
				Assert.Equal(@"\\server\share\addon", Text(form, "msiPublishingLocationText"));
				Assert.Equal("http://example.test/addon/", Text(form, "msiUrlText"));
				Assert.Equal(Path.Combine(projectDir, "key.pfx"), Text(form, "msiCertFileText"));
				Assert.Equal("http://timestamp.test/", Text(form, "msiTimestampText"));
				string[] shown = null;
				playDialog = dialog => ReadPreferences(dialog, out shown);
				Click(form, "msiPreferencesButton");
				Assert.Equal(new[] { "True", "http://example.test/help", "publisher", "secret" }, shown);
				form.Close();
			}
			Assert.Empty(unexpectedDialogs);
		}

		[Fact]
		public void PreferencesRoundTripAndCancelKeepsThem()
		{
			WriteLastOpenedMsi(msiPath);
			using (WebPublicationForm form = OpenDialog())
			{
				string[] shown = null;
				playDialog = dialog => ReadPreferences(dialog, out shown);
				Click(form, "msiPreferencesButton");
				Assert.Equal(new[] { "False", "", "", "" }, shown);

				playDialog = dialog => SetPreferences(dialog, "http://example.test/help", "publisher", "secret");
				Click(form, "msiPreferencesButton");
				playDialog = dialog =>
				{
					((PreferencesForm)dialog).WebPageTbx.Text = "changed";
					((PreferencesForm)dialog).CancelButton.PerformClick();
					return true;
				};
				Click(form, "msiPreferencesButton");
				playDialog = dialog => ReadPreferences(dialog, out shown);
				Click(form, "msiPreferencesButton");
				Assert.Equal(new[] { "True", "http://example.test/help", "publisher", "secret" }, shown);
				form.Close();
			}
			Assert.Empty(unexpectedDialogs);
		}

		[Fact]
		public void PrerequisitesChosenFromTheBootstrapperPackagesAreKept()
		{
			string bootstrapper = Path.Combine(projectDir, "Bootstrapper");
			MakePackage(bootstrapper, "DotNetFX48", ".NETFramework,Version=v4.8", "Microsoft .NET Framework 4.8", "en", "de");
			MakePackage(bootstrapper, "VCRedist", "Microsoft.Visual.C++.14.0.x86", "Visual C++ Runtime", "en");
			File.WriteAllText(Path.Combine(projectDir, "MyAddon.publish"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<publishConfiguration version=\"1.0\" lastOpenedMSI=\"" + msiPath + "\">\n" +
				"  <application version=\"1.2.3\" language=\"1033\"><prerequisites bootstrapperPath=\"" + bootstrapper + "\" /></application>\n" +
				"</publishConfiguration>\n");
			using (WebPublicationForm form = OpenDialog())
			{
				string[] listed = null;
				playDialog = dialog =>
				{
					CheckedListBox products = (CheckedListBox)Find(dialog, "productsList");
					listed = products.Items.Cast<object>().Select(item => item.ToString()).ToArray();
					((CheckBox)Find(dialog, "chkCreateSetup")).Checked = true;
					products.SetItemChecked(0, true);
					((RadioButton)Find(dialog, "rbVendor")).Checked = true;
					dialog.AcceptButton.PerformClick();
					return true;
				};
				Click(form, "msiPrerequisitesButton");
				Assert.Equal(new[] { "Microsoft .NET Framework 4.8", "Visual C++ Runtime" }, listed);
				form.Close();
			}
			string saved = File.ReadAllText(Path.Combine(projectDir, "MyAddon.publish"));
			Assert.Contains("<product code=\".NETFramework,Version=v4.8\" displayName=\"Microsoft .NET Framework 4.8\"", saved);
			Assert.DoesNotContain("VCRedist", saved);

			using (WebPublicationForm form = OpenDialog())
			{
				bool[] state = null;
				playDialog = dialog =>
				{
					CheckedListBox products = (CheckedListBox)Find(dialog, "productsList");
					state = new[] { ((CheckBox)Find(dialog, "chkCreateSetup")).Checked, products.GetItemChecked(0), products.GetItemChecked(1), ((RadioButton)Find(dialog, "rbVendor")).Checked };
					dialog.CancelButton.PerformClick();
					return true;
				};
				Click(form, "msiPrerequisitesButton");
				Assert.Equal(new[] { true, true, false, true }, state);

				// "My Prerequisites" lists the packages with the cultures they are made for.
				string[] packages = null;
				playDialog = dialog =>
				{
					ListView list = (ListView)Find(dialog, "packagesList");
					packages = list.Items.Cast<ListViewItem>().Select(item => item.Text + ": " + item.SubItems[1].Text).ToArray();
					dialog.CancelButton.PerformClick();
					return true;
				};
				Click(form, "msiMyPrerequisitesButton");
				Assert.Equal(new[] { "DotNetFX48: de, en", "VCRedist: en" }, packages);
				form.Close();
			}
			Assert.Empty(unexpectedDialogs);
		}

		/// <summary>A bootstrapper package: product.xml with its code, and a package.xml per culture.</summary>
		static void MakePackage(string bootstrapper, string folder, string code, string displayName, params string[] cultures)
		{
			string dir = Path.Combine(bootstrapper, "Packages", folder);
			Directory.CreateDirectory(dir);
			const string ns = "http://schemas.microsoft.com/developer/2004/01/bootstrapper";
			File.WriteAllText(Path.Combine(dir, "product.xml"), "<Product xmlns=\"" + ns + "\" ProductCode=\"" + code + "\" />");
			foreach (string culture in cultures)
			{
				Directory.CreateDirectory(Path.Combine(dir, culture));
				File.WriteAllText(Path.Combine(dir, culture, "package.xml"), "<Package xmlns=\"" + ns + "\" Name=\"DisplayName\" Culture=\"Culture\">" +
					"<Strings><String Name=\"DisplayName\">" + displayName + "</String><String Name=\"Culture\">" + culture + "</String></Strings></Package>");
			}
		}

		[Fact]
		public void EditionsAreAddedAndRenamedFromTheList()
		{
			WriteLastOpenedMsi(msiPath);
			using (WebPublicationForm form = OpenDialog())
			{
				ComboBox editions = (ComboBox)Find(form, "msiEditionCmb");
				playDialog = dialog =>
				{
					Find(dialog, "tbName").Text = "Beta";
					dialog.AcceptButton.PerformClick();
					return true;
				};
				Choose(editions, "<New...>");
				Assert.Equal(new[] { "Public", "Test", "Beta", "<New...>", "<Edit...>" }, editions.Items.Cast<string>().ToArray());
				Assert.Equal("Public", editions.Text);

				playDialog = dialog =>
				{
					EditEditionsForm edit = (EditEditionsForm)dialog;
					edit.RenameEdition(edit.View.Items[0], "Release");
					edit.AcceptButton.PerformClick();
					return true;
				};
				Choose(editions, "<Edit...>");
				Assert.Equal(new[] { "Release", "Test", "Beta", "<New...>", "<Edit...>" }, editions.Items.Cast<string>().ToArray());
				Assert.Equal("Release", editions.Text);
				form.Close();
			}
			Assert.Contains("editions=\"Release,Test,Beta\"", File.ReadAllText(Path.Combine(projectDir, "MyAddon.publish")));
			Assert.Empty(unexpectedDialogs);
		}

		/// <summary>
		/// Picks an entry of the open drop-down list as the user does on Windows: the selection
		/// moves, SelectionChangeCommitted is raised, then SelectedIndexChanged.
		/// </summary>
		static void Choose(ComboBox box, string item)
		{
			const BindingFlags instance = BindingFlags.Instance | BindingFlags.NonPublic;
			box.DroppedDown = true;
			typeof(ComboBox).GetField("selected_index", instance).SetValue(box, box.FindStringExact(item));
			typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", instance).Invoke(box, new object[] { EventArgs.Empty });
			typeof(ComboBox).GetMethod("OnSelectedIndexChanged", instance).Invoke(box, new object[] { EventArgs.Empty });
			box.DroppedDown = false;
		}

		string PrimaryOutput
		{
			get { return Path.Combine(projectDir, "bin", "Debug", "MyAddon.dll"); }
		}

		/// <summary>Creates the dialog as the package does, shows it and waits for the MSI to be read.</summary>
		WebPublicationForm OpenDialog()
		{
			WebPublicationForm form = new WebPublicationForm(new ProjectDouble(projectDir), ideWindow, PrimaryOutput, null);
			StartPlaying(form);
			form.Show();
			Wait(() => Text(form, "msiVersionText").Length > 0);
			return form;
		}

		void WriteLastOpenedMsi(string path)
		{
			File.WriteAllText(Path.Combine(projectDir, "MyAddon.publish"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<publishConfiguration version=\"1.0\" lastOpenedMSI=\"" + path + "\" />\n");
		}

		static bool SetPreferences(Form dialog, string webPage, string user, string password)
		{
			PreferencesForm preferences = (PreferencesForm)dialog;
			preferences.ChkSilentInstall.Checked = true;
			preferences.WebPageTbx.Text = webPage;
			preferences.FTPUserNameTbx.Text = user;
			preferences.FTPPasswordTbx.Text = password;
			preferences.AcceptButton.PerformClick();
			return true;
		}

		static bool ReadPreferences(Form dialog, out string[] shown)
		{
			PreferencesForm preferences = (PreferencesForm)dialog;
			shown = new[] { preferences.ChkSilentInstall.Checked.ToString(), preferences.WebPageTbx.Text, preferences.FTPUserNameTbx.Text, preferences.FTPPasswordTbx.Text };
			preferences.CancelButton.PerformClick();
			return true;
		}

		/// <summary>
		/// Plays the user on the dialogs that the form opens: each tick hands a new dialog to
		/// playDialog; any other (a message box) is recorded with its texts and closed.
		/// </summary>
		void StartPlaying(Form main)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				if (playing)
					return;
				playing = true;
				try
				{
					foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
					{
						if (dialog == main || !dialog.Visible || !dialog.Modal)
							continue;
						Func<Form, bool> play = playDialog;
						playDialog = null;
						if (play == null || !play(dialog))
						{
							unexpectedDialogs.Add(dialog.Text + ": " + string.Join(" ", AllTexts(dialog)));
							dialog.Close();
						}
					}
				}
				finally
				{
					playing = false;
				}
			};
			// An exception in an event handler is recorded too, instead of Mono's exception dialog.
			System.Threading.ThreadExceptionEventHandler failed = (sender, e) => unexpectedDialogs.Add(e.Exception.ToString());
			Application.ThreadException += failed;
			main.Disposed += delegate { timer.Dispose(); Application.ThreadException -= failed; };
			timer.Start();
		}

		static IEnumerable<string> AllTexts(Control control)
		{
			foreach (Control child in control.Controls)
			{
				yield return child.Text;
				foreach (string text in AllTexts(child))
					yield return text;
			}
			FieldInfo message = control.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
			if (message != null)
				yield return (string)message.GetValue(control);
		}

		void Wait(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > 20000)
					throw new TimeoutException("Dialogs: " + string.Join(" | ", unexpectedDialogs));
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		static Control Find(Control form, string name)
		{
			Control[] found = form.Controls.Find(name, true);
			Assert.True(found.Length == 1, name + " found " + found.Length + " in " + form.Controls.Count);
			return found[0];
		}

		static string Text(Form form, string name)
		{
			return Find(form, name).Text;
		}

		static void SetText(Form form, string name, string text)
		{
			Find(form, name).Text = text;
		}

		static void Click(Form form, string name)
		{
			Button button = (Button)Find(form, name);
			Assert.True(button.Enabled, name + " enabled");
			button.PerformClick();
		}

		static string Field(object form, string name)
		{
			return (string)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		/// <summary>An installer for MyAddon.dll made with wixl, with the Cancel button of a progress dialog added.</summary>
		static void MakeMsi(string path)
		{
			string dir = Path.GetDirectoryName(path);
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "MyAddon.dll"), "add-in");
			File.WriteAllText(Path.Combine(dir, "setup.wxs"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
				"<Wix xmlns=\"http://schemas.microsoft.com/wix/2006/wi\">\n" +
				"  <Product Id=\"" + ProductCode + "\" Name=\"Test Addon\" Language=\"1033\" Version=\"1.2.3\" Manufacturer=\"Test Maker\" UpgradeCode=\"{0A1B2C3D-4E5F-4061-8293-A4B5C6D7E8F9}\">\n" +
				"    <Package InstallerVersion=\"200\" Compressed=\"yes\" Comments=\"A test add-on\" />\n" +
				"    <Media Id=\"1\" Cabinet=\"product.cab\" EmbedCab=\"yes\" />\n" +
				"    <Directory Id=\"TARGETDIR\" Name=\"SourceDir\"><Directory Id=\"ProgramFilesFolder\"><Directory Id=\"INSTALLDIR\" Name=\"TestAddon\">\n" +
				"      <Component Id=\"Other\" Guid=\"{22222222-3333-4444-8555-666666666666}\"><File Id=\"Readme\" Name=\"readme.txt\" Source=\"setup.wxs\" /></Component>\n" +
				"      <Component Id=\"Main\" Guid=\"" + ComponentGuid + "\"><File Id=\"AddonDll\" Name=\"MyAddon.dll\" Source=\"MyAddon.dll\" /></Component>\n" +
				"    </Directory></Directory></Directory>\n" +
				"    <Feature Id=\"Complete\" Level=\"1\"><ComponentRef Id=\"Other\" /><ComponentRef Id=\"Main\" /></Feature>\n" +
				"  </Product>\n" +
				"</Wix>\n");
			File.WriteAllText(Path.Combine(dir, "Control.idt"),
				"Dialog_\tControl\tType\tX\tY\tWidth\tHeight\tAttributes\tProperty\tText\tControl_Next\tHelp\r\n" +
				"s72\ts50\ts20\ti2\ti2\ti2\ti2\tI4\tS72\tL0\tS50\tL50\r\nControl\tDialog_\tControl\r\n" +
				"ProgressDlg\tCancelButton\tPushButton\t304\t243\t56\t17\t3\t\t{\\VSI_MS_Sans_Serif13.0_0_0}&Cancel\t\t\r\n");
			Run(dir, "wixl", "-o \"" + path + "\" setup.wxs");
			Run(dir, "msibuild", "\"" + path + "\" -i Control.idt");
		}

		static void Run(string dir, string program, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(program, arguments);
			info.WorkingDirectory = dir;
			info.UseShellExecute = false;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, program + ": " + error);
			}
		}
	}
}
