using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace ObroVik.Design
{
	/// <summary>
	/// The embedded visual designer that a root designer returns as its view: a DesignerSurface
	/// around the IDE's own designer view, with the command toolbar above it, and below it the help
	/// panel and the bottom designer pane (DesignerPaneManager) that mirrors the components.
	/// </summary>
	public class VisualDesigner : IDisposable
	{
		private IOleServiceProvider services;
		private bool controlView;
		private object rootDesigner;
		private IDesignerHost designerHost;
		private Control vsView;
		private DesignerSurface surface;
		private DesignerPaneManager paneManager;

		public VisualDesigner(IOleServiceProvider services) : this(services, false)
		{
		}

		/// <summary>
		/// controlView: the root is a control, so the view the IDE shows is the designed control's
		/// parent (its design frame) rather than the control passed to Initialize.
		/// </summary>
		public VisualDesigner(IOleServiceProvider services, bool controlView)
		{
			this.services = services;
			this.controlView = controlView;
		}

		/// <summary>
		/// Builds the surface around vsView. windowName names the saved layout (HKCU); lockUpdates
		/// holds the first layout restore until the surface's LockUpdates is cleared; topPanel shows
		/// the command toolbar (the module designer's).
		/// </summary>
		public void Initialize(object rootDesigner, Control vsView, IDesignerHost designerHost, string windowName, bool lockUpdates, bool topPanel)
		{
			this.rootDesigner = rootDesigner;
			this.designerHost = designerHost;
			this.vsView = (this.controlView && vsView.Parent != null) ? vsView.Parent : vsView;

			string dteVersion = string.Empty;
			EnvDTE.ProjectItem projectItem = designerHost.GetService(typeof(EnvDTE.ProjectItem)) as EnvDTE.ProjectItem;
			if (projectItem != null && projectItem.DTE != null)
				dteVersion = projectItem.DTE.Version;

			this.surface = new DesignerSurface(this, this.services, designerHost, this.vsView, windowName, dteVersion);
			this.surface.LockUpdates = lockUpdates;
			this.surface.TopPanelVisibility = topPanel;

			// The IDE's view fills what the toolbar and the bottom area leave.
			if (this.vsView.Parent != null)
				this.vsView.Parent.Controls.Remove(this.vsView);
			this.vsView.Dock = DockStyle.Fill;
			this.surface.Controls.Add(this.vsView);
			this.vsView.BringToFront();

			// The pane manager is attached before the surface's first resize, which reads it.
			this.paneManager = new DesignerPaneManager(this.services, designerHost, dteVersion, windowName + "Pane");
			this.surface.AddBottomInplaceManager(this.paneManager);
			this.surface.Dock = DockStyle.Fill;
		}

		public object View
		{
			get { return this.surface; }
		}

		public object RootDesigner
		{
			get { return this.rootDesigner; }
		}

		/// <summary>The bottom designer pane.</summary>
		internal DesignerPaneManager PaneManager
		{
			get { return this.paneManager; }
		}

		public bool IsHelpPanelVisible
		{
			get { return this.surface != null && this.surface.IsHelpPanelVisible; }
			set
			{
				if (this.surface != null)
					this.surface.IsHelpPanelVisible = value;
			}
		}

		public void SelectComponent(IComponent component)
		{
			ISelectionService selection = this.designerHost == null ? null : this.designerHost.GetService(typeof(ISelectionService)) as ISelectionService;
			if (selection != null && component != null)
				selection.SetSelectedComponents(new object[] { component }, SelectionTypes.Replace);
		}

		#region Edit commands
		// The IDE's Edit commands act on its own designer view. When the focus is in the bottom pane,
		// they act on the component selected there instead, and the IDE's default is cancelled.

		public void CutBeforeExecute(ref bool cancelDefault)
		{
			if (this.PaneHasFocus())
				cancelDefault = this.Invoke(StandardCommands.Cut);
		}

		public void CopyBeforeExecute(ref bool cancelDefault)
		{
			if (this.PaneHasFocus())
				cancelDefault = this.Invoke(StandardCommands.Copy);
		}

		public void PasteBeforeExecute(ref bool cancelDefault)
		{
			if (this.PaneHasFocus())
				cancelDefault = this.Invoke(StandardCommands.Paste);
		}

		public void DeleteBeforeExecute(ref bool cancelDefault)
		{
			if (this.PaneHasFocus())
			{
				this.paneManager.Pane.ProcessToolClick("Delete");
				cancelDefault = true;
			}
		}

		private bool PaneHasFocus()
		{
			return this.paneManager != null && this.paneManager.ContainsFocus;
		}

		private bool Invoke(CommandID command)
		{
			IMenuCommandService commands = this.designerHost.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
			return commands != null && commands.GlobalInvoke(command);
		}
		#endregion

		/// <summary>Redraws the IDE's view and the pane after the designed document changed outside them.</summary>
		public void RefreshActiveDesigner()
		{
			if (this.surface != null)
			{
				this.surface.PerformLayout();
				this.surface.Refresh();
			}
		}

		/// <summary>saveLayout writes the layout to HKCU; destroy takes the surface down.</summary>
		public void CloseDesigner(bool saveLayout, bool destroy)
		{
			if (this.surface == null)
				return;
			if (saveLayout)
				this.surface.BeforeDestroy();
			if (destroy)
				this.Destroy();
		}

		public void Dispose()
		{
			this.CloseDesigner(true, true);
		}

		private void Destroy()
		{
			// The IDE's view stays the IDE's: it leaves the surface before the surface goes.
			if (this.vsView != null && this.vsView.Parent == this.surface)
				this.surface.Controls.Remove(this.vsView);
			if (this.paneManager != null)
				this.paneManager.Dispose();
			this.surface.Dispose();
			this.surface = null;
			this.paneManager = null;
		}
	}
}
