// Stand-in for Visual Studio: the designer of a component, as the IDE opens a module, bar or
// toolbar of an add-in project in its designer. A DesignSurface loads the component as its root;
// the IDE's services the designers ask for stand behind it (the UI service with the IDE's styles,
// names for new components, types from the project's references, the project item of the
// designed file, whose DTE is this IDE, its OLE service provider and its event binding), and its
// view is shown in a plain window with the Edit commands, the verbs and a Properties window.
//   VisualStudio.exe [open <solution>] design <component type>
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using EnvDTE;

namespace Stubs.VisualStudio
{
	static class Designer
	{
		/// <summary>Opens a component type of ObroVik.IE (ADXIEModule, ADXIEBar...) in its designer until its window is closed.</summary>
		internal static void Open(string typeName)
		{
			TypeResolver types = new TypeResolver();
			Type type = types.GetType("ObroVik.IE." + typeName, true, false);
			ServiceContainer services = new ServiceContainer();
			services.AddService(typeof(IUIService), new UIService());
			services.AddService(typeof(INameCreationService), new NameCreator());
			services.AddService(typeof(ITypeResolutionService), types);
			services.AddService(typeof(ObroVik.Design.IOleServiceProvider), new OleServices(services));
			services.AddService(typeof(IEventBindingService), new EventBindings());
			FileItem item = null;
			if (Program.Dte.solution.projects.Count > 0)
			{
				// The designed file is an item of the first project, which is selected.
				ProjectFile project = Program.Dte.solution.projects[0];
				item = new FileItem(project, typeName + ".cs");
				services.AddService(typeof(ProjectItem), item);
				Program.Dte.selection.Clear();
				Program.Dte.selection.Add(project);
			}
			DesignSurface surface = new DesignSurface(services);
			IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
			Exception error = null;
			try
			{
				surface.BeginLoad(type);
			}
			catch (Exception ex)
			{
				error = ex;
			}
			if (error != null || surface.LoadErrors.Count > 0)
			{
				// A designer that failed to initialize may fail again when it is disposed: the
				// surface is left as it is.
				GC.SuppressFinalize(surface);
				throw new InvalidOperationException("The designer of " + type + " did not load.", error ?? System.Linq.Enumerable.FirstOrDefault(System.Linq.Enumerable.OfType<Exception>(surface.LoadErrors)));
			}
			using (surface)
			{
				if (item != null)
				{
					IdeWindow window = (IdeWindow)item.Open();
					window.content = host;
					window.Activate();
				}
				using (DesignWindow form = new DesignWindow(surface, host, typeName))
					form.ShowDialog();
			}
		}
	}

	/// <summary>The document window of a designer: its view, the Edit commands and the designer's verbs.</summary>
	class DesignWindow : Form
	{
		readonly IDesignerHost host;
		readonly DesignSurface surface;

		internal DesignWindow(DesignSurface surface, IDesignerHost host, string name)
		{
			this.host = host;
			Text = name + " [Design]";
			ClientSize = new Size(860, 560);
			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem edit = new ToolStripMenuItem("Edit");
			edit.DropDownItems.Add(EditCommand("Cut", 16, StandardCommands.Cut));
			edit.DropDownItems.Add(EditCommand("Copy", 15, StandardCommands.Copy));
			edit.DropDownItems.Add(EditCommand("Paste", 26, StandardCommands.Paste));
			edit.DropDownItems.Add(EditCommand("Delete", 17, StandardCommands.Delete));
			ToolStripMenuItem verbs = new ToolStripMenuItem("Designer");
			// The IDE reads the designer's verbs as it opens the designer, before its view shows.
			ListVerbs(verbs);
			verbs.DropDownOpening += (s, e) => ListVerbs(verbs);
			menu.Items.AddRange(new ToolStripItem[] { edit, verbs });
			// The Properties window: the selected components, whose sites give the converters and editors the designer's services.
			PropertyGrid properties = new PropertyGrid { Dock = DockStyle.Right, Width = 220, SelectedObject = host.RootComponent };
			ISelectionService selection = (ISelectionService)host.GetService(typeof(ISelectionService));
			selection.SelectionChanged += (s, e) => properties.SelectedObjects = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<object>(selection.GetSelectedComponents()));
			Controls.Add(properties);
			Controls.Add(menu);
			MainMenuStrip = menu;
			this.surface = surface;
		}

		/// <summary>The window is up before the designer's view goes into it, as in the IDE.</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Control view = (Control)surface.View;
			view.Dock = DockStyle.Fill;
			Controls.Add(view);
			view.BringToFront();
		}

		/// <summary>The view belongs to the designer, which disposes it with the surface: the closed window lets it go.</summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Control view = (Control)surface.View;
			view.Visible = false;
			Controls.Remove(view);
			base.OnFormClosed(e);
		}

		/// <summary>An Edit command: the IDE's command events first (the designers take it over there), then the designer's own command.</summary>
		ToolStripMenuItem EditCommand(string name, int id, CommandID command)
		{
			return new ToolStripMenuItem(name, null, (s, e) =>
			{
				if (!Program.Dte.events.Raise("{5EFC7975-14BC-11CF-9B2B-00AA00573819}", id))
					((IMenuCommandService)host.GetService(typeof(IMenuCommandService)))?.GlobalInvoke(command);
			});
		}

		/// <summary>The verbs, as the IDE's menu command service offers them: the selected component's designer's, then the root designer's.</summary>
		void ListVerbs(ToolStripMenuItem menu)
		{
			menu.DropDownItems.Clear();
			IComponent selected = ((ISelectionService)host.GetService(typeof(ISelectionService))).PrimarySelection as IComponent;
			ArrayList verbs = new ArrayList();
			if (selected != null && selected != host.RootComponent)
				verbs.AddRange(host.GetDesigner(selected).Verbs);
			verbs.AddRange(host.GetDesigner(host.RootComponent).Verbs);
			foreach (DesignerVerb verb in verbs)
			{
				DesignerVerb v = verb;
				menu.DropDownItems.Add(new ToolStripMenuItem(v.Text, null, (s, e) => Run(v)) { Checked = v.Checked, Enabled = v.Enabled });
			}
		}

		/// <summary>Runs a verb; what goes wrong is shown to the user, as the IDE does.</summary>
		void Run(DesignerVerb verb)
		{
			try
			{
				verb.Invoke();
			}
			catch (Exception ex)
			{
				while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
				((IUIService)host.GetService(typeof(IUIService))).ShowError(ex);
			}
		}
	}

	/// <summary>The IDE's OLE service provider, as it hands it to a designer: it answers what the IDE answers to a caller in this process, which asks it directly (not through QueryService, the COM way).</summary>
	class OleServices : ObroVik.Design.IOleServiceProvider, IServiceProvider
	{
		readonly IServiceProvider ide;

		internal OleServices(IServiceProvider ide)
		{
			this.ide = ide;
		}

		public object GetService(Type serviceType) => serviceType == typeof(ObroVik.Design.IOleServiceProvider) ? null : ide.GetService(serviceType);

		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject) => throw new NotImplementedException();
	}

	/// <summary>
	/// The IDE's event binding: a component's event is bound, through the event's property, to a handler
	/// named after the component and the event ("adxieBarModule1_Load"); showing the code prints the
	/// handler that the IDE would open in the code window.
	/// </summary>
	class EventBindings : IEventBindingService
	{
		// The designed class's handlers with their event types, and the handler of each component's event.
		readonly Hashtable methods = new Hashtable();
		readonly Hashtable handlers = new Hashtable();

		public string CreateUniqueMethodName(IComponent component, EventDescriptor e)
		{
			string name = component.Site.Name + "_" + e.Name, unique = name;
			for (int n = 1; methods.Contains(unique); n++)
				unique = name + n;
			return unique;
		}

		public ICollection GetCompatibleMethods(EventDescriptor e)
		{
			ArrayList compatible = new ArrayList();
			foreach (DictionaryEntry method in methods)
				if ((Type)method.Value == e.EventType)
					compatible.Add(method.Key);
			return compatible;
		}

		public PropertyDescriptor GetEventProperty(EventDescriptor e) => new EventProperty(this, e);

		public bool ShowCode(IComponent component, EventDescriptor e)
		{
			Console.WriteLine("Show code: " + handlers[Tuple.Create((object)component, e.Name)]);
			return true;
		}

		public EventDescriptor GetEvent(PropertyDescriptor property) => throw new NotImplementedException();
		public PropertyDescriptorCollection GetEventProperties(EventDescriptorCollection events) => throw new NotImplementedException();
		public bool ShowCode() => throw new NotImplementedException();
		public bool ShowCode(int lineNumber) => throw new NotImplementedException();

		/// <summary>An event as a property: its value is the name of the handler bound to it.</summary>
		class EventProperty : PropertyDescriptor
		{
			readonly EventBindings bindings;
			readonly EventDescriptor e;

			internal EventProperty(EventBindings bindings, EventDescriptor e) : base(e.Name, null)
			{
				this.bindings = bindings;
				this.e = e;
			}

			public override Type ComponentType => e.ComponentType;
			public override Type PropertyType => typeof(string);
			public override bool IsReadOnly => false;
			public override bool CanResetValue(object component) => false;
			public override void ResetValue(object component) => throw new NotImplementedException();
			public override bool ShouldSerializeValue(object component) => GetValue(component) != null;
			public override object GetValue(object component) => bindings.handlers[Tuple.Create(component, e.Name)];

			public override void SetValue(object component, object value)
			{
				bindings.handlers[Tuple.Create(component, e.Name)] = value;
				bindings.methods[value] = e.EventType;
			}
		}
	}

	/// <summary>The IDE's UI service: its dialogs and messages, and the styles of its theme.</summary>
	class UIService : IUIService
	{
		readonly Hashtable styles = new Hashtable();

		public UIService()
		{
			styles["DialogFont"] = SystemFonts.DialogFont;
			styles["HighlightColor"] = SystemColors.Highlight;
			styles["VsColorToolWindowBorder"] = SystemColors.ControlDark;
			styles["VsToolWindowRenderer"] = new ToolStripProfessionalRenderer();
			styles["VsColorPanelHyperLink"] = SystemColors.HotTrack;
			styles["VsColorPanelHyperLinkPressed"] = SystemColors.Highlight;
			styles["VsColorPanelTitleBarText"] = SystemColors.ControlText;
		}

		public IDictionary Styles => styles;
		public IWin32Window GetDialogOwnerWindow() => Form.ActiveForm;
		public DialogResult ShowDialog(Form form) => form.ShowDialog(GetDialogOwnerWindow());
		public void ShowError(string message) => ShowMessage(message, "Microsoft Visual Studio");
		public void ShowError(Exception ex) => ShowError(ex.Message);
		public void ShowError(Exception ex, string message) => ShowError(message);
		public void ShowMessage(string message) => ShowMessage(message, "Microsoft Visual Studio");
		/// <summary>The IDE's message window: the message and an OK button.</summary>
		public void ShowMessage(string message, string caption)
		{
			using (Form box = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(360, 100) })
			{
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 65) };
				box.Controls.Add(new Label { Text = message, Location = new Point(12, 12), Size = new Size(336, 45) });
				box.Controls.Add(ok);
				box.AcceptButton = box.CancelButton = ok;
				box.ShowDialog(GetDialogOwnerWindow());
			}
		}

		public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons) => MessageBox.Show(GetDialogOwnerWindow(), message, caption, buttons);
		public bool CanShowComponentEditor(object component) => false;
		public bool ShowComponentEditor(object component, IWin32Window parent) => false;
		public void SetUIDirty() { }
		public bool ShowToolWindow(Guid toolWindow) => false;
	}

	/// <summary>Names new components as the IDE does: the type's name with its leading capitals lowered, and a number ("adxieMainMenu1").</summary>
	class NameCreator : INameCreationService
	{
		public string CreateName(IContainer container, Type dataType)
		{
			string name = dataType.Name;
			int caps = 0;
			while (caps < name.Length && char.IsUpper(name[caps])) caps++;
			if (caps > 1 && caps < name.Length) caps--;
			string stem = name.Substring(0, caps).ToLowerInvariant() + name.Substring(caps);
			int n = 1;
			while (container != null && container.Components[stem + n] != null) n++;
			return stem + n;
		}

		public bool IsValidName(string name) => !String.IsNullOrEmpty(name) && (char.IsLetter(name[0]) || name[0] == '_');

		public void ValidateName(string name)
		{
			if (!IsValidName(name))
				throw new ArgumentException("\"" + name + "\" is not a valid name.");
		}
	}

	/// <summary>Types from the project's references: the assemblies beside the IDE (the add-in's ObroVik.IE) and those loaded.</summary>
	class TypeResolver : ITypeResolutionService
	{
		public Type GetType(string name) => GetType(name, false, false);
		public Type GetType(string name, bool throwOnError) => GetType(name, throwOnError, false);

		public Type GetType(string name, bool throwOnError, bool ignoreCase)
		{
			Type type = Type.GetType(name, false, ignoreCase);
			if (type == null && name.StartsWith("ObroVik.IE."))
				type = Assembly.Load("ObroVik.IE").GetType(name, false, ignoreCase);
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				if (type == null)
					type = assembly.GetType(name, false, ignoreCase);
			if (type == null && throwOnError)
				throw new TypeLoadException("No type " + name + ".");
			return type;
		}

		public Assembly GetAssembly(AssemblyName name) => GetAssembly(name, false);
		public Assembly GetAssembly(AssemblyName name, bool throwOnError) => Assembly.Load(name);
		public string GetPathOfAssembly(AssemblyName name) => GetAssembly(name).Location;
		public void ReferenceAssembly(AssemblyName name) { }
	}
}
