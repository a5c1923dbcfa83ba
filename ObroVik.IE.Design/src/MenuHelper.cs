using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.IE.Design {
	/// <summary>Draws an owner-drawn menu entry: the image column, the text and its shortcut, or a separator.</summary>
	internal class MenuHelper {
		/// <summary>
		/// The left column holds the images. The text starts after it, and the separator line
		/// starts at it.
		/// </summary>
		private const int ImageColumn = 24;
		private MenuItem menuItem;
		private Graphics graphics;
		private ImageList images;

		public MenuHelper(MenuItem menuItem, Graphics graphics, ImageList images) {
			this.menuItem = menuItem;
			this.graphics = graphics;
			this.images = images;
		}

		public bool IsSeperator() {
			return menuItem.Text == "-";
		}

		public int CalcHeight() {
			if (IsSeperator())
				return 5;
			// The font height plus 6 is raised to the image height plus 4 when the images are
			// taller. A 13-pixel font with 16-pixel images gives 20.
			int height = SystemInformation.MenuFont.Height + 6;
			if (images != null && images.ImageSize.Height + 4 > height)
				height = images.ImageSize.Height + 4;
			return height;
		}

		public int CalcWidth() {
			if (IsSeperator())
				return ImageColumn;
			// The width is the image column, 8 pixels of margin and the text. A shortcut adds a
			// 16-pixel gap plus its own width.
			int width = ImageColumn + 8 + (int)graphics.MeasureString(menuItem.Text, SystemInformation.MenuFont).Width;
			string shortcut = ShortcutText();
			if (shortcut.Length > 0)
				width += 16 + (int)graphics.MeasureString(shortcut, SystemInformation.MenuFont).Width;
			return width;
		}

		public void DrawBackground(Rectangle bounds, bool selected) {
			// A disabled item keeps the menu colour even while selected.
			Color back = (selected && menuItem.Enabled) ? SystemColors.Highlight : SystemColors.Menu;
			using (Brush brush = new SolidBrush(back))
				graphics.FillRectangle(brush, bounds);
		}

		public void DrawSeperator(Rectangle bounds) {
			int y = bounds.Top + bounds.Height / 2;
			graphics.DrawLine(SystemPens.ControlDark, bounds.Left + ImageColumn, y, bounds.Right, y);
		}

		public void DrawMenu(Rectangle bounds, bool selected, int imageIndex) {
			// An index of -1, or one past the list, draws no image, only the text.
			if (images != null && imageIndex >= 0 && imageIndex < images.Images.Count) {
				int top = bounds.Top + (bounds.Height - images.ImageSize.Height) / 2;
				if (menuItem.Enabled)
					images.Draw(graphics, bounds.Left + 4, top, imageIndex);
				else
					ControlPaint.DrawImageDisabled(graphics, images.Images[imageIndex], bounds.Left + 4, top, SystemColors.Menu);
			}
			Color fore = !menuItem.Enabled ? SystemColors.GrayText : (selected ? SystemColors.HighlightText : SystemColors.MenuText);
			Rectangle text = new Rectangle(bounds.Left + ImageColumn + 4, bounds.Top, bounds.Width - ImageColumn - 8, bounds.Height);
			TextRenderer.DrawText(graphics, menuItem.Text, SystemInformation.MenuFont, text, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
			// The shortcut shares the text rectangle but is aligned right. When there is no
			// shortcut, an empty string is drawn.
			TextRenderer.DrawText(graphics, ShortcutText(), SystemInformation.MenuFont, text, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
		}

		private string ShortcutText() {
			// Empty when the shortcut is None or hidden, so CalcWidth adds no gap for it.
			if (menuItem.Shortcut == Shortcut.None || !menuItem.ShowShortcut)
				return string.Empty;
			return new KeysConverter().ConvertToString((Keys)menuItem.Shortcut);
		}
	}
}
