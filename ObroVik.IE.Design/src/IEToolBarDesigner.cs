/*
 * Provides design-time support for an ADXIEToolbar component in a DTE-hosted development
 * environment. Initialize listens to the component change service. If the per-user registry switch
 * permits and the designed control has a parent, Initialize also builds an embedded
 * VisualDesigner, and GetView returns that designer's view as the root view. Two designer verbs
 * show an About dialog or toggle the help panel, whose entries IHelpPanel.ExecuteVerb maps to help
 * topics by index. Dispose undoes the subscriptions and releases the VisualDesigner before the
 * base cleanup runs.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;

using Microsoft.Win32;
using EnvDTE;

using ObroVik.IE.Design.Attributes;
using ObroVik.Design;
using ObroVik.Projects.Common;

namespace ObroVik.IE.Design
{
	/// <summary>
	/// Serves as control designer and root designer for the toolbar component, with COM visibility
	/// turned off.
	/// </summary>
	[ComVisible(false)]
	public class IEToolBarDesigner : IEBaseControlDesigner, IRootDesigner, IHelpPanel {
		/// <summary>
		/// Turns an int window handle into an IWin32Window so dialogs can be owned by the DTE main
		/// window; 0 becomes IntPtr.Zero.
		/// </summary>
		private class MainWindow : IWin32Window
		{
			private int handle;
			public MainWindow(int handle)
			{
				this.handle = handle;
			}
			public IntPtr Handle
			{
				get { return new System.IntPtr(this.handle); }
			}
		}
	
		private object dteObj = null;
		private ADXIEToolbar instance = null;
		private IComponentChangeService iComponentChangeService;
		private DesignerVerbCollection verbCollection;
		/// <summary>
		/// Shared by all IEToolBarDesigner instances; only the first Initialize that finds the
		/// provider stores it.
		/// </summary>
		private static IOleServiceProvider VSOLEServises = null;
		/// <summary>
		/// Null unless the embedded designer was constructed; all users of this field test it for
		/// null.
		/// </summary>
		private VisualDesigner visualDesigner = null;
		
		public IEToolBarDesigner() : base() {
		}

		/// <summary>
		/// Clears dteObj first, so it ends up null whenever no ProjectItem service is present.
		/// </summary>
		private void GetDTE()
		{
			dteObj = null;
			ProjectItem item = GetService(typeof(ProjectItem)) as ProjectItem;
			if (item != null)
				dteObj = item.DTE;
		}
		
		/// <summary>
		/// Yields 0 when no DTE object is available, otherwise the main window handle cast to int.
		/// </summary>
		private int GetHWND()
		{
			GetDTE();
			if (dteObj is DTE)
				return (int)(dteObj as DTE).MainWindow.HWnd;
			else
				return 0;
		}

		/// <summary>
		/// Created lazily once; helpPanelVerb is kept so its Checked state can follow the panel.
		/// </summary>
		public override DesignerVerbCollection Verbs {
			get	{
				if (verbCollection == null)	{
					DesignerVerb[] aVerbs = new DesignerVerb[2];
					helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(OnVerbHelpPanel));
					aVerbs[0] = helpPanelVerb;
					aVerbs[1] = new DesignerVerb("About...", new EventHandler(OnVerbAbout));
					verbCollection = new DesignerVerbCollection(aVerbs);
				}
				return verbCollection;
			}
		}
		
		/// <summary>
		/// The About dialog is modal to the DTE main window and disposed right after it closes.
		/// </summary>
		public void OnVerbAbout(object sender, System.EventArgs e)
		{
			About form = new About();
			if (form != null) {
				form.Status = "Registered";
				form.ShowDialog(new IEToolBarDesigner.MainWindow(GetHWND()));
				form.Dispose();
			}
		}
		
		/// <summary>
		/// Compares the root component of the designer in the active DTE window with this host's
		/// root; only a match returns true. Exceptions at any step are swallowed and give false.
		/// </summary>
		private bool IsModuleSelected() {
			ProjectItem item = GetService(typeof(ProjectItem)) as ProjectItem;
			if (item != null) {
				try {
					DTE dte = item.DTE;
					if (dte != null) {
						object window = null;
						try {
							window = dte.ActiveWindow;
						} catch { }
						if (window != null) {
							IDesignerHost host = null;
							try {
								host = ((Window)window).Object as IDesignerHost;
							} catch { }
							if (host != null) {
								IDesignerHost myhost = GetService(typeof(IDesignerHost)) as IDesignerHost;
								if (myhost.RootComponent.Equals(host.RootComponent))
									return true;
							}
						}
					}
				} catch { }
			}
			return false;
		}

		/// <summary>
		/// Forwards only when this document is active and the embedded designer exists; the
		/// by-reference CancelDefault lets the VisualDesigner cancel the default command.
		/// </summary>
		private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault) {
			if (IsModuleSelected() && visualDesigner != null)
				visualDesigner.CutBeforeExecute(ref CancelDefault);
		}
		
		private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault) {
			if (IsModuleSelected() && visualDesigner != null)
				visualDesigner.CopyBeforeExecute(ref CancelDefault);
		}
		
		private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault) {
			if (IsModuleSelected() && visualDesigner != null)
				visualDesigner.PasteBeforeExecute(ref CancelDefault);
		}

		private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault) {
			if (IsModuleSelected() && visualDesigner != null)
				visualDesigner.DeleteBeforeExecute(ref CancelDefault);
		}

		/// <summary>
		/// Services are requested only after base.Initialize has run.
		/// </summary>
		public override void Initialize(IComponent component) {
			base.Initialize(component);

			if (VSOLEServises == null)
				VSOLEServises = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;

			instance = component as ADXIEToolbar;
			iComponentChangeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));

			// The same five handlers attached here are removed again in Dispose.
			if (iComponentChangeService != null)
			{
				iComponentChangeService.ComponentAdding += new ComponentEventHandler(ComponentAdding);
				iComponentChangeService.ComponentAdded += new ComponentEventHandler(ComponentAdded);
				iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(ComponentPropertyChanged);
				iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(ComponentPropertyChanging);
				iComponentChangeService.ComponentRemoving += new ComponentEventHandler(ComponentRemoving);
			}

			// visual embedded designer
			if (IsEmbeddedDesignerEnabled() && VSOLEServises != null && ParentComponent is Control && ((Control)ParentComponent).Parent != null) {
				// Keys 0 to 3 line up with the cases of IHelpPanel.ExecuteVerb; key 2 stores an
				// empty string whose case does nothing.
				try {
					helpVerbs[0] = "Getting Started";
					helpVerbs[1] = "Deployment";
					helpVerbs[2] = string.Empty;
					helpVerbs[3] = "ObroVik Forums";
					
					visualDesigner = new VisualDesigner(VSOLEServises, true);
					visualDesigner.Initialize(this, (Control)ParentComponent, (IDesignerHost)GetService(typeof(IDesignerHost)),
						"IEToolbar", false, false);
				}
				catch (Exception ex) {
					// Errors are shown to the user instead of propagating; when construction
					// fails, visualDesigner stays null and GetView uses the parent control
					// instead.
					MessageBox.Show(new MainWindow(GetHWND()), ex.Message, "ObroVik for Internet Explorer and .NET",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
		
		/// <summary>
		/// Returns a one-element array holding ViewTechnology.Default.
		/// </summary>
		ViewTechnology[] IRootDesigner.SupportedTechnologies {
			get {
				ViewTechnology[] technologies = new ViewTechnology[1];
				technologies[0] = ViewTechnology.Default;
				return technologies;
			}
		}

		/// <summary>
		/// Falls back from the embedded view to the designed control's parent, and to null when the
		/// parent component is not a Control.
		/// </summary>
		object IRootDesigner.GetView(ViewTechnology technology) {
			if (visualDesigner != null)
				return visualDesigner.View;
			if (ParentComponent is Control)
				return ((Control)ParentComponent).Parent;
			else
				return null;
		}
		
		/// <summary>
		/// Without the settings key or the EmbeddedDesignerEnabled value, the result is true; a
		/// stored value other than 1 gives false.
		/// </summary>
		private bool IsEmbeddedDesignerEnabled() {
			using (OBDELIXRegistry regKey = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings\ObroVik for Internet Explorer and .NET\", false)) {
				if (regKey.CurrentKey != null) {
					int value = (int)regKey.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1);
					return (value == 1 ? true : false);
				}
			}
			return true;
		}

		/// <summary>
		/// These empty virtual handlers are extension points for derived designers.
		/// </summary>
		protected virtual void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
		{
		}
		
		protected virtual void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
		{
		}

		protected virtual void ComponentRemoving(object sender, ComponentEventArgs e)
		{
		}

		protected virtual void ComponentAdding(object sender, ComponentEventArgs e)
		{
		}

		protected virtual void ComponentAdded(object sender, ComponentEventArgs e)
		{
		}

		#region Edit Menu Commands
		private CommandEvents cutEvent = null;
		private CommandEvents copyEvent = null;
		private CommandEvents pasteEvent = null;
		private CommandEvents deleteEvent = null;
		#endregion

		#region Help Panel
		private DesignerVerb helpPanelVerb;
		private SortedList helpVerbs = new SortedList();

		/// <summary>
		/// Has no effect without an embedded designer; the verb's check mark is updated through
		/// IHelpPanel.VisibleChanged.
		/// </summary>
		private void OnVerbHelpPanel(object sender, System.EventArgs e)
		{
			if (visualDesigner != null)
				visualDesigner.IsHelpPanelVisible = !visualDesigner.IsHelpPanelVisible;
		}
		SortedList IHelpPanel.GetVerbs()
		{
			return this.helpVerbs;
		}
		/// <summary>
		/// Sets the check mark from IsHelpPanelVisible and ignores the visible argument.
		/// </summary>
		void IHelpPanel.VisibleChanged(bool visible)
		{
			if (this.visualDesigner != null)
				this.helpPanelVerb.Checked = this.visualDesigner.IsHelpPanelVisible;
		}
		/// <summary>
		/// Ignored when no ProjectItem service exists or the index is not 0 to 3.
		/// </summary>
		void IHelpPanel.ExecuteVerb(int index)
		{
			ProjectItem item = GetService(typeof(ProjectItem)) as ProjectItem;
			if (item != null) {
				switch (index) {
					// When the DTE Version equals "10.0" a named topic is opened, otherwise a
					// different identifier is passed.
					case 0:
						if (item.DTE.Version == "10.0")
							Utilities.StartHelpProcess(item.DTE.Version, "ObdelixIeNetBhoSample", "ie");
						else
							Utilities.StartHelpProcess(item.DTE.Version, "443ec606-5394-4ac6-88ee-1b1f6cfe62f9", "ie");
						break;
					case 1:
						if (item.DTE.Version == "10.0")
							Utilities.StartHelpProcess(item.DTE.Version, "ObdelixIeNetBhoDeployment", "ie");
						else
							Utilities.StartHelpProcess(item.DTE.Version, "23ba3979-17bc-460d-9999-d99d635bdb8e", "ie");
						break;
					case 2:
						break;
					// Passes the forum link without any version check.
					case 3:
						Utilities.StartHelpProcess(item.DTE.Version, "http://www.vendor.example/in-place.php?product=obdelix-ie&link=forum", "ie");
						break;
				}
			}
		}
		#endregion

		/// <summary>
		/// With disposing true, edit commands are disconnected, the VisualDesigner is disposed and
		/// nulled, and the handlers are detached. Detaching works because equal new delegates match
		/// the attached ones. base.Dispose is always called.
		/// </summary>
		protected override void Dispose(bool disposing) {
			
			if (disposing) {
				base.DisconnectEditCommands();
				
				if (visualDesigner != null) {
					visualDesigner.Dispose();
					visualDesigner = null;
				}
				if (iComponentChangeService != null) {
					iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(ComponentPropertyChanged);
					iComponentChangeService.ComponentChanging -= new ComponentChangingEventHandler(ComponentPropertyChanging);
					iComponentChangeService.ComponentAdding -= new ComponentEventHandler(ComponentAdding);
					iComponentChangeService.ComponentAdded -= new ComponentEventHandler(ComponentAdded);
					iComponentChangeService.ComponentRemoving -= new ComponentEventHandler(ComponentRemoving);
				}
			}

			base.Dispose(disposing);
		}
	}
}
