using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ObroVik.IE.Design
{
	/// <summary>The About box of the designers: the product, its version and the status of its registration.</summary>
	public class About : Form
	{
		private Label statusLabel;

		public About()
		{
			Text = "About ObroVik for Internet Explorer and .NET";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 130);
			Label product = new Label { Text = "ObroVik for Internet Explorer and .NET", Location = new Point(12, 12), AutoSize = true, Font = new Font(Font, FontStyle.Bold) };
			// The version is that of the assembly this form is in, read when the box is built.
			Label version = new Label { Text = "Version: " + Assembly.GetExecutingAssembly().GetName().Version, Location = new Point(12, 38), AutoSize = true };
			statusLabel = new Label { Location = new Point(12, 60), AutoSize = true };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 95) };
			Controls.AddRange(new Control[] { product, version, statusLabel, ok });
			// Enter and Esc both press OK, and its DialogResult closes the box when it is shown
			// modally.
			AcceptButton = CancelButton = ok;
		}

		/// <summary>The registration status shown in the box.</summary>
		public string Status
		{
			// Write-only: the caller sets the text once, and "Status: " is prefixed to it here.
			set { statusLabel.Text = "Status: " + value; }
		}
	}
}
