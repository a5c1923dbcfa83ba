using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The publish dialog, opened by the package's Publish command in the Visual Studio stand-in,
	/// publishes to an FTP server (Debian's pyftpdlib on 127.0.0.1), and its Install and Uninstall
	/// buttons start the downloader and msiexec.
	/// </summary>
	public class FtpPublishTests
	{
		/// <summary>
		/// The message boxes the dialog shows carry this caption; OnTitle finds them by it.
		/// </summary>
		const string Caption = "ObroVik for Internet Explorer and .NET";
		const string Published = "The project has just been published successfuly.";

		[Fact]
		public void PublishesToAnFtpServer()
		{
			string sln, projectDir;
			PublishDialogTests.MakeProject(out sln, out projectDir);
			NorbevanTests.MakeCertificate(projectDir);
			using (var server = new FtpServer("elradfmwMT"))
			{
				Assert.Equal(Published, Publish(sln, projectDir, server.Url + "addon/", true, true));
				// A version's files go under <location>/1033/<version> on the server.
				string version = Path.Combine(server.Root, "addon", "1033", "1.2.3");
				Assert.True(File.Exists(Path.Combine(version, "myaddon.exe")));
				Assert.True(File.Exists(Path.Combine(version, "MyAddon.msi")));
				XmlDocument info = new XmlDocument();
				info.Load(Path.Combine(server.Root, "addon", "version_info.xml"));
				XmlElement published = (XmlElement)info.SelectSingleNode("//version[@name='1.2.3']");
				Assert.Equal(PublishDialogTests.ProductCode, published.GetAttribute("productCode"));
				foreach (XmlElement file in published.SelectNodes("files/file"))
					Assert.Equal(Crypto.GetMD5FileHash(Path.Combine(version, file.InnerText)), file.GetAttribute("hash"));
				// A successful publish leaves no backup of the version list behind.
				Assert.False(File.Exists(Path.Combine(server.Root, "addon", "version_info_old.xml")));

				// Published again, the version's folder on the server is replaced as a whole.
				Directory.CreateDirectory(Path.Combine(version, "old"));
				File.WriteAllText(Path.Combine(version, "old", "stale.txt"), "stale");
				Assert.Equal(Published, Publish(sln, projectDir, server.Url + "addon/", true, true));
				Assert.False(Directory.Exists(Path.Combine(version, "old")));
				Assert.True(File.Exists(Path.Combine(version, "myaddon.exe")));
				info.Load(Path.Combine(server.Root, "addon", "version_info.xml"));
				// Publishing the same version again must not add a second entry.
				Assert.Equal(1, info.SelectNodes("//version[@name='1.2.3']").Count);
			}
		}

		[Fact]
		public void AFailedUploadRestoresThePreviousVersionList()
		{
			string sln, projectDir, msi = PublishDialogTests.MakeProject(out sln, out projectDir);
			NorbevanTests.MakeCertificate(projectDir);
			// The user may write; anonymous users may rename and delete, but not upload.
			using (var server = new FtpServer("elrdf"))
			{
				// The first publish logs in as "publisher", who has every right, in active mode.
				Assert.Equal(Published, Publish(sln, projectDir, server.Url, false, false));
				string versionInfo = Path.Combine(server.Root, "version_info.xml");
				Assert.True(File.Exists(Path.Combine(server.Root, "1033", "1.2.3", "myaddon.exe")));
				string before = File.ReadAllText(versionInfo);

				// A new version makes the second publish write a new folder and change the list.
				PublishDialogTests.MakeMsi(msi, "1.3.0");
				Assert.StartsWith("The remote server returned an error: (550)", Publish(sln, projectDir, server.Url, true, true));
				// The anonymous rights allow renaming and deleting but not storing, so the 550
				// comes from the upload. The list must match the earlier one byte for byte, and no
				// backup may remain.
				Assert.Equal(before, File.ReadAllText(versionInfo));
				Assert.False(File.Exists(Path.Combine(server.Root, "version_info_old.xml")));
			}
		}

		[Fact]
		public void InstallOpensTheDownloaderOfThePublishedVersion()
		{
			string sln, projectDir;
			PublishDialogTests.MakeProject(out sln, out projectDir);
			// Mono's shell open of a URL fails, so the dialog starts iexplore.exe, found (as Windows
			// and Mono find a program) in the current folder.
			string tools = TestEnv.NewTempDir(), log = TestEnv.InstallRecorder(tools, "iexplore.exe");
			// The recorder must be executable to be started as a program.
			PublishDialogTests.Run(tools, "chmod", "+x iexplore.exe");
			string current = Environment.CurrentDirectory;
			// The current folder is process-wide. The finally puts it back so later tests resolve
			// paths as before.
			Environment.CurrentDirectory = tools;
			try
			{
				new UiRobot()
					.On<WebPublicationForm>(form =>
					{
						PublishDialogTests.SetText(form, "msiUrlText", "http://downloads.test/addon/");
						UiRobot.Named<Button>(form, "msiInstallButton").PerformClick();
						Assert.True(TestEnv.WaitForFile(log, 20000));
						form.Close();
					}, PublishDialogTests.MsiRead)
					.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "publish", "MyAddon")));
			}
			finally
			{
				Environment.CurrentDirectory = current;
			}
			// The URL is msiUrlText followed by 1033/1.2.3/myaddon.exe, the same layout the upload
			// uses on the server.
			Assert.Equal("http://downloads.test/addon/1033/1.2.3/myaddon.exe", File.ReadAllText(log).Trim());
		}

		[Fact]
		public void UninstallRunsMsiexecForAnInstalledProductOnly()
		{
			string sln, projectDir;
			PublishDialogTests.MakeProject(out sln, out projectDir);
			string tools = TestEnv.NewTempDir(), log = TestEnv.InstallRecorder(tools, "msiexec.exe");
			PublishDialogTests.Run(tools, "chmod", "+x msiexec.exe");
			// The registry starts empty, so the first Uninstall click must report the product as
			// not installed and start nothing.
			string registry = TestEnv.NewTempDir(), notInstalled = null;
			string current = Environment.CurrentDirectory, registryPath = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			Environment.CurrentDirectory = tools;
			// MONO_REGISTRY_PATH is process-wide as well, and the finally restores it.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
			try
			{
				new UiRobot()
					.On<WebPublicationForm>(form => UiRobot.Named<Button>(form, "msiUninstallButton").PerformClick(), PublishDialogTests.MsiRead)
					.OnTitle(Caption, box =>
					{
						notInstalled = UiRobot.MessageText(box);
						UiRobot.Click(box, "OK");
					})
					.On<WebPublicationForm>(form =>
					{
						// Windows Installer lists an installed product for Add/Remove Programs.
						TestEnv.SetRegistryValue(registry, @"LocalMachine\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + PublishDialogTests.ProductCode, "DisplayVersion", "1.2.3");
						// With the key present, the second click starts msiexec.
						UiRobot.Named<Button>(form, "msiUninstallButton").PerformClick();
						Assert.True(TestEnv.WaitForFile(log, 20000));
						form.Close();
					})
					.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "publish", "MyAddon")));
			}
			finally
			{
				Environment.CurrentDirectory = current;
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registryPath);
			}
			Assert.Equal("The product is not installed.", notInstalled);
			// msiexec is asked to remove the product by its product code.
			Assert.Equal("/x" + PublishDialogTests.ProductCode, File.ReadAllText(log).Trim());
		}

		/// <summary>Publishes with the FTP options chosen in the Preferences dialog (user "publisher" when not anonymous); returns the message the dialog ends with.</summary>
		static string Publish(string sln, string projectDir, string location, bool anonymous, bool passive)
		{
			string message = null;
			new UiRobot()
				.On<WebPublicationForm>(form =>
				{
					PublishDialogTests.SetText(form, "msiPublishingLocationText", location);
					PublishDialogTests.SetText(form, "msiUrlText", "http://downloads.test/addon/");
					PublishDialogTests.SetText(form, "msiCertFileText", Path.Combine(projectDir, "cert.pfx"));
					PublishDialogTests.SetText(form, "msiCertPwdText", "secret");
					// The FTP options are set in Preferences before Publish is pressed.
					UiRobot.Named<Button>(form, "msiPreferencesButton").PerformClick();
				}, PublishDialogTests.MsiRead)
				.On<PreferencesForm>(preferences =>
				{
					preferences.ChkFTPAnonymous.Checked = anonymous;
					preferences.ChkFTPPassive.Checked = passive;
					preferences.FTPUserNameTbx.Text = "publisher";
					preferences.FTPPasswordTbx.Text = "secret";
					preferences.AcceptButton.PerformClick();
				})
				.On<WebPublicationForm>(form => UiRobot.Named<Button>(form, "msiPublishButton").PerformClick())
				.OnTitle(Caption, box => { message = UiRobot.All<Label>(box).First().Text; UiRobot.Click(box, "OK"); })
				.On<WebPublicationForm>(form => form.Close())
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "publish", "MyAddon")));
			return message;
		}

		/// <summary>
		/// pyftpdlib serving a new folder on 127.0.0.1 at a free port: the user "publisher" (password
		/// "secret") with every right, anonymous users with the rights given (pyftpdlib's letters).
		/// </summary>
		internal sealed class FtpServer : IDisposable
		{
			const string Script =
				"import sys\n" +
				"from pyftpdlib.authorizers import DummyAuthorizer\n" +
				"from pyftpdlib.handlers import FTPHandler\n" +
				"from pyftpdlib.servers import FTPServer\n" +
				"a = DummyAuthorizer()\n" +
				"a.add_user('publisher', 'secret', sys.argv[1], perm='elradfmwMT')\n" +
				"a.add_anonymous(sys.argv[1], perm=sys.argv[2])\n" +
				"FTPHandler.authorizer = a\n" +
				"s = FTPServer(('127.0.0.1', 0), FTPHandler)\n" +
				"print(s.address[1], flush=True)\n" +
				"s.serve_forever()\n";

			readonly Process process;
			public readonly string Root = TestEnv.NewTempDir(), Url;

			public FtpServer(string anonymousRights)
			{
				// The script sits beside Root, not inside it, so the served folder holds only what
				// the tests upload.
				string script = Path.Combine(Root, "..", Path.GetFileName(Root) + ".py");
				File.WriteAllText(script, Script);
				// The rights letters go unquoted because they contain no spaces.
				var info = new ProcessStartInfo("/usr/bin/python3", "\"" + script + "\" \"" + Root + "\" " + anonymousRights);
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				info.RedirectStandardError = true;
				process = Process.Start(info);
				// Standard error is read and dropped so pyftpdlib's log output never fills the
				// pipe and stalls the server.
				process.ErrorDataReceived += (s, e) => { };
				process.BeginErrorReadLine();
				// ReadLine blocks until the script prints the port, which happens only after the
				// server socket exists, so Url is usable once the constructor returns. Port 0 lets
				// the system pick a free port.
				Url = "ftp://127.0.0.1:" + process.StandardOutput.ReadLine().Trim() + "/";
			}

			public void Dispose()
			{
				// Kill ends serve_forever; waiting lets the process exit before its handle is
				// released.
				process.Kill();
				process.WaitForExit();
				process.Dispose();
			}
		}
	}
}
