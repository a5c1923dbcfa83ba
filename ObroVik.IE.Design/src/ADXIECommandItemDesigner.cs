/*
 * Design-time support for a command item: a newly created one gets its Caption from its site name.
 */
using System.Collections;
using System.ComponentModel.Design;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIECommandItemDesigner : ComponentDesigner
	{
		private ADXIECommandItem commandItem;

		public ADXIECommandItemDesigner()
		{
		}

		public override void Initialize(System.ComponentModel.IComponent component)
		{
			base.Initialize(component);
			commandItem = component as ADXIECommandItem;
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			// Set before the base call. This path runs only for a newly created component, so a
			// site named cmd1 gives Caption cmd1.
			commandItem.Caption = commandItem.Site.Name;
			base.InitializeNewComponent(defaultValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
