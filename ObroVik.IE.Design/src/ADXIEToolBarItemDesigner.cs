/*
 * Design-time support for a toolbar item: a newly created one gets MenuText equal to its site
 * name.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEToolBarItemDesigner : ComponentDesigner
	{
		private ADXIEToolBarItem toolBarItem;

		public ADXIEToolBarItemDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			toolBarItem = component as ADXIEToolBarItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Runs only when the item is first created; a site named toolBar1 gets MenuText
			// toolBar1.
			toolBarItem.MenuText = toolBarItem.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
