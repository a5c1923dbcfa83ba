using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The publish preferences: installer UI, downloader window, warnings, XML signing,
	/// multi-language prerequisites, the editions the version supports and the FTP credentials.
	/// </summary>
	internal class PreferencesForm : Form
	{
		public CheckBox ChkSilentInstall;
		public CheckBox ChkSilentUninstall;
		public CheckBox ChkDownloaderWindow;
		public CheckBox ChkShowAppsWarning;
		public CheckBox ChkSign;
		public CheckBox ChkMultiLangPrerequisites;
		public CheckBox ChkFTPAnonymous;
		public CheckBox ChkFTPPassive;
		public TextBox WebPageTbx;
		public TextBox FTPUserNameTbx;
		public TextBox FTPPasswordTbx;
		private CheckedListBox editionsList;

		public PreferencesForm()
		{
			// y is the top of the next row and every helper moves it down (check box 24, text box
			// 28), so the order of these calls is the order on screen.
			int y = 12;
			ChkSilentInstall = AddCheckBox("ChkSilentInstall", "Install silently (no installer UI)", ref y);
			ChkSilentUninstall = AddCheckBox("ChkSilentUninstall", "Uninstall silently (no installer UI)", ref y);
			ChkDownloaderWindow = AddCheckBox("ChkDownloaderWindow", "Show the downloader window", ref y);
			ChkShowAppsWarning = AddCheckBox("ChkShowAppsWarning", "Warn about running applications", ref y);
			ChkSign = AddCheckBox("ChkSign", "Sign version_info.xml", ref y);
			ChkMultiLangPrerequisites = AddCheckBox("ChkMultiLangPrerequisites", "Prerequisites for every language of the installer", ref y);
			WebPageTbx = AddTextBox("WebPageTbx", "Web page:", ref y);
			Label editionsLabel = new Label();
			editionsLabel.AutoSize = true;
			editionsLabel.Location = new Point(12, y);
			editionsLabel.Text = "Supported editions:";
			editionsList = new CheckedListBox();
			editionsList.Name = "editionsList";
			editionsList.CheckOnClick = true;
			editionsList.Location = new Point(12, y + 20);
			editionsList.Size = new Size(356, 64);
			Controls.Add(editionsLabel);
			Controls.Add(editionsList);
			// 92 covers the label (20), the 64-high list and an 8 pixel gap before the FTP rows.
			y += 92;
			FTPUserNameTbx = AddTextBox("FTPUserNameTbx", "FTP user name:", ref y);
			FTPPasswordTbx = AddTextBox("FTPPasswordTbx", "FTP password:", ref y);
			FTPPasswordTbx.UseSystemPasswordChar = true;
			ChkFTPAnonymous = AddCheckBox("ChkFTPAnonymous", "Anonymous FTP", ref y);
			ChkFTPPassive = AddCheckBox("ChkFTPPassive", "Passive FTP mode", ref y);
			Button btnOk = new Button();
			btnOk.Name = "btnOk";
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;
			// The buttons sit 6 below the last row; the client height y + 42 leaves room for their
			// default height of 23 plus a margin.
			btnOk.Location = new Point(212, y + 6);
			Button btnCancel = new Button();
			btnCancel.Name = "btnCancel";
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(293, y + 6);
			Controls.Add(btnOk);
			Controls.Add(btnCancel);
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			ClientSize = new Size(380, y + 42);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Preferences";
		}

		private CheckBox AddCheckBox(string name, string text, ref int y)
		{
			CheckBox box = new CheckBox();
			box.Name = name;
			box.Text = text;
			box.AutoSize = true;
			box.Location = new Point(12, y);
			Controls.Add(box);
			y += 24;
			return box;
		}

		private TextBox AddTextBox(string name, string text, ref int y)
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new Point(12, y + 3);
			label.Text = text;
			TextBox box = new TextBox();
			box.Name = name;
			box.Location = new Point(120, y);
			box.Size = new Size(248, 23);
			Controls.Add(label);
			Controls.Add(box);
			y += 28;
			return box;
		}

		/// <summary>
		/// Lists the editions (comma-separated in all) and checks the supported ones, or the current
		/// one when none is listed as supported.
		/// </summary>
		public void SetEditions(string current, string supported, string all)
		{
			editionsList.Items.Clear();
			// With nothing listed as supported only the current edition is checked, e.g. supported
			// "" and current "Pro" checks just Pro. Names are matched exactly and
			// case-sensitively, with no trimming.
			List<string> checkedNames = new List<string>(String.IsNullOrEmpty(supported) ? new string[] { current } : supported.Split(','));
			// A null list of editions gives an empty list, and empty entries such as those from
			// ",," are dropped.
			foreach (string edition in (all ?? String.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				editionsList.Items.Add(edition, checkedNames.Contains(edition));
		}

		/// <summary>The checked editions, comma-separated.</summary>
		public string SupportedEditions
		{
			get
			{
				List<string> names = new List<string>();
				foreach (object item in editionsList.CheckedItems)
					names.Add((string)item);
				// Joined in list order with no spaces; no checked edition gives an empty string.
				return String.Join(",", names.ToArray());
			}
		}
	}
}
