/*
 * Draws the small picture shown beside a command's large image index in the property grid. For an
 * ADXIECustomCommand the picture comes from its owner's LargeImages list. An index past the end
 * shows the last image. A negative index, a missing list or host, or any other kind of instance
 * draws a black X instead.
 */
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.IE.Design {
	/// <summary>
	///   Large Image Index Editor
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class ADXIELargeImageIndexEditor : UITypeEditor {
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
						imgList = command.Collection.Owner.LargeImages;
					}
					if ((imgList != null) && (imgList.Images.Count > 0)) {
						// Clamp example: with 3 images, an index of 5 shows Images[2].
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
				// The two lines of the X run corner to corner, 1 pixel inside pe.Bounds.
				pe.Graphics.DrawLine(System.Drawing.Pens.Black, pe.Bounds.X + 1, pe.Bounds.Y + 1, pe.Bounds.Right - 1, pe.Bounds.Bottom - 1);
				pe.Graphics.DrawLine(System.Drawing.Pens.Black, pe.Bounds.Right - 1, pe.Bounds.Y + 1, pe.Bounds.X + 1, pe.Bounds.Bottom - 1);
			}
			else {
				pe.Graphics.DrawImage(img, pe.Bounds);
			}
		}
	}
}
