using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// A certificate that Mono's certmgr put into the current user's store, chosen through
	/// "Select from Store" in the signing options and in the publish dialog (the certificate dialogs'
	/// stand-in, Stubs.CryptUI), shown by "More Details" and used.
	/// </summary>
	public class StoreCertificateTests
	{
		[Fact]
		public void ChosenFromTheStoreInBothDialogsAndUsed()
		{
			string sln, projectDir, msi = PublishDialogTests.MakeProject(out sln, out projectDir);
			// A fresh name per run, so Choose, which matches by name, can only pick this run's
			// certificate.
			string name = "ObroVik-Store-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			X509Certificate2 cert = NorbevanTests.MakeCertificate(projectDir, name);
			string target = Path.Combine(Path.GetDirectoryName(projectDir), "site");
			// Both dialogs run inside this block, while the store entry from AddToUserStore is
			// held.
			using (TestEnv.AddToUserStore(projectDir))
			{
				string details = null, description = null, message = null;
				new UiRobot()
					.On<SignForm>(form =>
					{
						UiRobot.Named<CheckBox>(form, "chkSign").Checked = true;
						UiRobot.Click(form, "Select from Store...");
					})
					.OnTitle("Windows Security", window => Choose(window, name))
					.On<SignForm>(form => UiRobot.Click(form, "More Details..."), form => SignDialogTests.IssuedTo(form) == name)
					.OnTitle("Certificate", window => { details = UiRobot.Named<TextBox>(window, "details").Text; UiRobot.Click(window, "OK"); })
					.On<SignForm>(form => UiRobot.Click(form, "OK"))
					.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "sign", "MyAddon")));
				Assert.Contains("CN=" + name, details);
				Assert.Contains(cert.Thumbprint, details);
				var options = new XmlDocument();
				options.Load(Path.Combine(projectDir, "MyAddon.sign"));
				// The sign file keeps the thumbprint; its hex case may differ, hence the
				// ignore-case comparison.
				Assert.Equal(cert.Thumbprint, options.SelectSingleNode("//certificateHash").InnerText, StringComparer.OrdinalIgnoreCase);

				new UiRobot()
					.On<WebPublicationForm>(form =>
					{
						PublishDialogTests.SetText(form, "msiPublishingLocationText", target);
						UiRobot.Named<Button>(form, "msiCertStoreButton").PerformClick();
					}, PublishDialogTests.MsiRead)
					.OnTitle("Windows Security", window => Choose(window, name))
					.On<WebPublicationForm>(form =>
					{
						// When the certificate comes from the store, this field holds a
						// description of it, not a file path.
						description = PublishDialogTests.Text(form, "msiCertFileText");
						UiRobot.Named<Button>(form, "msiPublishButton").PerformClick();
					}, form => PublishDialogTests.Text(form, "msiCertFileText").Contains(name))
					.OnTitle("ObroVik for Internet Explorer and .NET", box => { message = UiRobot.MessageText(box); UiRobot.Click(box, "OK"); })
					.On<WebPublicationForm>(form => form.Close())
					.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "publish", "MyAddon")));
				Assert.Equal("Issued To: " + name + "; Expiration Date: " + cert.GetExpirationDateString(), description);
				Assert.Equal("The project has just been published successfuly.", message);
				string version = Path.Combine(target, "1033", "1.2.3");
				// Both the downloader and the MSI must be signed with the store certificate and
				// verify against cert.pem.
				foreach (string signedFile in new[] { Path.Combine(version, "myaddon.exe"), Path.Combine(version, "MyAddon.msi") })
					PublishDialogTests.Run(projectDir, "osslsigncode", "verify -CAfile cert.pem -in \"" + signedFile + "\"");
			}
		}

		/// <summary>Chooses the certificate issued to the name in the selection window, then OK.</summary>
		static void Choose(Form window, string name)
		{
			// Selects only the matching item and deselects every other.
			foreach (ListViewItem item in UiRobot.Named<ListView>(window, "certificates").Items)
				item.Selected = item.Text == name;
			UiRobot.Click(window, "OK");
		}
	}
}
