/*
 * Design-time support for a context menu separator item: it stores the component but sets no
 * caption or text.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEContextMenuSeparatorItemDesigner : ComponentDesigner
	{
		private ADXIEContextMenuSeparatorItem contextMenuSeparatorItem;

		public ADXIEContextMenuSeparatorItemDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			contextMenuSeparatorItem = component as ADXIEContextMenuSeparatorItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Unlike the command and popup designers, this assigns no caption and only defers to
			// the base behaviour.
			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
