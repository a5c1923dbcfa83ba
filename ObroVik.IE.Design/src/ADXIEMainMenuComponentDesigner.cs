/*
 * Design-time support for a main menu. It exposes the top-level Items as associated components and
 * offers one verb for editing Items. Initialize must have stored the menu before either member is
 * read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using ObroVik.Design;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEMainMenuComponentDesigner : ComponentDesigner
	{
		private DesignerVerbCollection verbCollection;
		private ADXIEMainMenu mainMenu;

		public ADXIEMainMenuComponentDesigner()
		{
		}
		
		public override ICollection AssociatedComponents
		{
			get 
			{
				// Only the top-level Items are listed here; nested popup children are not added by
				// this property.
				ArrayList associatedComponents = new ArrayList(mainMenu.Items.Count);
				foreach(ADXIEMainMenuItem item in mainMenu.Items)
				{
					associatedComponents.Add(item);
				}
				return associatedComponents;
			}
		}

		public override DesignerVerbCollection Verbs
		{
			get 
			{
				// The verb list is created once and cached. If Items is null, the property returns
				// null and tries again on the next call.
				if (this.verbCollection == null && this.mainMenu.Items != null)
				{
					DesignerVerb[] verbs = new DesignerVerb[1];
					verbs[0] = new DesignerVerb("Edit Items", new EventHandler(this.OnVerbControls));

					this.verbCollection = new DesignerVerbCollection(verbs);
				}

				return this.verbCollection;
			}
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			mainMenu = component as ADXIEMainMenu;
		}

		protected void OnVerbControls(object sender, EventArgs e)
		{
			// Passes this designer, the menu and the property name "Items" to
			// EditorServiceContext.EditValue.
			ObroVik.Design.EditorServiceContext.EditValue(this, this.mainMenu, "Items");
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public override void InitializeNewComponent(IDictionary defaultValues)
		{
			base.InitializeNewComponent(defaultValues);
		}
	}
}
