using EnvDTE;

namespace ObroVik.IE.Design
{
	public partial class IEModuleDesigner
	{
		/// <summary>Joins the cut, copy, paste and delete handlers to the IDE's Edit commands.</summary>
		private void ConnectEditCommands()
		{
			ProjectItem projectItem = GetService(typeof(ProjectItem)) as ProjectItem;
			// Without a ProjectItem nothing is joined. A non-null cutEvent means all four are
			// joined already, so a second call adds no handler twice.
			if (projectItem == null || cutEvent != null)
				return;
			cutEvent = EditCommands.Join(projectItem.DTE, EditCommands.Ids[0], CutBeforeExecute);
			copyEvent = EditCommands.Join(projectItem.DTE, EditCommands.Ids[1], CopyBeforeExecute);
			pasteEvent = EditCommands.Join(projectItem.DTE, EditCommands.Ids[2], PasteBeforeExecute);
			deleteEvent = EditCommands.Join(projectItem.DTE, EditCommands.Ids[3], DeleteBeforeExecute);
		}

		private void DisconnectEditCommands()
		{
			// ConnectEditCommands sets all four events together, so cutEvent alone tells whether
			// there is anything to detach.
			if (cutEvent == null)
				return;
			cutEvent.BeforeExecute -= CutBeforeExecute;
			copyEvent.BeforeExecute -= CopyBeforeExecute;
			pasteEvent.BeforeExecute -= PasteBeforeExecute;
			deleteEvent.BeforeExecute -= DeleteBeforeExecute;
			cutEvent = copyEvent = pasteEvent = deleteEvent = null;
		}
	}
}
