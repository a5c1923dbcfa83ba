/*
 * Root designer for an advanced bar. Initialize subscribes to component change events and, if the
 * per-user setting allows it, builds an embedded VisualDesigner. GetView then returns that
 * designer's view, or falls back to the parent control's own parent. Cut, copy, paste and delete
 * handlers forward to the VisualDesigner, but only when the IDE's active window shows this same
 * root component. Help panel and About verbs are built lazily. Dispose releases the VisualDesigner
 * and removes every change-event subscription that Initialize added.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Security.Permissions;
using ObroVik.Design;
using EnvDTE;
using ObroVik.Projects.Common;

namespace ObroVik.IE.Design
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public partial class IEAdvancedBarDesigner : IEBaseControlDesigner, IRootDesigner, IHelpPanel
	{
		private object dteObj = null;

		/// <summary>
		/// Wraps a raw window handle as an IWin32Window so dialogs can be owned by the IDE main
		/// window. A handle of 0 gives IntPtr.Zero, which means no owner.
		/// </summary>
		private class MainWindow : IWin32Window
		{
			private int handle;
			public MainWindow(int handle){
				this.handle = handle;
			}

			#region IWin32Window Members

			public IntPtr Handle
			{
				get { return new IntPtr(this.handle); }
			}

			#endregion
		}

		/// <summary>
		/// Refreshes dteObj on every call; it stays null when no ProjectItem service is available.
		/// </summary>
		private void GetDTE()
		{
			dteObj = null;
			ProjectItem pi = GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if (pi != null)
			{
				dteObj = pi.DTE;
			}
		}

		/// <summary>
		/// Returns the IDE main window handle as an int, or 0 when no DTE object was found.
		/// </summary>
		private int GetHWND()
		{
			GetDTE();
			if (dteObj is DTE)
				return (int)((_DTE)(dteObj as DTE)).MainWindow.HWnd;
			else
				return 0;
		}

		private ADXIEAdvancedBar instance;
		
		private IComponentChangeService iComponentChangeService = null;
		private DesignerVerbCollection verbCollection;
		private DesignerVerb helpPanelVerb;

		/// <summary>
		/// Static field shared by all instances: the first designer that finds the OLE service
		/// provider stores it for the rest.
		/// </summary>
		private static IOleServiceProvider VSOLEServises;
		private ObroVik.Design.VisualDesigner visualDesigner;

		public override DesignerVerbCollection Verbs
		{
			get 
			{
				// The help panel verb is kept in its own field so VisibleChanged can update its
				// check mark later.
				if (verbCollection == null)
				{
					DesignerVerb[] verbs = new DesignerVerb[2];
					this.helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(OnVerbHelpPanel));
					verbs[0] = this.helpPanelVerb;
					verbs[1] = new DesignerVerb("About...", new EventHandler(OnVerbAbout));
					this.verbCollection = new DesignerVerbCollection(verbs);
				}
				return this.verbCollection;
			}
		}

		// handling the edit commands
		private CommandEvents cutEvent = null;
		private CommandEvents copyEvent = null;
		private CommandEvents pasteEvent = null;
		private CommandEvents deleteEvent = null;

		/// <summary>
		/// True only if the active IDE window hosts a designer whose root component equals this
		/// designer's root. This stops edit commands aimed at another document from reaching this
		/// designer. Any failure while probing yields false.
		/// </summary>
		private bool IsModuleSelected()
		{
			ProjectItem pi = GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if (pi != null)
			{
				try
				{
					DTE dte = pi.DTE;
					if (dte != null)
					{
						Window window = null;
						try { window = dte.ActiveWindow; }
						catch { }
						if (window != null)
						{
							IDesignerHost dh = null;
							try { dh = window.Object as IDesignerHost; }
							catch { }
							if (dh != null)
							{
								IDesignerHost dh2 = GetService(typeof(IDesignerHost)) as IDesignerHost;
								if (dh2.RootComponent.Equals(dh.RootComponent))
									return true;
							}
						}
					}
				}
				catch { }
			}
			return false;
		}

		private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			// Each edit handler forwards only when this document is active and the embedded
			// designer exists. Otherwise CancelDefault is left untouched and the IDE command runs
			// normally.
			if (IsModuleSelected() && visualDesigner != null)
			{
				this.visualDesigner.CutBeforeExecute(ref CancelDefault);
			}
		}

		private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (IsModuleSelected() && visualDesigner != null)
			{
				this.visualDesigner.CopyBeforeExecute(ref CancelDefault);
			}
		}

		private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (IsModuleSelected() && visualDesigner != null)
			{
				this.visualDesigner.PasteBeforeExecute(ref CancelDefault);
			}
		}

		private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			if (IsModuleSelected() && visualDesigner != null)
			{
				this.visualDesigner.DeleteBeforeExecute(ref CancelDefault);
			}
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			// Fetched only once per process, because the field is static.
			if (VSOLEServises == null)
				VSOLEServises = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
			instance = component as ADXIEAdvancedBar;
			iComponentChangeService = (IComponentChangeService)this.GetService(typeof(IComponentChangeService));

			if (iComponentChangeService != null)
			{
				// These subscriptions go to empty virtual handlers that subclasses may override;
				// Dispose removes the same set.
				iComponentChangeService.ComponentAdding += new ComponentEventHandler(ComponentAdding);
				iComponentChangeService.ComponentAdded += new ComponentEventHandler(ComponentAdded);
				iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(ComponentPropertyChanged);
				iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(ComponentPropertyChanging);
				iComponentChangeService.ComponentRemoving += new ComponentEventHandler(ComponentRemoving);
			}

			// The embedded designer is built only if the setting is on, the OLE provider is known
			// and the component is a Control that already has a parent.
			if (this.IsEmbeddedDesignerEnabled() && VSOLEServises != null && this.ParentComponent is Control && ((Control)this.ParentComponent).Parent != null)
			{
				try
				{
					// helpVerbs keys 0, 1 and 3 match the cases in ExecuteVerb. Key 2 holds an
					// empty entry and has no case.
					helpVerbs[0] = "Getting Started";
					helpVerbs[1] = "Deployment";
					helpVerbs[2] = string.Empty;
					helpVerbs[3] = "ObroVik Forums";

					this.visualDesigner = new VisualDesigner(VSOLEServises, true);
					this.visualDesigner.Initialize(this, (Control)this.ParentComponent, (IDesignerHost)GetService(typeof(IDesignerHost)), "IEAdvancedBar", false, false);
				}
				catch(Exception ex)
				{
					// A failure is reported to the user, not rethrown. visualDesigner may then
					// stay non-null even though its Initialize failed.
					MessageBox.Show(new MainWindow(GetHWND()), ex.Message, "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		#region IRootDesigner Members

		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get {return new ViewTechnology[]{ViewTechnology.Default};}
		}

		/// <summary>
		/// The technology argument is ignored and the same view is returned for any value.
		/// </summary>
		object IRootDesigner.GetView(ViewTechnology technology)
		{
			if (visualDesigner != null)
				return visualDesigner.View;
			else if (this.ParentComponent is Control)
				return ((Control)this.ParentComponent).Parent;
			else
				return null;
		}

		#endregion

		/// <summary>
		/// Reads the EmbeddedDesignerEnabled value from the per-user settings key, defaulting to 1.
		/// A value of 1 or a missing key means enabled; any other number disables it.
		/// </summary>
		private bool IsEmbeddedDesignerEnabled()
		{
			using(ObroVik.Projects.Common.OBDELIXRegistry key =ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser.OpenKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik for Internet Explorer and .NET\\", false))
			{
				if (key.CurrentKey != null)
					return (((int)key.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1)) == 1);
			}
			return true;
		}

		/// <summary>
		/// Toggles the panel only when the embedded designer exists; otherwise the verb does
		/// nothing.
		/// </summary>
		private void OnVerbHelpPanel(object sender, EventArgs e)
		{
			if (this.visualDesigner != null)
				this.visualDesigner.IsHelpPanelVisible = !this.visualDesigner.IsHelpPanelVisible;
		}

		System.Collections.SortedList helpVerbs = new System.Collections.SortedList();
		System.Collections.SortedList ObroVik.Design.IHelpPanel.GetVerbs()
		{
			return helpVerbs;
		}

		/// <summary>
		/// Syncs the verb's check mark with the panel. helpPanelVerb is set only once Verbs has
		/// been read.
		/// </summary>
		void ObroVik.Design.IHelpPanel.VisibleChanged(bool visible)
		{
			if (visualDesigner != null)
				this.helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
		}

		/// <summary>
		/// Maps a help panel entry to a help request. Indexes 0 and 1 pass a named topic when
		/// DTE.Version is exactly "10.0" and another identifier otherwise. Index 3 always passes a
		/// web address. Other indexes do nothing.
		/// </summary>
		void ObroVik.Design.IHelpPanel.ExecuteVerb(int index)
		{
			ProjectItem pi = GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if (pi != null)
			{
				switch(index)
				{
					case 0:
						if (pi.DTE.Version == "10.0")
							Utilities.StartHelpProcess(pi.DTE.Version, "ObdelixIeNetBhoSample", "ie");
						else
							Utilities.StartHelpProcess(pi.DTE.Version, "443ec606-5394-4ac6-88ee-1b1f6cfe62f9", "ie");
						break;
					case 1:
						if (pi.DTE.Version == "10.0")
							Utilities.StartHelpProcess(pi.DTE.Version, "ObdelixIeNetBhoDeployment", "ie");
						else
							Utilities.StartHelpProcess(pi.DTE.Version, "23ba3979-17bc-460d-9999-d99d635bdb8e", "ie");
						break;
					case 3:
						Utilities.StartHelpProcess(pi.DTE.Version, "http://www.vendor.example/in-place.php?product=obdelix-ie&link=forum", "ie");
						break;
				}
			}
		}

		/// <summary>
		/// Shows the About dialog modally, owned by the IDE main window, and disposes it after it
		/// closes.
		/// </summary>
		public void OnVerbAbout(object sender, EventArgs e)
		{
			About dlg = new About();
			if (dlg!=null)
			{
				dlg.Status = "Registered";
				dlg.ShowDialog(new MainWindow(GetHWND()));
				dlg.Dispose();
			}
		}

		/// <summary>
		/// Empty hooks for subclasses, invoked through the subscriptions made in Initialize.
		/// </summary>
		protected virtual void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e){}

		protected virtual void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
		{}

		protected virtual void ComponentRemoving(object sender, ComponentEventArgs e)
		{}

		protected virtual void ComponentAdding(object sender, ComponentEventArgs e){}

		protected virtual void ComponentAdded(object sender, ComponentEventArgs e){}

		protected override void Dispose(bool disposing)
		{
			// Order matters: edit commands are disconnected first, then the embedded designer is
			// disposed and the change-event handlers are removed, all before the base cleanup.
			if ( disposing )
			{
				DisconnectEditCommands();
				if (this.visualDesigner != null)
				{
					this.visualDesigner.Dispose();
					this.visualDesigner = null;
				}
				if (iComponentChangeService != null) 
				{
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
