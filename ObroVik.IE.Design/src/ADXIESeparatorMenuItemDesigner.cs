/*
 * Design-time support for a separator menu item: it keeps a reference to the component and sets no
 * caption.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIESeparatorMenuItemDesigner : ComponentDesigner
	{
		private ADXIESeparatorMenuItem menuItem;

		public ADXIESeparatorMenuItemDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			menuItem = component as ADXIESeparatorMenuItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Only the base step runs, because a separator carries no caption to fill in.
			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
