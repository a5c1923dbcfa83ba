/*
 * Design-time support for a popup menu item: a newly created one gets a Caption taken from its
 * site name.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEPopupMenuItemDesigner : ComponentDesigner
	{
		private ADXIEPopupMenuItem menuItem;

		public ADXIEPopupMenuItemDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			menuItem = component as ADXIEPopupMenuItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Applies only on fresh creation, not on load; a site named popup2 gives Caption
			// popup2.
			this.menuItem.Caption = this.menuItem.Site.Name;

			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
