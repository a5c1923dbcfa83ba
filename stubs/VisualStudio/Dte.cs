// Stand-in for Visual Studio: the DTE object, its windows, commands and selection. Only the
// members that the add-in calls work; every other member throws NotImplementedException.
using System;
using System.Collections.Generic;
using EnvDTE;

namespace Stubs.VisualStudio
{
	/// <summary>The IDE's automation object over one solution kept on disk.</summary>
	class Ide : _DTE
	{
		internal readonly SolutionFile solution;
		internal readonly List<object> selection = new List<object>();
		internal readonly IdeEvents events = new IdeEvents();
		IdeWindow main, active;
		readonly Dictionary<string, IdeWindow> toolWindows = new Dictionary<string, IdeWindow>(StringComparer.OrdinalIgnoreCase);

		public Ide()
		{
			solution = new SolutionFile(this);
		}

		public string RegistryRoot => @"Software\Microsoft\VisualStudio\" + Version;
		/// <summary>
		/// Fixed in this stub, where Visual Studio reports the version of the running IDE;
		/// RegistryRoot above is built from it.
		/// </summary>
		public string Version => "14.0";
		public bool SuppressUI { get; set; }
		public Solution Solution => solution;
		public EnvDTE.Windows Windows => new WindowList(this);
		public Commands Commands => new CommandList(this);
		public Events Events => events;
		public SelectedItems SelectedItems => new Selection(this);

		/// <summary>The IDE's main window: a form that is created the first time it is asked for.</summary>
		public Window MainWindow => main ?? (main = new IdeWindow(this, new System.Windows.Forms.Form { Text = "Microsoft Visual Studio", ShowInTaskbar = false }));

		/// <summary>The window activated last; the main window while no other was.</summary>
		public Window ActiveWindow => active ?? MainWindow;

		/// <summary>The projects of the selection: selected projects, or the projects of selected items.</summary>
		public object ActiveSolutionProjects
		{
			get
			{
				List<object> projects = new List<object>();
				foreach (object o in selection)
				{
					object p = o is FileItem ? ((FileItem)o).ContainingProject : o;
					if (!projects.Contains(p)) projects.Add(p);
				}
				return projects.ToArray();
			}
		}

		/// <summary>
		/// Only File.SaveAll runs in this stub: every other name throws ArgumentException and
		/// CommandArgs is ignored. Visual Studio runs any named command that is available.
		/// </summary>
		public void ExecuteCommand(string CommandName, string CommandArgs = "")
		{
			if (!String.Equals(CommandName, "File.SaveAll", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Command \"" + CommandName + "\" is not available.");
			solution.SaveAll();
		}

		internal IdeWindow ToolWindow(string kind)
		{
			IdeWindow w;
			if (!toolWindows.TryGetValue(kind, out w)) toolWindows[kind] = w = new IdeWindow(this, null);
			return w;
		}

		internal void Activated(IdeWindow w)
		{
			active = w;
		}

		/// <summary>How many times a document was opened; each one is told on the console.</summary>
		internal int documentsOpened;

		internal void DocumentOpened(string file, string viewKind)
		{
			documentsOpened++;
			Console.WriteLine("Opened " + file + (viewKind == Constants.vsViewKindDesigner ? " in the designer" : viewKind == Constants.vsViewKindTextView ? " in the text editor" : ""));
		}

		string DTE.Name { get => throw new NotImplementedException(); }
		string DTE.FileName { get => throw new NotImplementedException(); }
		object DTE.CommandBars { get => throw new NotImplementedException(); }
		AddIns DTE.AddIns { get => throw new NotImplementedException(); }
		vsDisplay DTE.DisplayMode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		Properties DTE.get_Properties(string Category, string Page) => throw new NotImplementedException();
		string DTE.CommandLineArguments { get => throw new NotImplementedException(); }
		bool DTE.get_IsOpenFile(string ViewKind, string FileName) => throw new NotImplementedException();
		DTE DTE.DTE { get => throw new NotImplementedException(); }
		int DTE.LocaleID { get => throw new NotImplementedException(); }
		WindowConfigurations DTE.WindowConfigurations { get => throw new NotImplementedException(); }
		Documents DTE.Documents { get => throw new NotImplementedException(); }
		Document DTE.ActiveDocument { get => throw new NotImplementedException(); }
		Globals DTE.Globals { get => throw new NotImplementedException(); }
		StatusBar DTE.StatusBar { get => throw new NotImplementedException(); }
		string DTE.FullName { get => throw new NotImplementedException(); }
		bool DTE.UserControl { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		ObjectExtenders DTE.ObjectExtenders { get => throw new NotImplementedException(); }
		Find DTE.Find { get => throw new NotImplementedException(); }
		vsIDEMode DTE.Mode { get => throw new NotImplementedException(); }
		ItemOperations DTE.ItemOperations { get => throw new NotImplementedException(); }
		UndoContext DTE.UndoContext { get => throw new NotImplementedException(); }
		Macros DTE.Macros { get => throw new NotImplementedException(); }
		DTE DTE.MacrosIDE { get => throw new NotImplementedException(); }
		DTE DTE.Application { get => throw new NotImplementedException(); }
		ContextAttributes DTE.ContextAttributes { get => throw new NotImplementedException(); }
		SourceControl DTE.SourceControl { get => throw new NotImplementedException(); }
		Debugger DTE.Debugger { get => throw new NotImplementedException(); }
		string DTE.Edition { get => throw new NotImplementedException(); }
		void DTE.Quit() => throw new NotImplementedException();
		object DTE.GetObject(string Name) => throw new NotImplementedException();
		Window DTE.OpenFile(string ViewKind, string FileName) => throw new NotImplementedException();
		wizardResult DTE.LaunchWizard(string VSZFile, ref object[] ContextParams) => throw new NotImplementedException();
		string DTE.SatelliteDllPath(string Path, string Name) => throw new NotImplementedException();
	}

	/// <summary>A window of the IDE: the main window (with its form), a tool window or a document view.</summary>
	class IdeWindow : Window
	{
		readonly Ide dte;
		readonly System.Windows.Forms.Form form;

		internal IdeWindow(Ide dte, System.Windows.Forms.Form form)
		{
			this.dte = dte;
			this.form = form;
		}

		/// <summary>What the window shows: a document view's designer host, once a designer is loaded in it.</summary>
		internal object content;

		public IntPtr HWnd => form.Handle;
		public bool Visible { get; set; }
		public object Object => content;

		public void Activate()
		{
			Visible = true;
			dte.Activated(this);
		}

		EnvDTE.Windows Window.Collection { get => throw new NotImplementedException(); }
		int Window.Left { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		int Window.Top { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		int Window.Width { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		int Window.Height { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		vsWindowState Window.WindowState { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		vsWindowType Window.Type { get => throw new NotImplementedException(); }
		LinkedWindows Window.LinkedWindows { get => throw new NotImplementedException(); }
		Window Window.LinkedWindowFrame { get => throw new NotImplementedException(); }
		string Window.Kind { get => throw new NotImplementedException(); }
		string Window.ObjectKind { get => throw new NotImplementedException(); }
		object Window.get_DocumentData(string bstrWhichData) => throw new NotImplementedException();
		ProjectItem Window.ProjectItem { get => throw new NotImplementedException(); }
		Project Window.Project { get => throw new NotImplementedException(); }
		DTE Window.DTE { get => throw new NotImplementedException(); }
		Document Window.Document { get => throw new NotImplementedException(); }
		object Window.Selection { get => throw new NotImplementedException(); }
		bool Window.Linkable { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		string Window.Caption { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		bool Window.IsFloating { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		bool Window.AutoHides { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		ContextAttributes Window.ContextAttributes { get => throw new NotImplementedException(); }
		void Window.SetFocus() => throw new NotImplementedException();
		void Window.SetKind(vsWindowType eKind) => throw new NotImplementedException();
		void Window.Detach() => throw new NotImplementedException();
		void Window.Attach(System.IntPtr lWindowHandle) => throw new NotImplementedException();
		void Window.Close(vsSaveChanges SaveChanges) => throw new NotImplementedException();
		void Window.SetSelectionContainer(ref object[] Objects) => throw new NotImplementedException();
		void Window.SetTabPicture(object Picture) => throw new NotImplementedException();
	}

	/// <summary>
	/// Item takes only a string here, so an integer index fails the cast; Visual Studio's
	/// Windows.Item also takes a 1-based index.
	/// </summary>
	class WindowList : EnvDTE.Windows
	{
		readonly Ide dte;

		internal WindowList(Ide dte)
		{
			this.dte = dte;
		}

		/// <summary>A tool window, by its kind (a vsWindowKind* GUID).</summary>
		public Window Item(object index) => dte.ToolWindow((string)index);

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => throw new NotImplementedException();
		int EnvDTE.Windows.Count { get => throw new NotImplementedException(); }
		DTE EnvDTE.Windows.DTE { get => throw new NotImplementedException(); }
		DTE EnvDTE.Windows.Parent { get => throw new NotImplementedException(); }
		System.Collections.IEnumerator EnvDTE.Windows.GetEnumerator() => throw new NotImplementedException();
		Window EnvDTE.Windows.CreateToolWindow(AddIn AddInInst, string ProgID, string Caption, string GuidPosition, ref object DocObj) => throw new NotImplementedException();
		Window EnvDTE.Windows.CreateLinkedWindowFrame(Window Window1, Window Window2, vsLinkedWindowType Link) => throw new NotImplementedException();
	}

	class CommandList : Commands
	{
		readonly Ide dte;

		internal CommandList(Ide dte)
		{
			this.dte = dte;
		}

		/// <summary>The commands the IDE runs through ExecuteCommand: File.SaveAll.</summary>
		public Command Item(object index, int ID = -1)
		{
			// Only File.SaveAll is found here and ID is ignored, while Visual Studio finds any
			// named command.
			if (!"File.SaveAll".Equals(index as string, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Command \"" + index + "\" not found.");
			return new IdeCommand(dte);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => throw new NotImplementedException();
		DTE Commands.DTE { get => throw new NotImplementedException(); }
		DTE Commands.Parent { get => throw new NotImplementedException(); }
		int Commands.Count { get => throw new NotImplementedException(); }
		void Commands.Add(string Guid, int ID, ref object Control) => throw new NotImplementedException();
		void Commands.Raise(string Guid, int ID, ref object CustomIn, ref object CustomOut) => throw new NotImplementedException();
		void Commands.CommandInfo(object CommandBarControl, out string Guid, out int ID) => throw new NotImplementedException();
		System.Collections.IEnumerator Commands.GetEnumerator() => throw new NotImplementedException();
		Command Commands.AddNamedCommand(AddIn AddInInstance, string Name, string ButtonText, string Tooltip, bool MSOButton, int Bitmap, ref object[] ContextUIGUIDs, int vsCommandDisabledFlagsValue) => throw new NotImplementedException();
		object Commands.AddCommandBar(string Name, vsCommandBarType Type, object CommandBarParent, int Position) => throw new NotImplementedException();
		void Commands.RemoveCommandBar(object CommandBar) => throw new NotImplementedException();
	}

	class IdeCommand : Command
	{
		readonly Ide dte;

		internal IdeCommand(Ide dte)
		{
			this.dte = dte;
		}

		/// <summary>Saving all is available while a solution is open.</summary>
		public bool IsAvailable => dte.solution.Opened;

		string Command.Name { get => throw new NotImplementedException(); }
		Commands Command.Collection { get => throw new NotImplementedException(); }
		DTE Command.DTE { get => throw new NotImplementedException(); }
		string Command.Guid { get => throw new NotImplementedException(); }
		int Command.ID { get => throw new NotImplementedException(); }
		object Command.Bindings { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		string Command.LocalizedName { get => throw new NotImplementedException(); }
		object Command.AddControl(object Owner, int Position) => throw new NotImplementedException();
		void Command.Delete() => throw new NotImplementedException();
	}

	/// <summary>The items selected in Solution Explorer: projects and project items.</summary>
	class Selection : SelectedItems
	{
		readonly Ide dte;

		internal Selection(Ide dte)
		{
			this.dte = dte;
		}

		public int Count => dte.selection.Count;
		public SelectedItem Item(object index) => new SelectionItem(dte.selection[(int)index - 1]);

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => throw new NotImplementedException();
		DTE SelectedItems.Parent { get => throw new NotImplementedException(); }
		DTE SelectedItems.DTE { get => throw new NotImplementedException(); }
		bool SelectedItems.MultiSelect { get => throw new NotImplementedException(); }
		SelectionContainer SelectedItems.SelectionContainer { get => throw new NotImplementedException(); }
		System.Collections.IEnumerator SelectedItems.GetEnumerator() => throw new NotImplementedException();
	}

	class SelectionItem : SelectedItem
	{
		readonly object item;

		internal SelectionItem(object item)
		{
			this.item = item;
		}

		public Project Project => item as Project;
		public ProjectItem ProjectItem => item as ProjectItem;

		SelectedItems SelectedItem.Collection { get => throw new NotImplementedException(); }
		DTE SelectedItem.DTE { get => throw new NotImplementedException(); }
		string SelectedItem.Name { get => throw new NotImplementedException(); }
		short SelectedItem.InfoCount { get => throw new NotImplementedException(); }
		object SelectedItem.get_Info(short index) => throw new NotImplementedException();
	}
}
