using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Renames and deletes editions. The caller fills View; IsDirty tells whether the list changed
	/// and CurrentEditionName follows the current edition through a rename (empty once deleted).
	/// </summary>
	internal class EditEditionsForm : Form
	{
		public ListView View;
		private Button btnRename;
		private Button btnDelete;
		private string currentEditionName = String.Empty;
		private bool isDirty = false;

		public EditEditionsForm()
		{
			View = new ListView();
			View.Name = "View";
			View.View = System.Windows.Forms.View.List;
			// In-place label edits are routed through RenameEdition by View_AfterLabelEdit.
			View.LabelEdit = true;
			View.MultiSelect = false;
			View.HideSelection = false;
			View.Location = new Point(12, 12);
			View.Size = new Size(220, 180);
			View.AfterLabelEdit += new LabelEditEventHandler(View_AfterLabelEdit);
			btnRename = new Button();
			btnRename.Name = "btnRename";
			btnRename.Text = "Rename";
			btnRename.Location = new Point(242, 12);
			// Only starts the in-place edit. The naming rule is applied when the edit is
			// committed.
			btnRename.Click += delegate { if (View.SelectedItems.Count > 0) View.SelectedItems[0].BeginEdit(); };
			btnDelete = new Button();
			btnDelete.Name = "btnDelete";
			btnDelete.Text = "Delete";
			btnDelete.Location = new Point(242, 42);
			btnDelete.Click += new EventHandler(btnDelete_Click);
			Button btnClose = new Button();
			btnClose.Name = "btnClose";
			btnClose.Text = "Close";
			btnClose.DialogResult = DialogResult.OK;
			btnClose.Location = new Point(242, 167);
			Controls.AddRange(new Control[] { View, btnRename, btnDelete, btnClose });
			AcceptButton = btnClose;
			CancelButton = btnClose;
			ClientSize = new Size(330, 204);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Edit Editions";
		}

		public bool IsDirty
		{
			get { return isDirty; }
		}

		public string CurrentEditionName
		{
			get { return currentEditionName; }
		}

		/// <summary>
		/// Call after View is filled, since only items already present can be selected. A null name
		/// counts as empty.
		/// </summary>
		public void SetCurrentEditionName(string name)
		{
			currentEditionName = name ?? String.Empty;
			foreach (ListViewItem item in View.Items)
				item.Selected = item.Text == currentEditionName;
		}

		/// <summary>Renames an edition; an empty name, a name in use or one with a comma is refused.</summary>
		public void RenameEdition(ListViewItem item, string newName)
		{
			newName = (newName ?? String.Empty).Trim();
			// Same rule as AddNewEditionForm. An unchanged name is not a change, so IsDirty stays
			// false.
			if (newName.Length == 0 || newName.IndexOf(',') >= 0 || newName.StartsWith("<") || newName == item.Text)
				return;
			// Duplicates are compared exactly and case-sensitively, so "Pro" and "pro" can both
			// exist.
			foreach (ListViewItem other in View.Items)
				if (other != item && other.Text == newName)
					return;
			if (item.Text == currentEditionName)
				currentEditionName = newName;
			item.Text = newName;
			isDirty = true;
		}

		private void View_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// The edit is always cancelled so the ListView never applies the raw label.
			// RenameEdition writes the trimmed name, or leaves the old text when the name is
			// refused.
			e.CancelEdit = true;
			// Label is null when the edit ended without a new text.
			if (e.Label != null)
				RenameEdition(View.Items[e.Item], e.Label);
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			if (View.SelectedItems.Count == 0)
				return;
			ListViewItem item = View.SelectedItems[0];
			// Deleting the current edition leaves CurrentEditionName empty.
			if (item.Text == currentEditionName)
				currentEditionName = String.Empty;
			View.Items.Remove(item);
			isDirty = true;
		}
	}
}
