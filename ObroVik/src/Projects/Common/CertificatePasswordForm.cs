using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>Asks for the password of a certificate file.</summary>
	internal class CertificatePasswordForm : Form
	{
		private TextBox tbPassword;
		private Button btnOk;
		private Button btnCancel;

		public CertificatePasswordForm()
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new Point(12, 15);
			label.Text = "Enter the password of the certificate file:";
			tbPassword = new TextBox();
			tbPassword.Name = "tbPassword";
			tbPassword.Location = new Point(15, 38);
			tbPassword.Size = new Size(290, 23);
			// Masks the typed characters.
			tbPassword.UseSystemPasswordChar = true;
			btnOk = new Button();
			btnOk.Name = "btnOk";
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;
			btnOk.Location = new Point(149, 72);
			btnCancel = new Button();
			btnCancel.Name = "btnCancel";
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(230, 72);
			Controls.AddRange(new Control[] { label, tbPassword, btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			ClientSize = new Size(320, 108);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Certificate Password";
		}

		public string Password
		{
			// Unlike edition names, this text is not trimmed, since spaces may belong to the
			// password. OK is always enabled, so an empty password can come back.
			get { return tbPassword.Text; }
		}
	}
}
