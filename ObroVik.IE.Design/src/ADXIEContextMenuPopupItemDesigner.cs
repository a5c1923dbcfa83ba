/*
 * Design-time support for a context menu popup item: a newly created popup gets a Caption equal to
 * its site name.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEContextMenuPopupItemDesigner : ComponentDesigner
	{
		private ADXIEContextMenuPopupItem contextMenuPopupItem;

		public ADXIEContextMenuPopupItemDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			contextMenuPopupItem = component as ADXIEContextMenuPopupItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Applies only on fresh creation; a popup sited as popup1 is shown with Caption popup1
			// until it is edited.
			contextMenuPopupItem.Caption = contextMenuPopupItem.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
