using System;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>Shows the add-in's errors to the user, over the window given.</summary>
	internal static class OBDELIXExceptionManager
	{
		private const string Caption = "ObroVik for Internet Explorer";

		public enum UserErrorDefaultButton
		{
			Default,
			Button1,
			Button2,
			Button3
		}

		/// <summary>
		/// Same as ShowDialog with an OK button, except that the result is discarded.
		/// </summary>
		public static void ShowError(IWin32Window owner, Exception ex)
		{
			ShowDialog(owner, ex);
		}

		public static DialogResult ShowDialog(IWin32Window owner, Exception ex)
		{
			return ShowDialog(owner, ex, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static DialogResult ShowDialog(IWin32Window owner, Exception ex, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return ShowDialog(owner, ex, buttons, icon, UserErrorDefaultButton.Default);
		}

		public static DialogResult ShowDialog(IWin32Window owner, Exception ex, MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			// Both Default and Button1 map to the first button.
			MessageBoxDefaultButton button = MessageBoxDefaultButton.Button1;
			if (defaultButton == UserErrorDefaultButton.Button2)
				button = MessageBoxDefaultButton.Button2;
			else if (defaultButton == UserErrorDefaultButton.Button3)
				button = MessageBoxDefaultButton.Button3;
			// Only ex.Message is shown. Inner exceptions and the stack trace are not.
			return MessageBox.Show(owner, ex.Message, Caption, buttons, icon, button);
		}
	}
}
