/*
 * A minimal component designer: its constructor, Initialize and Dispose only defer to
 * ComponentDesigner, so it adds no verbs, services or behavior of its own.
 */
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

namespace ObroVik.IE.Design
{
	[ComVisible(false)]
	public class IEShortcutsDesigner : ComponentDesigner
	{
		public IEShortcutsDesigner() : base()
		{
		}

		public override void Initialize(System.ComponentModel.IComponent component)
		{
			base.Initialize(component);
		}

		protected override void Dispose(bool disposing)
		{			
			base.Dispose(disposing);
		}
	}
}
