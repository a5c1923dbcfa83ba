// Stand-in for Windows' certificate dialogs (cryptui.dll), which X509Certificate2UI opens and Mono does
// not implement (its SelectFromCollection and DisplayCertificate throw NotImplementedException). Outside
// Windows, ObroVik.dll's WinAPI hands those two calls here. The selection is a plain window listing the
// certificates it is given (issued to, issued by, expiration date): OK returns the chosen ones, Cancel
// none. The details window shows the certificate's text (X509Certificate2.ToString(true)).
using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Stubs
{
	public static class CryptUI
	{
		/// <summary>As X509Certificate2UI.SelectFromCollection: the certificates the user chose, none on Cancel.</summary>
		public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message,
			X509SelectionFlag selectionFlag, IntPtr hwndParent)
		{
			if (certificates == null) throw new ArgumentNullException("certificates");
			var chosen = new X509Certificate2Collection();
			using (Form form = NewWindow(title, 560, 320))
			{
				var list = new ListView { Name = "certificates", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true,
					HideSelection = false, MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection };
				list.Columns.Add("Issued To", 190);
				list.Columns.Add("Issued By", 190);
				list.Columns.Add("Expiration Date", 140);
				foreach (X509Certificate2 certificate in certificates)
					list.Items.Add(new ListViewItem(new[] { certificate.GetNameInfo(X509NameType.SimpleName, false),
						certificate.GetNameInfo(X509NameType.SimpleName, true), certificate.NotAfter.ToShortDateString() }) { Tag = certificate });
				if (list.Items.Count > 0) list.Items[0].Selected = true;
				list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
				form.Controls.Add(list);
				form.Controls.Add(new Label { Text = message, Dock = DockStyle.Top, Height = 30, TextAlign = ContentAlignment.MiddleLeft });
				AddButtons(form, true);
				if (form.ShowDialog(Control.FromHandle(hwndParent)) == DialogResult.OK)
					foreach (ListViewItem item in list.SelectedItems)
						chosen.Add((X509Certificate2)item.Tag);
			}
			return chosen;
		}

		/// <summary>As X509Certificate2UI.DisplayCertificate: a window with the certificate's fields.</summary>
		public static void DisplayCertificate(X509Certificate2 certificate, IntPtr hwndParent)
		{
			if (certificate == null) throw new ArgumentNullException("certificate");
			using (Form form = NewWindow("Certificate", 600, 460))
			{
				form.Controls.Add(new TextBox { Name = "details", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true,
					ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9),
					Text = certificate.ToString(true).Replace("\r\n", "\n").Replace("\n", Environment.NewLine) });
				AddButtons(form, false);
				// OK has the focus, so the text does not show as selected.
				form.ActiveControl = (Control)form.AcceptButton;
				form.ShowDialog(Control.FromHandle(hwndParent));
			}
		}

		static Form NewWindow(string title, int width, int height)
		{
			return new Form { Text = title, ClientSize = new Size(width, height), StartPosition = FormStartPosition.CenterParent,
				MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
		}

		/// <summary>OK (and Cancel right of it) in a row at the bottom right.</summary>
		static void AddButtons(Form form, bool cancel)
		{
			var row = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
			if (cancel)
			{
				var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
				row.Controls.Add(cancelButton);
				form.CancelButton = cancelButton;
			}
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			row.Controls.Add(ok);
			form.AcceptButton = ok;
			if (!cancel) form.CancelButton = ok;
			form.Controls.Add(row);
		}
	}
}
