/*
 * Design-time support for a menu item: a newly created one gets a Caption taken from its site
 * name.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEMenuItemDesigner : ComponentDesigner
	{
		private ADXIEMenuItem menuItem;

		public ADXIEMenuItemDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			menuItem = component as ADXIEMenuItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Runs only for new components, so a site named menuItem1 starts with Caption
			// menuItem1.
			this.menuItem.Caption = this.menuItem.Site.Name;

			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
