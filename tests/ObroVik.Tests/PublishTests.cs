using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The Publish button of the publish dialog, opened by the package's Publish command in
	/// the Visual Studio stand-in, publishes the MSI to a folder.
	/// </summary>
	public class PublishTests
	{
		/// <summary>
		/// Title of the message box the publish dialog ends with, whether it publishes or refuses.
		/// </summary>
		const string Caption = "ObroVik for Internet Explorer and .NET";

		[Fact]
		public void PublishesToAFolderAndKeepsEarlierVersions()
		{
			// Only msi takes MakeProject's return value; sln and projectDir are filled through the
			// out arguments.
			string sln, projectDir, msi = PublishDialogTests.MakeProject(out sln, out projectDir);
			string target = Path.Combine(Path.GetDirectoryName(projectDir), "site");
			NorbevanTests.MakeCertificate(projectDir);
			Assert.Equal("The project has just been published successfuly.", Publish(sln, target, Path.Combine(projectDir, "cert.pfx")));

			// Each publish puts its files under target\1033\<version>.
			string version = Path.Combine(target, "1033", "1.2.3");
			XmlDocument info = new XmlDocument();
			info.Load(Path.Combine(target, "version_info.xml"));
			XmlElement published = (XmlElement)info.SelectSingleNode("//version[@name='1.2.3']");
			Assert.Equal(PublishDialogTests.ProductCode, published.GetAttribute("productCode"));
			XmlElement files = (XmlElement)published.SelectSingleNode("files");
			Assert.Equal("MyAddon", files.GetAttribute("msi"));
			// The files element's hash is the MD5 of the downloader myaddon.exe, not of the MSI.
			Assert.Equal(Crypto.GetMD5FileHash(Path.Combine(version, "myaddon.exe")), files.GetAttribute("hash"));
			foreach (XmlElement file in published.SelectNodes("files/file"))
				Assert.Equal(Crypto.GetMD5FileHash(Path.Combine(version, file.InnerText)), file.GetAttribute("hash"));
			// Without this check the loop above could pass with no file checked.
			Assert.NotEmpty(published.SelectNodes("files/file"));

			// The downloader carries the product's data in its string table, and the component of the add-in.
			string downloader = Path.Combine(version, "myaddon.exe");
			// Reading the whole executable as UTF-16 lets the string table's entries show up as
			// substrings.
			string resources = Encoding.Unicode.GetString(File.ReadAllBytes(downloader));
			foreach (string data in new[] { "Test Addon", PublishDialogTests.ProductCode, "Internet Explorer", "1.2.3" })
				Assert.Contains(data, resources);
			// Run from projectDir so the relative cert.pem resolves.
			foreach (string signedFile in new[] { downloader, Path.Combine(version, "MyAddon.msi") })
				PublishDialogTests.Run(projectDir, "osslsigncode", "verify -CAfile cert.pem -in \"" + signedFile + "\"");

			// Rebuilding the MSI as 1.3.0 and publishing to the same target must add a version,
			// not replace 1.2.3.
			PublishDialogTests.MakeMsi(msi, "1.3.0");
			Assert.Equal("The project has just been published successfuly.", Publish(sln, target, Path.Combine(projectDir, "cert.pfx")));
			info.Load(Path.Combine(target, "version_info.xml"));
			// Sorted, so the order of the entries in the file does not matter.
			Assert.Equal(new[] { "1.2.3", "1.3.0" }, info.SelectNodes("//version").Cast<XmlElement>().Select(v => v.GetAttribute("name")).OrderBy(v => v).ToArray());
			Assert.True(File.Exists(Path.Combine(target, "1033", "1.3.0", "myaddon.exe")));
		}

		[Fact]
		public void AWebSiteIsNoPublishingLocation()
		{
			string sln, projectDir, msi = PublishDialogTests.MakeProject(out sln, out projectDir);
			NorbevanTests.MakeCertificate(projectDir);
			Assert.Equal("The 'Publishing location' field is not correctly formed.", Publish(sln, "http://example.test/addon/", Path.Combine(projectDir, "cert.pfx")));
		}

		/// <summary>Publishes the project's MSI to the location with the certificate; returns the message the dialog ends with.</summary>
		static string Publish(string sln, string location, string pfx)
		{
			// Stays null if the message box never appears, which fails the caller's assertion.
			string message = null;
			new UiRobot()
				.On<WebPublicationForm>(form =>
				{
					PublishDialogTests.SetText(form, "msiPublishingLocationText", location);
					PublishDialogTests.SetText(form, "msiCertFileText", pfx);
					// The password cert.pfx from MakeCertificate is opened with in the signing
					// tests too.
					PublishDialogTests.SetText(form, "msiCertPwdText", "secret");
					UiRobot.Named<Button>(form, "msiPublishButton").PerformClick();
				}, PublishDialogTests.MsiRead)
				.OnTitle(Caption, box => { message = UiRobot.All<Label>(box).First().Text; UiRobot.Click(box, "OK"); })
				.On<WebPublicationForm>(form => form.Close())
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "publish", "MyAddon")));
			return message;
		}
	}
}
