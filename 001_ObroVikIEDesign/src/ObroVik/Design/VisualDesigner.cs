using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace ObroVik.Design
{
	/// <summary>
	/// The embedded visual designer that the root designers build inside the IDE's designer frame
	/// (DesignerSurface with its panes). It is not part of this build yet: only the members the
	/// root designers call are here, and creating one fails, so a root designer that is offered
	/// the IDE's OLE frame reports that and shows its plain view.
	/// </summary>
	internal class VisualDesigner : IDisposable
	{
		public VisualDesigner(IOleServiceProvider services) : this(services, false)
		{
		}

		public VisualDesigner(IOleServiceProvider services, bool bottomPane)
		{
			throw new NotSupportedException("The embedded visual designer is not part of this build yet.");
		}

		public object View { get { return null; } }

		public bool IsHelpPanelVisible { get; set; }

		public void Initialize(object rootDesigner, Control vsView, IDesignerHost host, string windowName, bool topPanel, bool bottomPane)
		{
		}

		public void CutBeforeExecute(ref bool cancelDefault) { }
		public void CopyBeforeExecute(ref bool cancelDefault) { }
		public void PasteBeforeExecute(ref bool cancelDefault) { }
		public void DeleteBeforeExecute(ref bool cancelDefault) { }

		public void Dispose()
		{
		}
	}
}
