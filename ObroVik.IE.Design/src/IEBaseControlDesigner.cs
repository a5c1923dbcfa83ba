using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms.Design;
using EnvDTE;

namespace ObroVik.IE.Design
{
	/// <summary>
	/// Base of the root designers of the bar and toolbar modules, bars, toolbars and advanced bars
	/// (UserControl roots): a parent control designer that holds the designed control in a design
	/// frame, so that the control's Parent is what the subclasses show as their view. It joins the
	/// subclass's CutBeforeExecute, CopyBeforeExecute, PasteBeforeExecute and DeleteBeforeExecute
	/// handlers to the IDE's Edit commands and adds keyboard shortcuts.
	/// </summary>
	[ComVisible(false)]
	public class IEBaseControlDesigner : ParentControlDesigner
	{
		private System.Windows.Forms.Panel frame;
		private CommandEvents[] editEvents;
		private _dispCommandEvents_BeforeExecuteEventHandler[] editHandlers;

		public IEBaseControlDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			frame = new System.Windows.Forms.Panel();
			frame.AutoScroll = true;
			frame.Controls.Add(Control);
			ConnectEditCommands();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && frame != null)
			{
				frame.Controls.Remove(Control);
				frame.Dispose();
				frame = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>The designed control, which the designer's frame holds.</summary>
		protected override IComponent ParentComponent
		{
			get { return Component; }
		}

		/// <summary>Joins the designer's edit handlers (found by name) to the IDE's Edit commands.</summary>
		protected void ConnectEditCommands()
		{
			ProjectItem projectItem = GetService(typeof(ProjectItem)) as ProjectItem;
			if (projectItem == null || editEvents != null)
				return;
			editEvents = new CommandEvents[EditCommands.Handlers.Length];
			editHandlers = new _dispCommandEvents_BeforeExecuteEventHandler[EditCommands.Handlers.Length];
			for (int i = 0; i < EditCommands.Handlers.Length; i++)
			{
				MethodInfo method = GetType().GetMethod(EditCommands.Handlers[i], BindingFlags.Instance | BindingFlags.NonPublic);
				if (method == null)
					continue;
				editHandlers[i] = (_dispCommandEvents_BeforeExecuteEventHandler)Delegate.CreateDelegate(typeof(_dispCommandEvents_BeforeExecuteEventHandler), this, method);
				editEvents[i] = EditCommands.Join(projectItem.DTE, EditCommands.Ids[i], editHandlers[i]);
			}
		}

		protected void DisconnectEditCommands()
		{
			if (editEvents == null)
				return;
			for (int i = 0; i < editEvents.Length; i++)
				if (editEvents[i] != null)
					editEvents[i].BeforeExecute -= editHandlers[i];
			editEvents = null;
			editHandlers = null;
		}

		/// <summary>Respond to the "Add Keyboard Shortcut" verb</summary>
		protected void OnVerbAddShortcut(object sender, EventArgs e)
		{
			IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type type = host.GetType("ObroVik.IE.ADXIEKeyboardShortcut");
				if (type != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIEKeyboardShortcut..."))
					{
						IComponent component = host.CreateComponent(type);
						transaction.Commit();
						ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;
						if (selectionService != null)
							selectionService.SetSelectedComponents(new IComponent[] { component });
					}
				}
			}
		}
	}

	/// <summary>The IDE's Edit commands that the root designers take over for the visual designer.</summary>
	internal static class EditCommands
	{
		/// <summary>The standard command set of Visual Studio (guidVSStd97).</summary>
		public const string Guid = "{5EFC7975-14BC-11CF-9B2B-00AA00573819}";
		/// <summary>Edit.Cut, Edit.Copy, Edit.Paste and Edit.Delete.</summary>
		public static readonly int[] Ids = { 16, 15, 26, 17 };
		public static readonly string[] Handlers = { "CutBeforeExecute", "CopyBeforeExecute", "PasteBeforeExecute", "DeleteBeforeExecute" };

		public static CommandEvents Join(DTE dte, int id, _dispCommandEvents_BeforeExecuteEventHandler handler)
		{
			CommandEvents events = dte.Events.get_CommandEvents(Guid, id);
			events.BeforeExecute += handler;
			return events;
		}
	}
}
