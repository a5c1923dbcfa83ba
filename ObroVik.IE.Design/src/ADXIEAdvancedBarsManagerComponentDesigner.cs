/*
 * Design-time support for a bars manager. It exposes the manager's Bars entries as associated
 * components and offers a single verb for editing Bars. Initialize must run first, because both
 * members read the manager it stores.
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
	public class ADXIEAdvancedBarsManagerComponentDesigner : ComponentDesigner
	{
		private DesignerVerbCollection verbCollection;
		private ADXIEAdvancedBarsManager manager;

		public ADXIEAdvancedBarsManagerComponentDesigner()
		{
		}
		
		public override ICollection AssociatedComponents
		{
			get 
			{
				// Returning the Bars entries lets the design host carry them along with the
				// manager, for example when the manager is copied.
				ArrayList associatedComponents = new ArrayList(manager.Bars.Count);
				foreach(ADXIEAdvancedBarItem item in manager.Bars)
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
				// The verb list is built once and cached. While Bars is null this returns null,
				// and the check is tried again on the next call.
				if (this.verbCollection == null && this.manager.Bars != null)
				{
					DesignerVerb[] verbs = new DesignerVerb[1];
					verbs[0] = new DesignerVerb("Edit Bar Items", new EventHandler(this.OnVerbControls));

					this.verbCollection = new DesignerVerbCollection(verbs);
				}

				return this.verbCollection;
			}
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			manager = component as ADXIEAdvancedBarsManager;
		}

		protected void OnVerbControls(object sender, EventArgs e)
		{
			// Passes this designer, the manager and the property name "Bars" to
			// EditorServiceContext.EditValue.
			ObroVik.Design.EditorServiceContext.EditValue(this, this.manager, "Bars");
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
