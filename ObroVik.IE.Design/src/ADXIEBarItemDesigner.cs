/*
 * Design-time support for a bar item: when one is newly created, its MenuText is set to the name
 * it was sited under.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;
using ObroVik.IE;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEBarItemDesigner : ComponentDesigner
	{
		private ADXIEBarItem barItem;

		public ADXIEBarItemDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			barItem = component as ADXIEBarItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Runs only on fresh creation, not on load from code; a site named barItem1 gives
			// MenuText barItem1.
			barItem.MenuText = barItem.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
