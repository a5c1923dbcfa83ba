using System;
using System.Windows.Forms;

namespace ObroVik.ToolbarControls
{
	/// <summary>
	/// The dialog that OBDELIXExceptionManager fills: what happened, where, the details and up to
	/// three buttons whose captions it sets.
	/// </summary>
	internal partial class OBDELIXErrorForm : Form
	{
		public OBDELIXErrorForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Closes the dialog with the result that the clicked button's caption stands for.
		/// </summary>
		private void btn_Click(object sender, EventArgs e)
		{
			switch (((Button)sender).Text)
			{
				case "&Abort": this.DialogResult = DialogResult.Abort; break;
				case "&Retry": this.DialogResult = DialogResult.Retry; break;
				case "&Ignore": this.DialogResult = DialogResult.Ignore; break;
				case "OK":
				case "Continue": this.DialogResult = DialogResult.OK; break;
				case "&Yes": this.DialogResult = DialogResult.Yes; break;
				case "&No": this.DialogResult = DialogResult.No; break;
				default: this.DialogResult = DialogResult.Cancel; break;
			}
		}
	}
}
