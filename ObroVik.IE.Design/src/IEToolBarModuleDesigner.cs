/*
 * Acts as the root Visual Studio designer for an ADXIEToolbarModule component: it supplies the
 * designer verbs, may host an embedded VisualDesigner as the design view, and passes IDE edit
 * commands on to it. Initialize caches the IDE's OLE service provider in a static field shared by
 * every instance, subscribes to component change events, and creates the VisualDesigner only when
 * a registry setting, that provider and a parented Control all allow it. The cut, copy, paste and
 * delete handlers forward only while this module's designer host owns the active window. Dispose
 * releases the visual designer and detaches the change handlers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using EnvDTE;

using ObroVik.Design;
using ObroVik.Projects.Common;

namespace ObroVik.IE.Design
{
	[ComVisible(false)]
	public partial class IEToolBarModuleDesigner : IEBaseControlDesigner,  IRootDesigner, IHelpPanel
	{
		/// <summary>
		/// Holds the DTE last fetched by GetDTE, which resets it on every call, so it reflects the
		/// current ProjectItem service.
		/// </summary>
		private object dteObj;
		/// <summary>
		/// The designed component, or null when Initialize receives a component of another type.
		/// </summary>
		private ADXIEToolbarModule instance = null;

		protected IComponentChangeService iComponentChangeService = null;
		private DesignerVerbCollection verbCollection = null;

		/// <summary>
		/// Static: the first designer that initializes with the provider available fills it, and
		/// every later instance reuses it.
		/// </summary>
		static IOleServiceProvider VSOLEServises;

		/// <summary>
		/// Stays null unless the conditions in Initialize hold; each method that uses it checks for
		/// null first.
		/// </summary>
		private VisualDesigner visualDesigner = null;

		private EnvDTE.CommandEvents cutEvent;
		private EnvDTE.CommandEvents copyEvent;
		private EnvDTE.CommandEvents pasteEvent;
		private EnvDTE.CommandEvents deleteEvent;

		/// <summary>
		/// Captured while the verb array is built, so VisibleChanged can update its check mark.
		/// </summary>
		private DesignerVerb helpPanelVerb = null;
		/// <summary>
		/// Keys are the indexes that IHelpPanel.ExecuteVerb switches on; the entries are filled in
		/// Initialize.
		/// </summary>
		private SortedList helpVerbs = new SortedList();

		public IEToolBarModuleDesigner() : base()
		{
		}

		public override DesignerVerbCollection Verbs
		{
			get
			{
				// Built on the first read and cached, so later reads return the same verb objects,
				// including helpPanelVerb.
				if (this.verbCollection == null)
				{
					DesignerVerb[] verbs = new DesignerVerb[] {
																																		new DesignerVerb("Add Main Menu", new EventHandler(this.OnVerbAddMainMenu)),
																																		new DesignerVerb("Add Keyboard Shortcut", new EventHandler(this.OnVerbAddShortcut)),
																																		new DesignerVerb("Add HTML Events", new EventHandler(this.OnVerbAddHTMLEvents)),
																																		new DesignerVerb("Edit Context Menu Items", new EventHandler(this.OnVerbEditCTXItems)),
																																		helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(this.OnVerbHelpPanel)),
																																		new DesignerVerb("About...", new EventHandler(this.OnVerbAbout))
																															};
					this.verbCollection = new DesignerVerbCollection(verbs);					
				}
				return this.verbCollection;
			}
		}

		public void OnVerbAbout(object sender, EventArgs e)
		{
			ObroVik.IE.Design.About About = new ObroVik.IE.Design.About();
			if (About != null)
			{
				About.Status = "Registered";
				// The owner wraps the IDE main window handle, so the dialog is modal to Visual
				// Studio; it is disposed as soon as it closes.
				About.ShowDialog(new MainWindow(this.GetHWND()));
				About.Dispose();
			}
		}

		protected void OnVerbEditCTXItems(object sender, EventArgs e)
		{
			EditorServiceContext.EditValue(this, this.instance, "IEContextMenu");
		}		

		/// <summary>
		/// Returns true only when the designer host in the IDE's active window has the same root
		/// component as this designer's host; any failure while querying the DTE yields false.
		/// </summary>
		private bool IsModuleSelected()
		{
			ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
			if (projectItem != null)
			{
				try
				{
					DTE dte = projectItem.DTE;
					if (dte != null)
					{
						Window activeWin = null;
						// Reading the active window or its Object can throw, so each step is
						// guarded and a failure counts as no active designer.
						try
						{
							activeWin = ((_DTE)dte).ActiveWindow;
						}
						catch
						{}
						if (activeWin != null)
						{
							IDesignerHost activeDesigner = null;
							try
							{
								activeDesigner = activeWin.Object as IDesignerHost;
							}
							catch
							{}
							if (activeDesigner != null)
							{
								IDesignerHost curDesigner = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
								if (curDesigner.RootComponent.Equals(activeDesigner.RootComponent))
									return true;
							}
						}
					}

				}
				catch
				{}
			}
			return false;
		}
			
		/// <summary>
		/// EnvDTE BeforeExecute handler: lets the visual designer handle Cut and set CancelDefault,
		/// but only when this module is the active designer, so other windows keep the default
		/// command.
		/// </summary>
		private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() && this.visualDesigner != null)
				this.visualDesigner.CutBeforeExecute(ref CancelDefault);
		}

		/// <summary>
		/// Same gating as CutBeforeExecute, for Copy.
		/// </summary>
		private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() && this.visualDesigner != null)
				this.visualDesigner.CopyBeforeExecute(ref CancelDefault);
		}

		/// <summary>
		/// Same gating as CutBeforeExecute, for Paste.
		/// </summary>
		private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() && this.visualDesigner != null)
				this.visualDesigner.PasteBeforeExecute(ref CancelDefault);
		}

		/// <summary>
		/// Same gating as CutBeforeExecute, for Delete.
		/// </summary>
		private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (this.IsModuleSelected() && this.visualDesigner != null)
				this.visualDesigner.DeleteBeforeExecute(ref CancelDefault);
		}

		public override void Initialize(System.ComponentModel.IComponent component)
		{
			base.Initialize(component);

			// Only the first initialization looks up the shared provider; later designers skip the
			// lookup.
			if (VSOLEServises == null)
				VSOLEServises = this.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;

			this.instance = component as ADXIEToolbarModule;

			// Get the IComponentChangeService instance so that you can register events.
			this.iComponentChangeService = (IComponentChangeService)this.GetService(typeof(IComponentChangeService));
			// The handlers subscribed here are removed again in Dispose.
			if (this.iComponentChangeService != null)
			{
				this.iComponentChangeService.ComponentAdding += new ComponentEventHandler(this.ComponentAdding);
				this.iComponentChangeService.ComponentAdded += new ComponentEventHandler(this.ComponentAdded);
				this.iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(this.ComponentPropertyChanged);
				this.iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(this.ComponentPropertyChanging);
				this.iComponentChangeService.ComponentRemoving += new ComponentEventHandler(this.ComponentRemoving);
			}
			// The embedded view is built only when the registry flag is on, the OLE provider
			// exists and the parent component is a Control already placed in a parent; otherwise
			// GetView falls back to that parent.
			if (IsEmbeddedDesignerEnabled() && VSOLEServises != null && this.ParentComponent is Control && ((Control)this.ParentComponent).Parent != null)
				try
				{
					// Keys 0 to 3 match the cases in IHelpPanel.ExecuteVerb; key 2 holds an empty
					// string, and its case does nothing.
					this.helpVerbs[0] = "Getting Started";
					this.helpVerbs[1] = "Deployment";
					this.helpVerbs[2] = String.Empty;
					this.helpVerbs[3] = "ObroVik Forums";
					this.visualDesigner = new VisualDesigner(VSOLEServises, true);
					this.visualDesigner.Initialize(this, (Control)this.ParentComponent, (IDesignerHost)GetService(typeof(IDesignerHost)), "IEToolbarModule", false, false);					
				}
				catch (Exception exc)
				{
					// A setup failure is reported in a message box owned by the IDE main window
					// instead of propagating out of Initialize.
					System.Windows.Forms.MessageBox.Show(new MainWindow(this.GetHWND()), exc.Message, "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
		}

		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get
			{
				return new ViewTechnology[] {ViewTechnology.Default};
			}
		}

		/// <summary>
		/// Prefers the embedded designer's view; without it, returns the parent Control's own
		/// parent, or null when the parent component is not a Control.
		/// </summary>
		object IRootDesigner.GetView(ViewTechnology technology)
		{
			if (this.visualDesigner != null)
				return this.visualDesigner.View;
			if (this.ParentComponent is Control)
				return ((Control)this.ParentComponent).Parent;
			return null;
		}

		/// <summary>
		/// A missing key or a missing value counts as enabled, because the default is 1; any other
		/// stored integer disables the embedded designer.
		/// </summary>
		private bool IsEmbeddedDesignerEnabled()
		{
			using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\ObroVik for Internet Explorer and .NET\", false))
			{
				if (reg.CurrentKey != null)
					return (int)reg.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1) == 1;
			}
			return true;
		}

		/// <summary>
		/// Toggles the panel; the verb's check mark is updated in IHelpPanel.VisibleChanged.
		/// </summary>
		private void OnVerbHelpPanel(object sender, EventArgs e)
		{
			if (this.visualDesigner != null)
				this.visualDesigner.IsHelpPanelVisible = !this.visualDesigner.IsHelpPanelVisible;
		}

		SortedList IHelpPanel.GetVerbs()
		{
			return this.helpVerbs;
		}

		void IHelpPanel.VisibleChanged(bool visible)
		{
			// Reads the designer's current state rather than the passed flag.
			if (this.visualDesigner != null)
				this.helpPanelVerb.Checked = this.visualDesigner.IsHelpPanelVisible;
		}

		/// <summary>
		/// The index comes from the helpVerbs keys; nothing happens without a ProjectItem service
		/// or for an index outside 0 to 3.
		/// </summary>
		void IHelpPanel.ExecuteVerb(int index)
		{
			ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
			if (projectItem != null)
				switch (index)
				{
					case 0: //"Getting Started";
						// For Visual Studio version "10.0" a named topic is passed; any other
						// version gets a different topic identifier string.
						if (((_DTE)projectItem.DTE).Version == "10.0")
							Utilities.StartHelpProcess(((_DTE)projectItem.DTE).Version, "ObdelixIeNetToolbarSample", "ie");
						else
							Utilities.StartHelpProcess(((_DTE)projectItem.DTE).Version, "f7447457-219c-46f6-92c6-d316e579b867", "ie");
						break;
					case 1: //"Deployment";
						if (((_DTE)projectItem.DTE).Version == "10.0")
							Utilities.StartHelpProcess(((_DTE)projectItem.DTE).Version, "ObdelixIeNetToolbarDeployment", "ie");
						else
							Utilities.StartHelpProcess(((_DTE)projectItem.DTE).Version, "99af548e-787f-4dfd-b6f7-338f4d0e7b59", "ie");
						break;
					case 2: //"";
						break;
					case 3: //"ObroVik Forums";
						Utilities.StartHelpProcess(((_DTE)projectItem.DTE).Version, "http://www.add-in-express.com/in-place.php?product=obdelix-ie&link=forum", "ie");
						break;
				}
		}

		/// <summary>
		/// Resolves the menu type by name through the designer host, creates it inside a designer
		/// transaction so the addition is one undoable step, then selects the new component.
		/// </summary>
		protected void OnVerbAddMainMenu(object sender, EventArgs e)
		{
			IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type type = host.GetType("ObroVik.IE.ADXIEMainMenu");
				if (type != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIEMainMenu..."))
					{
						// If the container already holds a main menu, ComponentAdding throws here;
						// the exception leaves this method, and the uncommitted transaction is
						// cancelled when it is disposed.
						IComponent newControl = host.CreateComponent(type);
						transaction.Commit();
						ISelectionService selectionService = this.GetService(typeof(ISelectionService)) as ISelectionService;

						if (selectionService != null)
							selectionService.SetSelectedComponents(new IComponent[] { newControl });
					}
				}
			}
		}

		/// <summary>
		/// Follows the same steps as OnVerbAddMainMenu for the HTML document events component, but
		/// ComponentAdding applies no one-per-container check to this type.
		/// </summary>
		protected void OnVerbAddHTMLEvents(object sender, EventArgs e)
		{
			IDesignerHost host = this.GetService(typeof(IDesignerHost)) as IDesignerHost;
			if (host != null)
			{
				Type type = host.GetType("ObroVik.IE.ADXIEHTMLDocEvents");
				if (type != null)
				{
					using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIEHTMLDocEvents..."))
					{
						IComponent newControl = host.CreateComponent(type);
						transaction.Commit();
						ISelectionService selectionService = this.GetService(typeof(ISelectionService)) as ISelectionService;
						if (selectionService != null)
							selectionService.SetSelectedComponents(new IComponent[] { newControl });
					}
				}
			}
		}

		protected virtual void ComponentPropertyChanging(object sender, System.ComponentModel.Design.ComponentChangingEventArgs e)
		{
		}

		protected virtual void ComponentPropertyChanged(object sender, System.ComponentModel.Design.ComponentChangedEventArgs e)
		{
			object obj = e.Member;
		}

		protected virtual void ComponentRemoving(object sender, System.ComponentModel.Design.ComponentEventArgs e)
		{
		}

		protected virtual void ComponentAdding(object sender, System.ComponentModel.Design.ComponentEventArgs e)
		{
			// Enforces a single ADXIEMainMenu per container: throwing aborts the addition.
			// Example: with one menu already in the container, adding a second one fails.
			if (e.Component is ObroVik.IE.ADXIEMainMenu)
				for (int i = 0; i  < this.instance.Container.Components.Count; i ++)
				{
					IComponent component = this.instance.Container.Components[i];
					if (component is ObroVik.IE.ADXIEMainMenu)
						throw new System.Exception("This components is already added.");
				}
		}

		protected virtual void ComponentAdded(object sender, System.ComponentModel.Design.ComponentEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{			
			// Unsubscribes using new delegates with the same target and method; delegate equality
			// matches them to the handlers added in Initialize.
			if (disposing)
			{
				this.DisconnectEditCommands();
				if (this.visualDesigner != null)
				{
					this.visualDesigner.Dispose();
					this.visualDesigner = null;
				}
				if (this.iComponentChangeService != null)
				{
					this.iComponentChangeService.ComponentChanged -= new System.ComponentModel.Design.ComponentChangedEventHandler(this.ComponentPropertyChanged);
					this.iComponentChangeService.ComponentChanging -= new System.ComponentModel.Design.ComponentChangingEventHandler(this.ComponentPropertyChanging);
					this.iComponentChangeService.ComponentAdding -= new System.ComponentModel.Design.ComponentEventHandler(this.ComponentAdding);
					this.iComponentChangeService.ComponentAdded -= new System.ComponentModel.Design.ComponentEventHandler(this.ComponentAdded);
					this.iComponentChangeService.ComponentRemoving -= new System.ComponentModel.Design.ComponentEventHandler(this.ComponentRemoving);
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Find a project folder 
		/// </summary>
		/// <returns>Project folder path</returns>
		public string GetProjectFolder()
		{
			// Every failure, including the missing-DTE exception below, is caught and yields an
			// empty string.
			try
			{
				// Refreshes DTEObj from the ProjectItem service.
				this.GetDTE();

				if (this.DTEObj == null)
				{
					throw new ApplicationException("Error: The active process of Visual Studio is not found.");
				}
				else
				{
					DTE dte = this.DTEObj as DTE;

					Project proj = null;
					Array activeSolutionProjects = null;

					try
					{
						// Takes the first active solution project; an empty array returns an empty
						// string at once, and any error leaves proj null for the fallback.
						activeSolutionProjects = ((_DTE)dte).ActiveSolutionProjects as Array;
						if (activeSolutionProjects.Length == 0)
							return string.Empty;

						proj = activeSolutionProjects.GetValue(0) as Project;
					}
					catch(Exception)
					{}

					// Fallback: uses the first selected item (DTE collections are 1-based) and
					// takes its project, or the project that contains it.
					if (proj == null && ((_DTE)dte).SelectedItems != null && ((_DTE)dte).SelectedItems.Count > 0)
					{
						SelectedItem si = ((_DTE)dte).SelectedItems.Item(1);

						if (si.Project != null)
							proj = si.Project;
						else if (si.ProjectItem != null)
							proj = si.ProjectItem.ContainingProject;
					}

					// Example: a project file at C:\Work\App\App.csproj gives C:\Work\App.
					if (proj != null)
						return Path.GetDirectoryName(proj.FullName);
				}
			}
			catch (Exception)
			{}
			return String.Empty;
		}
	
		public object DTEObj
		{
			get { return this.dteObj; }
		}

		private void GetDTE()
		{
			// Reset first, so a missing ProjectItem service leaves null rather than a stale DTE.
			dteObj = null;

			ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
			if (projectItem != null)
				this.dteObj = projectItem.DTE;			
		}

		/// <summary>
		/// Returns the IDE main window handle as an int, or 0 when no DTE is available; dialogs use
		/// it as their owner through MainWindow.
		/// </summary>
		private int GetHWND()
		{
			GetDTE();
			if (this.dteObj is EnvDTE.DTE)
				return (int)((_DTE)(this.dteObj as EnvDTE.DTE)).MainWindow.HWnd;
			else
				return 0;
		}

		/// <summary>
		/// Wraps a raw window handle as an IWin32Window, so it can be passed as the owner of a
		/// dialog or message box.
		/// </summary>
		class MainWindow : IWin32Window
		{
			private int handle;

			public MainWindow(int handle)
			{
				this.handle = handle;
			}
			#region IWin32Window Members

			public IntPtr Handle
			{
				get {return new IntPtr(this.handle);}
			}

			#endregion
		}
	}
}
