// Stand-in for Visual Studio: the IDE's automation events. Only the command events work (the
// add-in's designers take over the Edit commands through them); every other member throws
// NotImplementedException.
using System;
using System.Collections.Generic;
using EnvDTE;

namespace Stubs.VisualStudio
{
	class IdeEvents : Events
	{
		readonly Dictionary<string, IdeCommandEvents> commandEvents = new Dictionary<string, IdeCommandEvents>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The events of one command (its command set and id), the same object each time it is asked for.</summary>
		public CommandEvents get_CommandEvents(string Guid = "{00000000-0000-0000-0000-000000000000}", int ID = 0)
		{
			IdeCommandEvents events;
			if (!commandEvents.TryGetValue(Guid + ":" + ID, out events))
				commandEvents[Guid + ":" + ID] = events = new IdeCommandEvents();
			return events;
		}

		/// <summary>Runs a command as the IDE does: BeforeExecute handlers first; true when one of them cancels the default action.</summary>
		internal bool Raise(string guid, int id)
		{
			IdeCommandEvents events;
			bool cancel = false;
			if (commandEvents.TryGetValue(guid + ":" + id, out events) && events.Before != null)
				events.Before(guid, id, null, null, ref cancel);
			return cancel;
		}

		BuildEvents Events.BuildEvents { get => throw new NotImplementedException(); }
		DTEEvents Events.DTEEvents { get => throw new NotImplementedException(); }
		DebuggerEvents Events.DebuggerEvents { get => throw new NotImplementedException(); }
		FindEvents Events.FindEvents { get => throw new NotImplementedException(); }
		ProjectItemsEvents Events.MiscFilesEvents { get => throw new NotImplementedException(); }
		SelectionEvents Events.SelectionEvents { get => throw new NotImplementedException(); }
		SolutionEvents Events.SolutionEvents { get => throw new NotImplementedException(); }
		ProjectItemsEvents Events.SolutionItemsEvents { get => throw new NotImplementedException(); }
		CommandBarEvents Events.get_CommandBarEvents(object CommandBarControl) => throw new NotImplementedException();
		DocumentEvents Events.get_DocumentEvents(Document Document) => throw new NotImplementedException();
		OutputWindowEvents Events.get_OutputWindowEvents(string Pane) => throw new NotImplementedException();
		TaskListEvents Events.get_TaskListEvents(string Filter) => throw new NotImplementedException();
		TextEditorEvents Events.get_TextEditorEvents(TextDocument TextDocumentFilter) => throw new NotImplementedException();
		WindowEvents Events.get_WindowEvents(Window WindowFilter) => throw new NotImplementedException();
		object Events.GetObject(string Name) => throw new NotImplementedException();
	}

	class IdeCommandEvents : CommandEvents
	{
		internal _dispCommandEvents_BeforeExecuteEventHandler Before;

		public event _dispCommandEvents_BeforeExecuteEventHandler BeforeExecute
		{
			add { Before += value; }
			remove { Before -= value; }
		}

		event _dispCommandEvents_AfterExecuteEventHandler _dispCommandEvents_Event.AfterExecute { add => throw new NotImplementedException(); remove => throw new NotImplementedException(); }
	}
}
