/*
 * Design-time support for a main menu item: it reports every nested menu item under it, at all
 * depths, as associated components so they stay bound to it in the designer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEMainMenuItemComponentDesigner : ComponentDesigner
	{
		private ADXIEMainMenuItem mainMenuItem;

		public ADXIEMainMenuItemComponentDesigner()
		{
		}

		/// <summary>
		/// A depth-first walk. Each item is added before its popup children, so A(popup: B,
		/// C(popup: D)) yields A, B, C, D. Empty popups are skipped.
		/// </summary>
		private void AddItems(ADXIEMenuItemCollection items, ArrayList list)
		{
			foreach(ADXIECustomMenuItem item in items)
			{
				list.Add(item);

				if(item is ADXIEPopupMenuItem)
				{
					if(((item as ADXIEPopupMenuItem).Items).Count > 0)
						AddItems((item as ADXIEPopupMenuItem).Items, list);
				}
			}
		}
		
		public override ICollection AssociatedComponents
		{
			get 
			{
				// The initial capacity is only the top-level count; the list grows as nested items
				// are appended.
				ArrayList associatedComponents = new ArrayList(mainMenuItem.Items.Count);
				foreach(ADXIECustomMenuItem item in mainMenuItem.Items)
				{
					associatedComponents.Add(item);

					if(item is ADXIEPopupMenuItem)
					{
						if(((item as ADXIEPopupMenuItem).Items).Count > 0)
							AddItems((item as ADXIEPopupMenuItem).Items, associatedComponents);
					}
				}
				return associatedComponents;
			}
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			mainMenuItem = component as ADXIEMainMenuItem;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
