using System.IO;
using System.Windows.Forms;
using System.Xml;
using ObroVik.Projects.Common;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>The package's Sign command opens the signing options on the selected project.</summary>
	public class SignDialogTests
	{
		[Fact]
		public void NewTestCertificateIsWrittenToSignFileAndLoadsBack()
		{
			// The project Demo keeps its signing options in dir\Demo\Demo.sign.
			string dir = TestEnv.NewTempDir(), sln = TestEnv.MakeSolution(dir, "Demo");
			string pfx = Path.Combine(dir, "test.pfx"), signFile = Path.Combine(dir, "Demo", "Demo.sign");
			string loadedIssuedTo = null;
			new UiRobot()
				.On<SignForm>(form =>
				{
					UiRobot.Named<CheckBox>(form, "chkSign").Checked = true;
					UiRobot.Click(form, "Create Test Certificate...");
				})
				.OnTitle("Save As", dialog => UiRobot.ChooseFile(dialog, pfx))
				.On<SignForm>(form => UiRobot.Click(form, "OK"))
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "sign", "Demo")));

			var options = new XmlDocument();
			options.Load(signFile);
			// The enabled attribute comes from the chkSign box checked above.
			Assert.Equal("true", options.DocumentElement.GetAttribute("enabled"));
			Assert.Equal(pfx, options.SelectSingleNode("//certificatePath").InnerText);
			// issuedTo is taken from the newly made certificate, so only its presence is checked.
			Assert.NotEqual("", options.SelectSingleNode("//issuedTo").InnerText);

			// The dialog is reopened; the handler waits until the details show a certificate
			// rather than "(none)", so the sign file was loaded, and cancels so nothing is
			// rewritten.
			new UiRobot()
				.On<SignForm>(form =>
				{
					loadedIssuedTo = IssuedTo(form);
					UiRobot.Click(form, "Cancel");
				}, form => IssuedTo(form) != "(none)")
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "sign", "Demo")));
			Assert.Equal(options.SelectSingleNode("//issuedTo").InnerText, loadedIssuedTo);
		}

		[Fact]
		public void PfxMadeAsTheReadmeSaysIsAccepted()
		{
			string dir = TestEnv.NewTempDir(), sln = TestEnv.MakeSolution(dir, "Demo");
			// openssl's certificate carries no key usage, only the key identifiers (2.5.29.35 among them).
			NorbevanTests.MakeCertificate(dir);
			string pfx = Path.Combine(dir, "cert.pfx"), issuedTo = null;
			new UiRobot()
				.On<SignForm>(form =>
				{
					UiRobot.Named<CheckBox>(form, "chkSign").Checked = true;
					UiRobot.Click(form, "Select from File...");
				})
				.OnTitle("Open", dialog => UiRobot.ChooseFile(dialog, pfx))
				.On<CertificatePasswordForm>(form =>
				{
					UiRobot.Named<TextBox>(form, "tbPassword").Text = "secret";
					UiRobot.Click(form, "OK");
				})
				.On<SignForm>(form => { issuedTo = IssuedTo(form); UiRobot.Click(form, "OK"); }, form => IssuedTo(form) != "(none)")
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "sign", "Demo")));

			Assert.Equal("ObroVik-Test", issuedTo);
			var options = new XmlDocument();
			options.Load(Path.Combine(dir, "Demo", "Demo.sign"));
			Assert.Equal(pfx, options.SelectSingleNode("//certificatePath").InnerText);
			Assert.Equal("ObroVik-Test", options.SelectSingleNode("//issuedTo").InnerText);
		}

		internal static string IssuedTo(SignForm form)
		{
			// Second column of the first row in the details list; it reads "(none)" until a
			// certificate is loaded.
			return UiRobot.Named<ListView>(form, "detailsView").Items[0].SubItems[1].Text;
		}

		[Fact]
		public void WrongPfxPasswordIsRefused()
		{
			string dir = TestEnv.NewTempDir(), sln = TestEnv.MakeSolution(dir, "Demo");
			NorbevanTests.MakeCertificate(dir);
			string error = null;
			// Starts true, so the assertion passes only if the form reports its OK button as
			// disabled.
			bool okEnabled = true;
			new UiRobot()
				.On<SignForm>(form =>
				{
					UiRobot.Named<CheckBox>(form, "chkSign").Checked = true;
					UiRobot.Click(form, "Select from File...");
				})
				.OnTitle("Open", dialog => UiRobot.ChooseFile(dialog, Path.Combine(dir, "cert.pfx")))
				.On<CertificatePasswordForm>(form =>
				{
					UiRobot.Named<TextBox>(form, "tbPassword").Text = "wrong";
					UiRobot.Click(form, "OK");
				})
				.OnTitle("ObroVik for Internet Explorer", box => { error = box.Text; UiRobot.Click(box, "OK"); })
				.On<SignForm>(form => { okEnabled = UiRobot.Named<Button>(form, "btnOk").Enabled; UiRobot.Click(form, "Cancel"); })
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "sign", "Demo")));

			Assert.NotNull(error);
			Assert.False(okEnabled);
			// The dialog was cancelled after the refusal, so no sign file may exist.
			Assert.False(File.Exists(Path.Combine(dir, "Demo", "Demo.sign")));
		}
	}
}
