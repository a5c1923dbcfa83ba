/*
 * Paints the preview next to a command's normal image index in the property grid, taking the image
 * from the owning collection's NormalImages list. An index beyond the list is clamped to its last
 * image. A negative index, no designer host, no list, an empty list or an instance that is not an
 * ADXIECustomCommand gives a black X.
 */
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.IE.Design {
	/// <summary>
	///   Normal Image Index Editor
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class ADXIENormalImageIndexEditor : UITypeEditor {
		public override bool GetPaintValueSupported(ITypeDescriptorContext context) {
			return true;
		}

		public override void PaintValue(System.Drawing.Design.PaintValueEventArgs pe) {
			System.Drawing.Image img = null;
			int imageIndex = (int)pe.Value;
			System.Windows.Forms.ImageList imgList = null;
			if (pe.Context.Instance != null && imageIndex >= 0) {
				IDesignerHost host = pe.Context.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (host != null) {
					if (pe.Context.Instance is ADXIECustomCommand) {
						ADXIECustomCommand command = pe.Context.Instance as ADXIECustomCommand;
						imgList = command.Collection.Owner.NormalImages;
					}
					if ((imgList != null) && (imgList.Images.Count > 0)) {
						// Example: with 4 images, index 2 shows Images[2], while index 9 falls to
						// Images[3].
						if (imgList.Images.Count > imageIndex) {
							img = imgList.Images[imageIndex];
						}
						else {
							img = imgList.Images[imgList.Images.Count - 1];
						}
					}
				}
			}
			if ((imageIndex < 0) || (img == null)) {
				// A diagonal from top-left to bottom-right, then one from top-right to
				// bottom-left, each inset 1 pixel.
				pe.Graphics.DrawLine(System.Drawing.Pens.Black, pe.Bounds.X + 1, pe.Bounds.Y + 1, pe.Bounds.Right - 1, pe.Bounds.Bottom - 1);
				pe.Graphics.DrawLine(System.Drawing.Pens.Black, pe.Bounds.Right - 1, pe.Bounds.Y + 1, pe.Bounds.X + 1, pe.Bounds.Bottom - 1);
			}
			else {
				pe.Graphics.DrawImage(img, pe.Bounds);
			}
		}
	}
}
