using System.IO;
using System.Linq;
using System.Xml;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>The publisher, norbevan.exe, publishes an MSI with ClickTwice from the settings of a config file.</summary>
	public class ClickTwiceTests
	{
		/// <summary>
		/// The settings alternate name and value. The config is written into dir, and
		/// WorkingDirectory makes relative paths such as setup\MyAddon.msi resolve against it.
		/// Returns the publisher's console output.
		/// </summary>
		static string Publish(string dir, params string[] settings)
		{
			File.WriteAllText(Path.Combine(dir, "publish.config"), NorbevanTests.Config("clickTwice", settings));
			string output;
			TestEnv.RunProgram("norbevan.exe", null, out output, "/OutputType=ClickTwice", "/ConfigFile=" + Path.Combine(dir, "publish.config"), "/WorkingDirectory=" + dir);
			return output;
		}

		[Fact]
		public void PublishesTheMsiToAFolderAsTheDialogDoes()
		{
			string dir = TestEnv.NewTempDir();
			PublishDialogTests.MakeMsi(Path.Combine(dir, "setup", "MyAddon.msi"), "1.2.3");
			NorbevanTests.MakeCertificate(dir);
			// The postBuildCommandLine creates the "after" folder, which the last assert checks to
			// prove the command ran.
			string output = Publish(dir, "installerFile", @"setup\MyAddon.msi", "publishingLocation", "site", "downloaderFileName", "myaddon.exe",
				"certificateFile", "cert.pfx", "certificatePassword", "secret", "sha256Enabled", "true", "postBuildCommandLine", "mkdir " + Path.Combine(dir, "after"));
			Assert.Contains("Publisher: Successfully published: site\\", output);

			// Files land under language 1033 and then the version the MSI was made with, 1.2.3.
			string version = Path.Combine(dir, "site", "1033", "1.2.3");
			// Sorted ordinally so the check does not depend on the order the file system lists
			// files in. Exactly the MSI and the downloader, nothing else.
			Assert.Equal(new[] { "MyAddon.msi", "myaddon.exe" }, Directory.GetFiles(version).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal).ToArray());
			XmlDocument info = new XmlDocument();
			info.Load(Path.Combine(dir, "site", "version_info.xml"));
			// The product name is the downloader file name without its extension.
			Assert.Equal("myaddon", info.DocumentElement.GetAttribute("name"));
			XmlElement published = (XmlElement)info.SelectSingleNode("//product[@language='1033']/version[@name='1.2.3']");
			Assert.Equal(PublishDialogTests.ProductCode, published.GetAttribute("productCode"));
			XmlElement files = (XmlElement)published.SelectSingleNode("files");
			Assert.Equal("MyAddon", files.GetAttribute("msi"));
			Assert.Equal(Crypto.GetMD5FileHash(Path.Combine(version, "myaddon.exe")), files.GetAttribute("hash"));
			// The downloader's string table holds the primary output's component id and the MSI's Cancel text (each string after its length).
			string downloader = System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(version, "myaddon.exe")));
			Assert.Contains((char)PublishDialogTests.ComponentGuid.Length + PublishDialogTests.ComponentGuid, downloader);
			Assert.Contains("\u0006Cancel", downloader);
			XmlElement msi = (XmlElement)files.SelectSingleNode("file");
			Assert.Equal("MyAddon.msi", msi.InnerText);
			Assert.Equal(Crypto.GetMD5FileHash(Path.Combine(version, "MyAddon.msi")), msi.GetAttribute("hash"));
			// Both the downloader and the MSI must carry a signature that verifies against the
			// test certificate.
			foreach (string signedFile in new[] { "myaddon.exe", "MyAddon.msi" })
				PublishDialogTests.Run(dir, "osslsigncode", "verify -CAfile cert.pem -in \"" + Path.Combine(version, signedFile) + "\"");
			Assert.True(Directory.Exists(Path.Combine(dir, "after")));
		}

		[Fact]
		public void CopiesTheCustomActionWithItsFolderAndTheFilesItLinks()
		{
			string dir = TestEnv.NewTempDir(), action = Path.Combine(dir, "action");
			PublishDialogTests.MakeMsi(Path.Combine(dir, "setup", "MyAddon.msi"), "1.2.3");
			NorbevanTests.MakeCertificate(dir);
			Directory.CreateDirectory(action);
			File.Copy(Path.Combine(TestEnv.BinDir, "ObroVik.IE.dll"), Path.Combine(action, "ObroVik.IE.dll"));
			File.WriteAllText(Path.Combine(action, "MyAction.dll.config"), "<configuration/>");
			// A module deriving from OBDELIXClickTwiceModule is compiled into the action folder.
			// That folder then holds the assembly, its config and the ObroVik.IE.dll it links.
			var compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
				new System.CodeDom.Compiler.CompilerParameters(new[] { "System.dll", Path.Combine(action, "ObroVik.IE.dll") }, Path.Combine(action, "MyAction.dll")),
				"public class MyModule : ObroVik.Deployment.OBDELIXClickTwiceModule { }");
			Assert.Empty(compiled.Errors);
			Assert.Contains("Publisher: Successfully published", Publish(dir, "installerFile", @"setup\MyAddon.msi", "publishingLocation", "site", "downloaderFileName", "myaddon.exe",
				"certificateFile", "cert.pfx", "certificatePassword", "secret", "customActionAssembly", Path.Combine(action, "MyAction.dll"), "customActionClass", "MyModule"));
			string actions = Path.Combine(dir, "site", "1033", "1.2.3", "actions");
			// The config is published with a .deploy suffix, and version_info.xml lists it under
			// that name.
			Assert.Equal(new[] { "MyAction.dll", "MyAction.dll.config.deploy", "ObroVik.IE.dll" }, Directory.GetFiles(actions).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal).ToArray());
			Assert.Contains("MyAction.dll.config.deploy", File.ReadAllText(Path.Combine(dir, "site", "version_info.xml")));
		}

		[Fact]
		public void PublishesTheMsiToAnFtpServer()
		{
			string dir = TestEnv.NewTempDir();
			PublishDialogTests.MakeMsi(Path.Combine(dir, "setup", "MyAddon.msi"), "1.2.3");
			NorbevanTests.MakeCertificate(dir);
			// server.Root is the local folder the server serves, so the uploaded files are read
			// back from disk.
			using (var server = new FtpPublishTests.FtpServer("elr"))
			{
				string output = Publish(dir, "installerFile", @"setup\MyAddon.msi", "publishingLocation", server.Url + "addon", "installationUrl", "http://downloads.test/addon/",
					"downloaderFileName", "myaddon.exe", "certificateFile", "cert.pfx", "certificatePassword", "secret", "ftpAnonymous", "false", "ftpUserName", "publisher", "ftpPassword", "secret");
				Assert.Contains("Publisher: Successfully published: " + server.Url + "addon/", output);
				XmlDocument info = new XmlDocument();
				info.Load(Path.Combine(server.Root, "addon", "version_info.xml"));
				XmlElement msi = (XmlElement)info.SelectSingleNode("//product[@language='1033']/version[@name='1.2.3']/files/file");
				Assert.Equal(Crypto.GetMD5FileHash(Path.Combine(server.Root, "addon", "1033", "1.2.3", "MyAddon.msi")), msi.GetAttribute("hash"));
			}
		}

		[Fact]
		public void RequiredOrWrongSettingsEndInPublisherFailed()
		{
			string dir = TestEnv.NewTempDir();
			PublishDialogTests.MakeMsi(Path.Combine(dir, "setup", "MyAddon.msi"), "1.2.3");
			// The first call omits downloaderFileName, so it fails before any other check.
			Assert.Contains("Publisher failed. The downloader file name is not specified.",
				Publish(dir, "installerFile", @"setup\MyAddon.msi", "publishingLocation", "site"));
			Assert.Contains("Publisher failed. The installation Url is not correctly formed.",
				Publish(dir, "installerFile", @"setup\MyAddon.msi", "publishingLocation", "site", "installationUrl", "http://"));
			Assert.Contains("Publisher failed. The installation Url can't point to an FTP server.",
				Publish(dir, "installerFile", @"setup\MyAddon.msi", "publishingLocation", "site", "installationUrl", "ftp://localhost/addon/"));
			// None of the failing runs may leave a site folder behind.
			Assert.False(Directory.Exists(Path.Combine(dir, "site")));
		}
	}
}
