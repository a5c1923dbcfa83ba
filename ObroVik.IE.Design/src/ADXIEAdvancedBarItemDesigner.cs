/*
 * Design-time support for an advanced bar item: it stores the component as an advanced bar item,
 * and when one is newly created its MenuText starts out as its site name.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;
using ObroVik.IE;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEAdvancedBarItemDesigner : ComponentDesigner
	{
		private ADXIEAdvancedBarItem taskPaneItem;

		public ADXIEAdvancedBarItemDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			taskPaneItem = component as ADXIEAdvancedBarItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// This runs only for a newly created component, not one loaded from code, so a
			// component sited as item1 gets MenuText item1.
			taskPaneItem.MenuText = taskPaneItem.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
