using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>The buttons of Utilities.MessageBox.</summary>
	internal enum MessageBoxExButtons
	{
		Ok
	}

	/// <summary>The icon of Utilities.MessageBox.</summary>
	internal enum MessageBoxExIcon
	{
		Information,
		Warning,
		Error
	}

	internal static partial class Utilities
	{
		/// <summary>
		/// Shows the product's message box centred on its owner (or the screen without one).
		/// </summary>
		public static DialogResult MessageBox(IWin32Window owner, string text, string caption, MessageBoxExButtons buttons, MessageBoxExIcon icon)
		{
			return MessageBox(owner, owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent, text, caption, buttons, icon);
		}

		/// <summary>
		/// Shows the product's message box: the icon, the text and the buttons in a fixed dialog
		/// placed at the given start position.
		/// </summary>
		public static DialogResult MessageBox(IWin32Window owner, FormStartPosition position, string text, string caption, MessageBoxExButtons buttons, MessageBoxExIcon icon)
		{
			using (Form form = new Form())
			{
				form.Text = caption;
				form.StartPosition = position;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				form.ShowInTaskbar = owner == null;
				form.AutoSize = true;
				form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
				form.Padding = new Padding(12);

				Icon systemIcon = SystemIcons.Information;
				if (icon == MessageBoxExIcon.Warning)
					systemIcon = SystemIcons.Warning;
				else if (icon == MessageBoxExIcon.Error)
					systemIcon = SystemIcons.Error;

				PictureBox picture = new PictureBox();
				picture.Image = systemIcon.ToBitmap();
				picture.Size = picture.Image.Size;
				picture.Location = new Point(12, 12);

				Label label = new Label();
				label.Text = text;
				label.AutoSize = true;
				label.MaximumSize = new Size(560, 0);
				label.Location = new Point(picture.Right + 12, 12);

				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.Location = new Point(Math.Max(label.Right, 200) - ok.Width, Math.Max(label.Bottom, picture.Bottom) + 12);

				form.Controls.AddRange(new Control[] { picture, label, ok });
				form.AcceptButton = ok;
				form.CancelButton = ok;
				return form.ShowDialog(owner);
			}
		}
	}
}
