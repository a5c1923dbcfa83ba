using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Chooses the custom action: an assembly and, among its public ClickTwice modules, the class
	/// that runs.
	/// </summary>
	internal class CustomActionsForm : Form
	{
		/// <summary>
		/// Full name of the type passed to Utilities.CollectAssemblyPublicTypes, which picks the
		/// classes offered.
		/// </summary>
		private const string ModuleBaseType = "ObroVik.Deployment.OBDELIXClickTwiceModule";
		public TextBox CAAssemblyText;
		public ComboBox CAClassNameDropDown;

		public CustomActionsForm(IApplicationContext context)
		{
			Label assemblyLabel = new Label();
			assemblyLabel.AutoSize = true;
			assemblyLabel.Location = new Point(12, 12);
			assemblyLabel.Text = "Custom action assembly:";
			CAAssemblyText = new TextBox();
			CAAssemblyText.Name = "CAAssemblyText";
			CAAssemblyText.Location = new Point(15, 32);
			CAAssemblyText.Size = new Size(330, 23);
			Button browse = new Button();
			browse.Name = "btnBrowse";
			browse.Text = "...";
			browse.Location = new Point(348, 31);
			browse.Size = new Size(31, 25);
			browse.Click += new EventHandler(browse_Click);
			Label classLabel = new Label();
			classLabel.AutoSize = true;
			classLabel.Location = new Point(12, 64);
			classLabel.Text = "Class name:";
			CAClassNameDropDown = new ComboBox();
			CAClassNameDropDown.Name = "CAClassNameDropDown";
			CAClassNameDropDown.Location = new Point(15, 84);
			CAClassNameDropDown.Size = new Size(364, 23);
			// The list is rebuilt each time it opens, so an assembly path typed by hand is picked
			// up too.
			CAClassNameDropDown.DropDown += delegate { ListModules(); };
			Button btnOk = new Button();
			btnOk.Name = "btnOk";
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;
			btnOk.Location = new Point(223, 120);
			Button btnCancel = new Button();
			btnCancel.Name = "btnCancel";
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(304, 120);
			Controls.AddRange(new Control[] { assemblyLabel, CAAssemblyText, browse, classLabel, CAClassNameDropDown, btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			ClientSize = new Size(392, 156);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Custom Actions";
		}

		private void browse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Assemblies (*.dll)|*.dll|All files (*.*)|*.*";
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					CAAssemblyText.Text = dialog.FileName;
					ListModules();
				}
			}
		}

		/// <summary>Offers the assembly's public ClickTwice modules, keeping the class name typed.</summary>
		private void ListModules()
		{
			string path = CAAssemblyText.Text.Trim();
			string types;
			// If the file is missing or the types cannot be read, the list and the typed class
			// name stay as they were.
			if (!File.Exists(path) || !Utilities.CollectAssemblyPublicTypes(path, ModuleBaseType, out types))
				return;
			// Saved before Clear, because clearing the items can also reset the combo box text.
			string text = CAClassNameDropDown.Text;
			CAClassNameDropDown.Items.Clear();
			// The type names come back separated by ';'. Empty entries are dropped, so "A.X;B.Y;"
			// gives two items.
			foreach (string type in types.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				CAClassNameDropDown.Items.Add(type);
			// The first module is selected only when modules were found and the typed name is
			// empty or not one of them. Otherwise the typed name is put back.
			if (CAClassNameDropDown.Items.Count > 0 && (String.IsNullOrEmpty(text) || CAClassNameDropDown.FindStringExact(text) < 0))
				CAClassNameDropDown.SelectedIndex = 0;
			else
				CAClassNameDropDown.Text = text;
		}
	}
}
