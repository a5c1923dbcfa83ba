using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>The publisher, norbevan.exe, shows its usage and publishes a project output folder with ClickOnce.</summary>
	[Collection("Open forms")]
	public class NorbevanTests
	{
		/// <summary>A config file with the publisher's settings section ("clickOnce" or "clickTwice"): keys and values in turn.</summary>
		internal static string Config(string section, params string[] settings)
		{
			// Settings are taken in pairs, and an odd last key is dropped because Length / 2
			// rounds down: ("a", "1", "b") gives one add element, a = 1.
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n<configSections><sectionGroup name=\"publish.Settings\">"
				+ "<section name=\"" + section + ".Settings\" type=\"System.Configuration.AppSettingsSection, System.Configuration, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\"/>"
				+ "</sectionGroup></configSections>\n<publish.Settings><" + section + ".Settings>\n"
				+ string.Concat(Enumerable.Range(0, settings.Length / 2).Select(i => "<add key=\"" + settings[2 * i] + "\" value=\"" + settings[2 * i + 1] + "\"/>\n"))
				+ "</" + section + ".Settings></publish.Settings>\n</configuration>\n";
		}

		[Fact]
		public void UsageShowsInMessageBox()
		{
			// Main is static and not public, so it is found with NonPublic. The exe is loaded into
			// this process so its message box shows up in Application.OpenForms.
			MethodInfo main = Assembly.LoadFrom(Path.Combine(TestEnv.BinDir, "norbevan.exe"))
				.GetType("ObroVik.Deployment.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
			// Main blocks until its box is closed, so it runs on a thread of its own, in the STA
			// that Windows Forms dialogs need.
			var thread = new Thread(() => main.Invoke(null, new object[] { new[] { "/?" } }));
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();

			Form dialog = null;
			// Polls 300 times, 100 ms apart, about 30 seconds in all, for the box to open.
			for (int i = 0; i < 300 && dialog == null; i++)
			{
				Thread.Sleep(100);
				if (Application.OpenForms.Count > 0) dialog = Application.OpenForms[0];
			}
			Assert.NotNull(dialog);
			string caption = null, text = null;
			// The box is read and closed on its own thread through Invoke.
			dialog.Invoke((MethodInvoker)delegate
			{
				caption = dialog.Text;
				foreach (Control control in dialog.Controls) if (control is Label) text = control.Text;
				dialog.Close();
			});
			Assert.True(thread.Join(30000));
			Assert.Equal("ObroVik for Microsoft Office and .NET", caption);
			Assert.Contains("/OutputType=[ClickOnce][ClickTwice]", text);
		}

		[Fact]
		public void ClickOncePublishesSignedManifests()
		{
			string dir = TestEnv.NewTempDir();
			MakeOutputFolder(dir);
			X509Certificate2 cert = MakeCertificate(dir);
			// excludeFiles names a path under the output folder, and that file must be neither
			// copied nor listed in the manifest.
			File.WriteAllText(Path.Combine(dir, "publish.config"), Config("clickOnce",
				"projectOutputDirectory", "out", "publishingLocation", "pub", "assemblyFileName", "sample.exe",
				"installationUrl", "http://localhost/apps/sample.application", "certificateFile", "cert.pfx",
				"certificatePassword", "secret", "sha256Enabled", "true", "excludeFiles", @"private\notes.txt"));

			string output;
			TestEnv.RunProgram("norbevan.exe", null, out output, "/OutputType=ClickOnce", "/ConfigFile=" + Path.Combine(dir, "publish.config"), "/WorkingDirectory=" + dir);

			Assert.Contains("Publisher: Successfully published: " + Path.Combine(dir, "pub"), output);
			string files = Path.Combine(dir, "pub", "Application Files", "sample_1_0_0_0");
			Assert.True(File.Exists(Path.Combine(files, "readme.txt")));
			Assert.False(File.Exists(Path.Combine(files, "private", "notes.txt")));
			XmlDocument application = SignedBy(cert, Path.Combine(files, "sample.exe.manifest"));
			Assert.Contains("readme.txt", application.OuterXml);
			Assert.DoesNotContain("notes.txt", application.OuterXml);
			XmlDocument deployment = SignedBy(cert, Path.Combine(dir, "pub", "sample.application"));
			Assert.Contains(@"codebase=""Application Files\sample_1_0_0_0\sample.exe.manifest""", deployment.OuterXml);
		}

		[Fact]
		public void ClickOnceListsManagedDllsWithHashAndIdentity()
		{
			string dir = TestEnv.NewTempDir();
			MakeOutputFolder(dir);
			// The entry point here is a managed DLL. Its manifest identity comes from the
			// assembly, Stubs.Advapi32, not from the file name lib.dll.
			File.Copy(Path.Combine(TestEnv.BinDir, "Stubs.Advapi32.dll"), Path.Combine(dir, "out", "lib.dll"));
			X509Certificate2 cert = MakeCertificate(dir);
			File.WriteAllText(Path.Combine(dir, "publish.config"), Config("clickOnce",
				"projectOutputDirectory", "out", "publishingLocation", "pub", "assemblyFileName", "lib.dll",
				"installationUrl", "pub/sample.application", "certificateFile", "cert.pfx", "certificatePassword", "secret"));

			string output;
			TestEnv.RunProgram("norbevan.exe", null, out output, "/OutputType=ClickOnce", "/ConfigFile=" + Path.Combine(dir, "publish.config"), "/WorkingDirectory=" + dir);

			Assert.Contains("Publisher: Successfully published", output);
			XmlDocument application = SignedBy(cert, Path.Combine(dir, "pub", "Application Files", "sample_1_0_0_0", "lib.dll.manifest"));
			var ns = new XmlNamespaceManager(application.NameTable);
			ns.AddNamespace("a", "urn:schemas-microsoft-com:asm.v2");
			ns.AddNamespace("d", SignedXml.XmlDsigNamespaceUrl);
			XmlNode lib = application.SelectSingleNode("//a:dependentAssembly[@codebase='lib.dll']", ns);
			Assert.Equal("Stubs.Advapi32", lib.SelectSingleNode("a:assemblyIdentity/@name", ns).Value);
			Assert.NotEmpty(lib.SelectSingleNode("a:hash/d:DigestValue", ns).InnerText);
			Assert.Equal("lib.dll", application.SelectSingleNode("//a:entryPoint/a:commandLine/@file", ns).Value);
		}

		[Fact]
		public void BadCommandLineOrSettingsEndInPublisherFailed()
		{
			string dir = TestEnv.NewTempDir();
			MakeOutputFolder(dir);
			string config = Path.Combine(dir, "publish.config");
			File.WriteAllText(config, Config("clickOnce", "publishingLocation", "pub", "assemblyFileName", "sample.exe",
				"installationUrl", "http://localhost/apps/sample.application"));

			string output;
			// Without /OutputType the command line is wrong and the exit code is not 0.
			Assert.NotEqual(0, TestEnv.RunProgram("norbevan.exe", null, out output, "/ConfigFile=" + config, "/WorkingDirectory=" + dir));
			Assert.Contains("Publisher failed.", output);
			Assert.Contains("Wrong command line.", output);

			TestEnv.RunProgram("norbevan.exe", null, out output, "/OutputType=ClickOnce", "/ConfigFile=" + config, "/WorkingDirectory=" + dir);
			Assert.Contains("Publisher failed. The project output directory is not specified.", output);
			// A failed check publishes nothing, so no publishing folder is made.
			Assert.False(Directory.Exists(Path.Combine(dir, "pub")));

			// This thumbprint matches no certificate in the store, so publishing stops there.
			File.WriteAllText(config, Config("clickOnce", "projectOutputDirectory", "out", "publishingLocation", "pub", "assemblyFileName", "sample.exe",
				"installationUrl", "http://localhost/apps/sample.application", "certificateThumbprint", "00112233445566778899AABBCCDDEEFF00112233"));
			TestEnv.RunProgram("norbevan.exe", null, out output, "/OutputType=ClickOnce", "/ConfigFile=" + config, "/WorkingDirectory=" + dir);
			Assert.Contains("Publisher failed. The certificate is not found in the store.", output);
		}

		static void MakeOutputFolder(string dir)
		{
			Directory.CreateDirectory(Path.Combine(dir, "out", "private"));
			File.Copy(Path.Combine(TestEnv.BinDir, "Recorder.exe"), Path.Combine(dir, "out", "sample.exe"));
			File.WriteAllText(Path.Combine(dir, "out", "readme.txt"), "readme");
			File.WriteAllText(Path.Combine(dir, "out", "private", "notes.txt"), "not for publishing");
		}

		/// <summary>A self-signed certificate in cert.pfx (password "secret"), made with openssl as the README makes one.</summary>
		internal static X509Certificate2 MakeCertificate(string dir, string name = "ObroVik-Test")
		{
			// -nodes leaves key.pem without a passphrase, and -legacy writes the PFX with
			// OpenSSL's older algorithms.
			PublishDialogTests.Run(dir, "openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 30 -subj /CN=" + name);
			PublishDialogTests.Run(dir, "openssl", "pkcs12 -export -legacy -in cert.pem -inkey key.pem -out cert.pfx -passout pass:secret");
			return new X509Certificate2(Path.Combine(dir, "cert.pfx"), "secret");
		}

		/// <summary>Loads a manifest and checks that its XML signature verifies with the certificate.</summary>
		static XmlDocument SignedBy(X509Certificate2 cert, string path)
		{
			// Whitespace is kept because the signed digest covers it, and reformatting would make
			// the check fail.
			var manifest = new XmlDocument { PreserveWhitespace = true };
			manifest.Load(path);
			XmlNodeList signatures = manifest.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
			// Each manifest must carry exactly one signature.
			Assert.Equal(1, signatures.Count);
			var signed = new SignedXml(manifest);
			signed.LoadXml((XmlElement)signatures[0]);
			// true checks only the signature and not the certificate chain, which a self-signed
			// certificate would fail.
			Assert.True(signed.CheckSignature(cert, true));
			return manifest;
		}
	}
}
