/*
 * Design-time support for a context menu command item: when one is newly created, its Caption
 * starts as its site name.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEContextMenuCommandItemDesigner : ComponentDesigner
	{
		private ADXIEContextMenuCommandItem contextMenuCommandItem;

		public ADXIEContextMenuCommandItemDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			contextMenuCommandItem = component as ADXIEContextMenuCommandItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Runs only for a new component, not one read back from code; a site named ctxCmd1
			// gets Caption ctxCmd1.
			contextMenuCommandItem.Caption = contextMenuCommandItem.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
