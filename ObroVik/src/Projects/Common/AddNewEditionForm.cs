using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>Asks for the name of a new edition.</summary>
	internal class AddNewEditionForm : Form
	{
		private TextBox tbName;
		private Button btnOk;

		public AddNewEditionForm()
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new Point(12, 15);
			label.Text = "Edition name:";
			tbName = new TextBox();
			tbName.Name = "tbName";
			tbName.Location = new Point(15, 38);
			tbName.Size = new Size(290, 23);
			// OK is enabled only for a trimmed name that is non-empty, has no comma and does not
			// start with '<'. EditEditionsForm.RenameEdition applies the same rule, so the two
			// must change together.
			tbName.TextChanged += delegate { btnOk.Enabled = EditionName.Length > 0 && EditionName.IndexOf(',') < 0 && !EditionName.StartsWith("<"); };
			btnOk = new Button();
			btnOk.Name = "btnOk";
			btnOk.Text = "OK";
			// Starts disabled, because the empty box fails the rule until the first TextChanged.
			btnOk.Enabled = false;
			btnOk.DialogResult = DialogResult.OK;
			btnOk.Location = new Point(149, 72);
			Button btnCancel = new Button();
			btnCancel.Name = "btnCancel";
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(230, 72);
			Controls.AddRange(new Control[] { label, tbName, btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			ClientSize = new Size(320, 108);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "New Edition";
		}

		/// <summary>The name entered; names with a comma or starting with '&lt;' are refused.</summary>
		public string EditionName
		{
			// Trimmed, so surrounding spaces neither pass the rule nor end up in the name.
			get { return tbName.Text.Trim(); }
		}
	}
}
