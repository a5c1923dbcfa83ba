/*
 * Acts as the design-time root designer for an ADXIEModule component. It supplies context-menu
 * verbs, subscribes to component-change events, and shows an embedded VisualDesigner view when a
 * per-user registry setting and an OLE service provider allow it. Verb handlers create companion
 * components inside designer transactions or open collection editors on the module's properties,
 * and VerbCommandExecute routes command names to the same actions. The Scan methods walk the first
 * active solution project through late-bound automation calls and fill a ListBox with .resx icon
 * names or with classes that derive from the bar, toolbar or advanced-bar types, releasing each
 * COM object as they go. Initialize must run first, because it sets the designed instance and the
 * event subscriptions that Dispose later removes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Resources;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Reflection;
using System.Security;
using System.Drawing.Design;
using System.Collections.Generic;

using EnvDTE;
using ObroVik.IE;
using ObroVik.IE.Design;
using ObroVik.Design;
using ObroVik.Projects.Common;

using IEnumerable = System.Collections.IEnumerable;

namespace ObroVik.IE.Design {
[ComVisible(false)]
public partial class IEModuleDesigner: ComponentDocumentDesigner, IRootDesigner, IHelpPanel
{
	/// <summary>
	/// The component being designed, cast in Initialize. It is null if the component is not an
	/// ADXIEModule. The verbs, the duplicate checks and the image-index repair all read its
	/// Container.
	/// </summary>
	private ADXIEModule instance;
	/// <summary>
	/// Kept after Initialize so that Dispose can unsubscribe the same five handlers from the same
	/// service instance.
	/// </summary>
	private IComponentChangeService iComponentChangeService;
	/// <summary>
	/// Built on the first read of Verbs and returned unchanged on every later read.
	/// </summary>
	private DesignerVerbCollection verbCollection;

	/// <summary>
	/// Written only by GetDTE, which clears it first. Read it right after a GetDTE call, not as a
	/// cached value.
	/// </summary>
	private object dteObj = null;
  
  /// <summary>
  /// Static, so all designer instances share it. The first Initialize that obtains the provider
  /// stores it, and later designers reuse that provider instead of querying again.
  /// </summary>
  private static IOleServiceProvider VSOLEServises;
  /// <summary>
  /// Stays null when the embedded designer is disabled or no OLE provider is available, and remains
  /// null if the VisualDesigner constructor throws. In those cases GetView returns Control and the
  /// clipboard handlers do nothing.
  /// </summary>
  private VisualDesigner visualDesigner = null;
  private EnvDTE.CommandEvents cutEvent;
  private EnvDTE.CommandEvents copyEvent;
  private EnvDTE.CommandEvents pasteEvent;
  private EnvDTE.CommandEvents deleteEvent;
  /// <summary>
  /// Maps help-panel entry keys 0 to 3 to captions; it is filled in Initialize.
  /// IHelpPanel.ExecuteVerb switches on these same keys, so the keys and the cases must stay in
  /// step. Key 2 holds an empty caption and has no case.
  /// </summary>
  private SortedList helpVerbs = new SortedList();
  /// <summary>
  /// Held apart from verbCollection so that IHelpPanel.VisibleChanged can update its check mark.
  /// </summary>
  private DesignerVerb helpPanelVerb = null;

  [DllImport("ole32.dll", EntryPoint = "GetRunningObjectTable")]
  public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

  [DllImport("ole32.dll", EntryPoint = "CreateBindCtx")]
  public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);

  public IEModuleDesigner()
	{
	}
		
	/// <summary>
	/// Returns whatever the last GetDTE call stored. Every caller in this class calls GetDTE
	/// immediately before reading it.
	/// </summary>
	public object DTEObj
	{
		get{ return dteObj; }
	}

	/// <summary>
	/// Clears the field first, so a missing ProjectItem service leaves null instead of a DTE left
	/// over from an earlier call.
	/// </summary>
	private void GetDTE()
	{
		dteObj = null;

		ProjectItem projectItem = null;
		projectItem = GetService(typeof(ProjectItem)) as ProjectItem;
		if ( projectItem != null) dteObj = projectItem.DTE;
	}

	/// <summary>
	/// Refreshes the DTE and returns its main window handle as an int, or 0 when no DTE is
	/// available. MainWindow wraps the result so that message boxes and the About dialog have an
	/// owner window.
	/// </summary>
	private int GetHWND()
	{
		GetDTE();
		if (dteObj is DTE)
			return (int)(dteObj as DTE).MainWindow.HWnd;
		return 0;
	}

	#region Context Menu Help Verbs (the Verbs property)

	/// <summary>
	/// The order of the Add calls sets the order of the entries in the designer's context menu. The
	/// help-panel verb is also stored in helpPanelVerb so that its check mark can change later.
	/// </summary>
	public override DesignerVerbCollection Verbs
	{
		get
		{
			if (verbCollection == null)
			{
				DesignerVerb verb = null;
				verbCollection = new DesignerVerbCollection();

        verb = new DesignerVerb("Add Main Menu", new EventHandler(OnVerbAddMainMenu));
        verbCollection.Add(verb);
        verb = new DesignerVerb("Add Keyboard Shortcut", new EventHandler(OnVerbAddShortcut));
        verbCollection.Add(verb);
        verb = new DesignerVerb("Add Advanced Bars Manager", new EventHandler(OnVerbAddAdvancedBarsManager));
        verbCollection.Add(verb);
        verb = new DesignerVerb("Add HTML Events", new EventHandler(OnVerbAddHTMLEvents));
        verbCollection.Add(verb);

        verb = new DesignerVerb("Edit Bar Items", new EventHandler(OnVerbEditBarItems));
        verbCollection.Add(verb);
        verb = new DesignerVerb("Edit Command Items", new EventHandler(OnVerbEditCommandItems));
        verbCollection.Add(verb);
        verb = new DesignerVerb("Edit Context Menu Items", new EventHandler(OnVerbEditCTXItems));
        verbCollection.Add(verb);
        verb = new DesignerVerb("Edit Toolbar Items", new EventHandler(OnVerbEditToolbarItems));
        verbCollection.Add(verb);

        helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(OnVerbHelpPanel));
        verbCollection.Add(helpPanelVerb);

				verb = new DesignerVerb("About...", new EventHandler(OnVerbAbout));
				verbCollection.Add(verb);
			}
			return verbCollection;
		}
	}

  /// <summary>
  /// Opens the type editor for the module's ContextMenu property through EditorServiceContext.
  /// VerbCommandExecute uses the same property-name strings, so a rename must be made in both
  /// places.
  /// </summary>
  protected void OnVerbEditCTXItems(object sender, EventArgs e)
  {
    EditorServiceContext.EditValue(this, instance, "ContextMenu");
  }

	protected void OnVerbEditBarItems(object sender, EventArgs e)
	{
    EditorServiceContext.EditValue(this, instance, "Bars");
  }

  protected void OnVerbEditToolbarItems(object sender, EventArgs e)
  {
    EditorServiceContext.EditValue(this, instance, "ToolBars");
  }

	protected void OnVerbEditCommandItems(object sender, EventArgs e)
	{
    EditorServiceContext.EditValue(this, instance, "Commands");
  }

  /// <summary>
  /// Returns true only when the IDE's active window hosts a designer whose root component equals
  /// this designer's root. That keeps the clipboard handlers from acting on another open document.
  /// Every automation failure is swallowed and gives false.
  /// </summary>
  private bool IsModuleSelected()
  {
    ProjectItem projectItem = GetService(typeof(ProjectItem)) as ProjectItem;
    if (projectItem != null)
    {
      try
      {
        DTE dte = projectItem.DTE;
        if (dte != null)
        {
          Window activeWindow = null;
          try
          {
            activeWindow = dte.ActiveWindow;
          }
          catch { }
          if (activeWindow != null)
          {
            IDesignerHost designer = null;
            try
            {
              designer = activeWindow.Object as IDesignerHost;
            }
            catch { }
            if (designer != null)
            {
              IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
              // Comparing root components, not host objects, matches the active window to this
              // module's document.
              if (host.RootComponent.Equals(designer.RootComponent))
                  return true;
            }
          }
        }
      }
      catch { }
    }
    return false;
  }

  /// <summary>
  /// CancelDefault is passed by reference, so VisualDesigner can stop the IDE's built-in Cut from
  /// running after it handles the command itself. The Copy, Paste and Delete handlers below follow
  /// the same pattern.
  /// </summary>
  private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
  {
    if(this.IsModuleSelected() && this.visualDesigner != null)
      this.visualDesigner.CutBeforeExecute(ref CancelDefault);
  }
  
  private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)  
  {
    if(this.IsModuleSelected() && this.visualDesigner != null)
      this.visualDesigner.CopyBeforeExecute(ref CancelDefault);
  }
  
  private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
  {
    if(this.IsModuleSelected() && this.visualDesigner != null)
      this.visualDesigner.PasteBeforeExecute(ref CancelDefault);
  }

  private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
  {
    if(this.IsModuleSelected() && this.visualDesigner != null)
      this.visualDesigner.DeleteBeforeExecute(ref CancelDefault);
  }
  #endregion
	
	#region Initialize method
  /// <summary>
  /// base.Initialize runs first because ComponentDesigner.GetService resolves services through the
  /// component's site, which the base records.
  /// </summary>
  public override void Initialize(IComponent component)
	{
		base.Initialize(component);
		ConnectEditCommands();
    // Only the first designer to initialise fills the shared provider. Later calls skip the query
    // because the field is static.
    if (VSOLEServises == null)
      VSOLEServises = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
    this.instance=component as ADXIEModule;

		// All five handlers are attached together, and Dispose detaches the same five.
		this.iComponentChangeService = (IComponentChangeService) GetService(typeof(IComponentChangeService));
		if (this.iComponentChangeService != null)
		{
			this.iComponentChangeService.ComponentAdding += new ComponentEventHandler(ComponentAdding);
			this.iComponentChangeService.ComponentAdded += new ComponentEventHandler(ComponentAdded);
			this.iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(ComponentPropertyChanged);
			this.iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(ComponentPropertyChanging);
			this.iComponentChangeService.ComponentRemoving += new ComponentEventHandler(ComponentRemoving);
		}

    // Both conditions must hold before the embedded view is built. Otherwise the designer keeps
    // the plain Control view that GetView falls back to.
    if (this.IsEmbeddedDesignerEnabled() && VSOLEServises != null)
    {
      try
      {
        // The integer keys are the indexes IHelpPanel.ExecuteVerb receives. SortedList keeps them
        // ordered 0, 1, 2, 3.
        this.helpVerbs[0] = "Getting Started";
        this.helpVerbs[1] = "Deployment";
        this.helpVerbs[2] = string.Empty;
        this.helpVerbs[3] = "ObroVik Forums";

        this.visualDesigner = new VisualDesigner(VSOLEServises);
        this.visualDesigner.Initialize(this, Control, (IDesignerHost)GetService(typeof(IDesignerHost)), 
          "IEModule", false, true);
      }
      catch (Exception E)
      {
        // A failure while building the embedded designer is reported in a message box owned by the
        // IDE main window instead of propagating, so designer initialisation still completes.
        MessageBox.Show(new IEModuleDesigner.MainWindow(this.GetHWND()), E.Message, "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
	}
  #endregion

  #region IRootDesigner Members + IsEmbeddedDesignerEnabled
  /// <summary>
  /// Reports a single view technology, Default, which GetView returns whatever value it is asked
  /// for.
  /// </summary>
  ViewTechnology[] IRootDesigner.SupportedTechnologies
  {
    get 
    {
      return new ViewTechnology[] {ViewTechnology.Default};
    }
  }

  /// <summary>
  /// Returns the embedded VisualDesigner view when one exists, and otherwise the designer's own
  /// Control.
  /// </summary>
  object IRootDesigner.GetView(ViewTechnology technology)
  {
    if (visualDesigner != null)
      return visualDesigner.View;
    return Control;
  }

  /// <summary>
  /// Reads the per-user DWORD EmbeddedDesignerEnabled. A missing value defaults to 1 and a missing
  /// key returns true, so the embedded designer is on unless the value is explicitly set. Only 1
  /// enables it: a value of 0 or 2 returns false.
  /// </summary>
  private bool IsEmbeddedDesignerEnabled()
  {
    using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(
      "SOFTWARE\\ObroVik\\User Settings\\ObroVik for Internet Explorer and .NET\\", false))
    {
      if (reg.CurrentKey != null)
      {
        int embeddedDesignerEnabled = (int)reg.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1);
        return embeddedDesignerEnabled == 1;
      }
    }
    return true;
  }
  #endregion

  #region Help panel (IDesignerPanel members)
  /// <summary>
  /// Toggles the panel's visibility. IHelpPanel.VisibleChanged then copies the new state onto the
  /// verb's check mark.
  /// </summary>
  private void OnVerbHelpPanel(object sender, EventArgs e)
  {
    if (visualDesigner != null)
      visualDesigner.IsHelpPanelVisible = !visualDesigner.IsHelpPanelVisible;
  }

  SortedList IHelpPanel.GetVerbs()
  {
    return helpVerbs;
  }

  /// <summary>
  /// The visible argument is ignored; the check mark is taken from IsHelpPanelVisible instead.
  /// </summary>
  void IHelpPanel.VisibleChanged(bool visible)
  {
    if (visualDesigner != null)
      helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
  }

  /// <summary>
  /// index is a key of helpVerbs. Cases 0 and 1 open a help topic and pass a different topic
  /// identifier when the DTE Version string equals "10.0". Case 3 passes a web address. Index 2,
  /// the empty entry, and any other index do nothing, as does a missing ProjectItem.
  /// </summary>
  void IHelpPanel.ExecuteVerb(int index)
  {
    ProjectItem projectItem = GetService(typeof(ProjectItem)) as ProjectItem;
    if (projectItem != null)
    {
      switch (index)
      {
        case 0:
          if (((DTE)projectItem.DTE).Version == "10.0")
            Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "ObdelixIeNetBhoSample", "ie");
          else
            Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "443ec606-5394-4ac6-88ee-1b1f6cfe62f9", "ie");
          break;
        case 1:
          if (((DTE)projectItem.DTE).Version == "10.0")
            Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "ObdelixIeNetBhoDeployment", "ie");
          else
            Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "23ba3979-17bc-460d-9999-d99d635bdb8e", "ie");
          break;
        case 3:
          Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "http://www.vendor.example/in-place.php?product=ie-addon&link=forum", "ie");
          break;
      }
    }
  }

  #endregion

	#region Verbs events
	/// <summary>
	/// Resolves the component type by name through the designer host, so nothing happens if the
	/// type cannot be loaded. The component is created inside a transaction so that undo treats it
	/// as one step, and it is then selected so the property grid shows it. The other OnVerbAdd
	/// handlers follow the same steps for their own type name.
	/// </summary>
	protected void OnVerbAddCommands(object sender, EventArgs e)
	{
		IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
		if(host != null)
		{
			Type type = host.GetType("ObroVik.IE.ADXIECommands");
			if(type != null)
			{
				// If CreateComponent throws, the using block disposes the uncommitted transaction,
				// which cancels it and rolls back any partial creation.
				using(DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIECommands..."))
				{
					IComponent component = host.CreateComponent(type);
					transaction.Commit();
					ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;		
					if (selectionService != null)
					{
						selectionService.SetSelectedComponents(new IComponent [] {component});
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds a module-wide main menu. VerbCommandExecute and ComponentAdding each refuse a second
	/// one.
	/// </summary>
	protected void OnVerbAddMainMenu(object sender, EventArgs e)
	{
		IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
		if(host != null)
		{
			Type type = host.GetType("ObroVik.IE.ADXIEMainMenu");
			if(type != null)
			{
        using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIEMainMenu..."))
				{
					IComponent component = host.CreateComponent(type);
					transaction.Commit();
					ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;		
					if (selectionService != null)
					{
            selectionService.SetSelectedComponents(new IComponent[] { component });
					}
				}
			}
		}
	}

	protected void OnVerbAddContextMenu(object sender, EventArgs e)
	{
		IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
		if(host != null)
		{
			Type type = host.GetType("ObroVik.IE.ADXIEContextMenu");
			if(type != null)
			{
        using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIEContextMenu..."))
				{
					IComponent component = host.CreateComponent(type);
					transaction.Commit();
					ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;		
					if (selectionService != null)
					{
            selectionService.SetSelectedComponents(new IComponent[] { component });
					}
				}
			}
		}
	}

	protected void OnVerbAddCommandBar(object sender, EventArgs e)
	{
		IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
		if(host != null)
		{
			Type type = host.GetType("ObroVik.IE.ADXIECommandBar");
			if(type != null)
			{
        using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIECommandBar..."))
				{
					IComponent component = host.CreateComponent(type);
					transaction.Commit();
					ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;		
					if (selectionService != null)
					{
            selectionService.SetSelectedComponents(new IComponent[] { component });
					}
				}
			}
		}
	}

	/// <summary>
	/// Keyboard shortcuts have no duplicate check anywhere in this class, so each call adds another
	/// one.
	/// </summary>
	protected void OnVerbAddShortcut(object sender, EventArgs e)
	{
		IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
		if(host != null)
		{
			Type type = host.GetType("ObroVik.IE.ADXIEKeyboardShortcut");
			if(type != null)
			{
        using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIEKeyboardShortcut..."))
				{
					IComponent component = host.CreateComponent(type);
					transaction.Commit();
					ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;		
					if (selectionService != null)
					{
            selectionService.SetSelectedComponents(new IComponent[] { component });
					}
				}
			}
		}
	}

	protected void OnVerbAddAdvancedBarsManager(object sender, EventArgs e)
	{
		IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
		if(host != null)
		{
			Type type = host.GetType("ObroVik.IE.ADXIEAdvancedBarsManager");
			if(type != null)
			{
        using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIEAdvancedBarsManager..."))
				{
					IComponent component = host.CreateComponent(type);
					transaction.Commit();
					ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;		
					if (selectionService != null)
					{
            selectionService.SetSelectedComponents(new IComponent[] { component });
					}
				}
			}
		}
	}

	/// <summary>
	/// The created type is ADXIEHTMLDocEvents, and ComponentAdding allows only one in the
	/// container.
	/// </summary>
	protected void OnVerbAddHTMLEvents(object sender, EventArgs e)
	{
		IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
		if(host != null)
		{
			Type type = host.GetType("ObroVik.IE.ADXIEHTMLDocEvents");
			if(type != null)
			{
        using (DesignerTransaction transaction = host.CreateTransaction("Creating new ObroVik.IE.ADXIEHTMLDocEvents..."))
				{
					IComponent component = host.CreateComponent(type);
					transaction.Commit();
					ISelectionService selectionService = GetService(typeof(ISelectionService)) as ISelectionService;		
					if (selectionService != null)
					{
            selectionService.SetSelectedComponents(new IComponent[] { component });
					}
				}
			}
		}
	}
	#endregion

	#region VSProject items scanning
  /// <summary>
  /// Returns the directory of the first active solution project's file. If there is no such
  /// project, it uses the project of the first selected item, or the project containing that item.
  /// Any failure returns an empty string. An empty ActiveSolutionProjects array returns empty at
  /// once, without falling back to the selection.
  /// </summary>
  public string GetProjectFolder()
  {
    try
    {
      GetDTE();
      if (DTEObj == null)
      {
        throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
      }
      DTE dte = (DTEObj as DTE);
      EnvDTE.Project project = null;
      System.Array activeSolutionProjects = null;
      try
      {
        activeSolutionProjects = dte.ActiveSolutionProjects as System.Array;
        if (activeSolutionProjects.Length == 0)
        {
          return string.Empty;
        }
        project = activeSolutionProjects.GetValue(0) as EnvDTE.Project;
      }
      catch (System.Exception)
      { }
      if (project == null && dte.SelectedItems != null && dte.SelectedItems.Count > 0)
      {
        // SelectedItems is an automation collection, so its first element is at index 1.
        EnvDTE.SelectedItem selItem = dte.SelectedItems.Item(1);
        if (selItem.Project != null)
          project = selItem.Project;
        else if (selItem.ProjectItem != null)
          project = selItem.ProjectItem.ContainingProject;
      }
      if (project != null)
        return Path.GetDirectoryName(project.FullName);
    }
    catch (System.Exception)
    { }
    return string.Empty;
  }
  #endregion

	/// <summary>
	/// Maps command names to the verb actions. The three singleton types are checked against the
	/// container first, so a duplicate shows a warning instead of reaching the exception thrown in
	/// ComponentAdding. Unknown names are ignored.
	/// </summary>
	public void VerbCommandExecute(string commandName)
	{
		switch(commandName)
		{
			// Scans the whole container and stops at the first ADXIEMainMenu found, returning
			// before any component is created.
			case ("ADXIEMainMenu"):
        for (int i = 0; i < this.instance.Container.Components.Count; i++)
        {
          IComponent component = this.instance.Container.Components[i];
          if (component is ADXIEMainMenu)
          {
            MessageBox.Show(new IEModuleDesigner.MainWindow(this.GetHWND()), "This components is already added.", "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
          }
        }
				OnVerbAddMainMenu(this, EventArgs.Empty);
				break;
			case ("ADXIEKeyboardShortcut"):
				OnVerbAddShortcut(this, EventArgs.Empty);
				break;
			case ("ADXIEAdvancedBarsManager"):
        for (int i = 0; i < this.instance.Container.Components.Count; i++)
        {
          IComponent component = this.instance.Container.Components[i];
          if (component is ADXIEAdvancedBarsManager)
          {
            MessageBox.Show(new IEModuleDesigner.MainWindow(this.GetHWND()), "This components is already added.", "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
          }
        }
        OnVerbAddAdvancedBarsManager(this, EventArgs.Empty);
				break;
			case ("ADXIEHTMLDocEvents"):
        for (int i = 0; i < this.instance.Container.Components.Count; i++)
        {
          IComponent component = this.instance.Container.Components[i];
          if (component is ADXIEHTMLDocEvents)
          {
            MessageBox.Show(new IEModuleDesigner.MainWindow(this.GetHWND()), "This components is already added.", "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
          }
        }
        OnVerbAddHTMLEvents(this, EventArgs.Empty);
				break;
			// The four Edit cases open the same property editors as the context-menu verbs.
			case ("EditBars"):
        EditorServiceContext.EditValue(this, this.instance, "Bars");
				break;
			case ("EditCommands"):
        EditorServiceContext.EditValue(this, this.instance, "Commands");
				break;
			case ("EditCTXMenu"):
        EditorServiceContext.EditValue(this, this.instance, "ContextMenu");
				break;
			case ("EditToolbars"):
        EditorServiceContext.EditValue(this, this.instance, "ToolBars");
				break;
		}
	}

	#region About method
	/// <summary>
	/// Shows the About box modally, owned by the IDE main window, and disposes it when the dialog
	/// closes.
	/// </summary>
	public void OnVerbAbout(object sender, EventArgs e)
	{
		About box = new About();
		if(box != null)
		{
      box.Status = "Registered";
			box.ShowDialog(new IEModuleDesigner.MainWindow(GetHWND()));
			box.Dispose();
		}
	}
	#endregion

	#region Resx resources scanning
  /// <summary>
  /// Walks an automation ProjectItems collection by late binding, using 1-based indexes. For each
  /// .resx file it reads the file and adds only the entries whose value is an Icon. Every other
  /// item is treated as a container and searched recursively, with its name added to the prefix.
  /// For example, a folder Images holding Main.resx with icon AppIcon gives "Images.Main.AppIcon",
  /// or "Main.AppIcon" when isCPP is true.
  /// </summary>
  private void ScanItems(ListBox listBox, object items, string parentName, bool isCPP)
  {

    string itemName, fullName;
    object item = null;
    object subItems = null;
    ResXResourceReader reader = null;

    int count = (int)items.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, items, null);

    for (int i = 1; i <= count; i++)
    {
      item = items.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, items, new object[] { i });
      itemName = (string)item.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, item, null);

      // The extension comparison goes through Globals.CompareOBDELIXStrings, not ==.
      if (ObroVik.Design.Globals.CompareOBDELIXStrings(Path.GetExtension(itemName), ".resx"))
      {

        // FileNames takes a short index. Index 0 is passed to get the item's file path.
        fullName = (string)item.GetType().InvokeMember("FileNames", BindingFlags.GetProperty, null, item, new object[] { (short)0 });

        if (System.IO.File.Exists(fullName))
        {

          try
          {
            // Changing the current directory to the .resx file's folder lets relative file
            // references inside the resource file be resolved from there while the reader
            // enumerates.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(fullName));
            reader = new ResXResourceReader(fullName);

            System.Collections.IDictionaryEnumerator id = reader.GetEnumerator();
            while (id.MoveNext())
            {
              // Strings, bitmaps and any other non-icon values are skipped.
              if (!(id.Value is System.Drawing.Icon))
                continue;

              if (isCPP)
              {
                listBox.Items.Add(Path.GetFileNameWithoutExtension(fullName) + "." + (string)id.Key);
              }
              else
              {
                listBox.Items.Add(parentName + Path.GetFileNameWithoutExtension(fullName) + "." + (string)id.Key);
              }
            }

          }
          finally
          {

            // The reader is closed in finally, so a .resx that fails to parse does not leave the
            // file open before the scan moves on.
            if (reader != null)
            {
              reader.Close();
              reader = null;
            }

          }
        }

      }
      else
      {
        
				try
				{
          // Adds "itemName." to the prefix before descending, so names found deeper carry the
          // folder path.
          parentName = parentName + itemName + ".";
          subItems = item.GetType().InvokeMember("ProjectItems", BindingFlags.GetProperty, null, item, null);
          int countItems = (int)subItems.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, subItems, null);
          // Recursion happens only when the item has children, which skips leaf files that are not
          // .resx.
          if (countItems > 0)
          {
						ScanItems(listBox, subItems, parentName, isCPP);
					}
				}
				finally
				{
					// Removes every occurrence of "itemName." from the prefix so that the next
					// sibling starts from the shorter prefix.
					parentName = parentName.Replace(itemName + ".", string.Empty);
				}

      }

    }
  }

  /// <summary>
  /// Fills listBox with icon resource names from the first active solution project. A missing DTE
  /// throws before any work starts, and an empty project list returns with the list box unchanged.
  /// Errors after that point are swallowed, so the caller may get a partial list.
  /// </summary>
  internal void ScanResxs(ListBox listBox)
  {

    object rootObj = null;

    GetDTE();
    if (DTEObj == null)
    {
      throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
    }

    System.Array activeSolutionProjects = dteObj.GetType().InvokeMember("ActiveSolutionProjects", BindingFlags.GetProperty, null, dteObj, null) as System.Array;

    if (activeSolutionProjects.Length == 0)
    {
      return;
    }

    try
    {

      bool isCPP = false;
      string kind = string.Empty;

      // Only the first active project is scanned, even when several are selected.
      rootObj = activeSolutionProjects.GetValue(0);

      try
      {

        kind = (string)rootObj.GetType().InvokeMember("Kind", BindingFlags.GetProperty, null, rootObj, null);

        // A project Kind equal to this constant is treated as C++. The project is then saved
        // through its Object, and ScanItems leaves the folder prefix out of the names.
        if (ObroVik.Design.Globals.CompareOBDELIXStrings(kind, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"))
        {
          isCPP = true;
          object projectObj = rootObj.GetType().InvokeMember("Object", BindingFlags.GetProperty, null, rootObj, null);
          projectObj.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, projectObj, null);
        }
        else
        {
          string projectFullName = (string)rootObj.GetType().InvokeMember("FullName", BindingFlags.GetProperty, null, rootObj, null);
          // Projects of any other kind are saved to their own FullName. Any failure during the
          // save is ignored and the scan goes on.
          rootObj.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, rootObj, new object[] { projectFullName });
        }

      }
      catch { }

      // BeginUpdate stops the list box repainting for each item, and the EndUpdate in finally
      // repaints it once at the end.
      listBox.BeginUpdate();

      object rootItems = rootObj.GetType().InvokeMember("ProjectItems", BindingFlags.GetProperty, null, rootObj, null);
      ScanItems(listBox, rootItems, string.Empty, isCPP);
    }
    catch {}
    finally
    {
      listBox.EndUpdate();

      // Releases the project's runtime callable wrapper so the automation object is not held until
      // garbage collection.
      if (rootObj != null) Marshal.ReleaseComObject(rootObj);
    }
  }
  #endregion

  #region Bars and Toolbars scanning
  /// <summary>
  /// Walks a code-model class's base list recursively and returns true once a base resolves to
  /// baseType or a subclass of it. For example, if Foo derives from MyBar and MyBar derives from
  /// ADXIEBar, "MyNs.MyBar" is not found as a runtime type, so MyBar's own bases are searched,
  /// where "ObroVik.IE.ADXIEBar" matches. Any exception ends the walk with false.
  /// </summary>
  private bool ProcessBases(object classObj, Type baseType)
  {
    Type type;
    int count;
    string plainText;
    vsCMElement kind;

    object item = null;
    object allBases = null;
    try
    {
      allBases = classObj.GetType().InvokeMember("Bases", BindingFlags.GetProperty, null, classObj, null);
      count = (int)allBases.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, allBases, null);
      for (int i = 1; i <= count; ++i)
      {
        item = null;
        try
        {
          item = allBases.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, allBases, new object[] { i });
          // Kind arrives as a boxed late-bound value, so Convert.ToInt32 turns it into the integer
          // the nested vsCMElement enum is cast from.
          kind = (vsCMElement)System.Convert.ToInt32(item.GetType().InvokeMember("Kind", System.Reflection.BindingFlags.GetProperty, null, item, null));
          // Class bases and C++ base entries are followed. Other kinds of base, such as
          // interfaces, are skipped.
          if (kind == vsCMElement.vsCMElementClass || kind == vsCMElement.vsCMElementVCBase)
          {

            plainText = (string)item.GetType().InvokeMember("FullName", System.Reflection.BindingFlags.GetProperty, null, item, null);
            // C++ code-model names use "::" separators. Converting them to dots lets them match
            // .NET type names.
            plainText = plainText.Replace("::", ".");
            // A name with no dot is taken to be declared in ObroVik.IE. For example, "ADXIEBar"
            // becomes "ObroVik.IE.ADXIEBar".
            if (plainText.IndexOf(".") == -1)
            {
              plainText = "ObroVik.IE." + plainText;
            }
            // Type.GetType only finds types in the calling assembly or in mscorlib unless the name
            // is assembly-qualified, so the base type's own assembly (ObroVik.IE) is asked too.
            // Names found in neither go to the recursive branch.
            type = Type.GetType(plainText, false, true) ?? baseType.Assembly.GetType(plainText, false, true);

            if (type != null)
            {
              if (type.IsSubclassOf(baseType) || type.Equals(baseType))
                return true;
              else
              {
                // The known type may still inherit from baseType further up
                if (ProcessBases(item, baseType))
                  return true;
              }
            }
            else
            {
              // Unknown type: keep walking its bases
              if (ProcessBases(item, baseType))
                return true;
            }
          }
        }
        finally
        {
          // Each base element is released after use, including after a recursive call that
          // received it.
          if (item != null)
            Marshal.ReleaseComObject(item);
        }

      }
    }
    catch { }
    finally
    {
      if (allBases != null)
        Marshal.ReleaseComObject(allBases);
    }
    return false;
  }

  /// <summary>
  /// Adds the class's full name, with "::" replaced by dots, when ProcessBases finds baseType in
  /// its inheritance chain.
  /// </summary>
  private void ProcessClass(object _class, ListBox listBox, Type baseType)
  {
    int iAccess = System.Convert.ToInt32(_class.GetType().InvokeMember("Access", System.Reflection.BindingFlags.GetProperty, null, _class, null));
    if (ProcessBases(_class, baseType))
    {
      string candidate = (string)_class.GetType().InvokeMember("FullName", System.Reflection.BindingFlags.GetProperty, null, _class, null);
      listBox.Items.Add(candidate.Replace("::", "."));
    }
  }

  /// <summary>
  /// Visits the members of a code-model namespace. Classes are checked and nested namespaces are
  /// searched recursively, while types nested inside classes are not visited. There is no catch
  /// here, so an exception rises to the calling Scan method, whose catch stops the whole scan.
  /// </summary>
  private void ProcessNamespace(object _namespace, ListBox listBox, Type baseType)
  {

    vsCMElement kind;

    object item = null;
    object modelElements = null;
    int count;
    try
    {
      modelElements = _namespace.GetType().InvokeMember("Members", BindingFlags.GetProperty, null, _namespace, null);
      //Scan 'modelElements' to find out the subspaces and
      //the imperative classes.
      {
        // Members is an automation collection, so it is counted and indexed from 1 to Count.
        count = (int)modelElements.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, modelElements, null);
        for (int i = 1; i <= count; ++i)
        {
          item = null;
          try
          {
            item = modelElements.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, modelElements, new object[] { i });
            kind = (vsCMElement)System.Convert.ToInt32(item.GetType().InvokeMember("Kind", System.Reflection.BindingFlags.GetProperty, null, item, null));
            switch (kind)
            {
              case vsCMElement.vsCMElementClass: ProcessClass(item, listBox, baseType);
                break;
              case vsCMElement.vsCMElementNamespace: ProcessNamespace(item, listBox, baseType);
                break;
            }//switch
          }
          finally
          {
            if (item != null)
              Marshal.ReleaseComObject(item);
          }
        }//for
      }
    }
    finally
    {
      if (modelElements != null)
        Marshal.ReleaseComObject(modelElements);
    }
  }

  /// <summary>
  /// Walks a project's item tree. An item with a FileCodeModel has its top-level code elements
  /// checked for classes and namespaces. An item without one, such as a folder, is searched as a
  /// container through a recursive call.
  /// </summary>
  private void ProcessItems(object rootObj, ListBox listBox, Type baseType)
  {
    vsCMElement kind;

    int countItems, countElements;
    object item = null;
    object fileCodeModel = null;
    object modelElements = null;
    object element = null;
    object subItems = null;
    try
    {
      subItems = rootObj.GetType().InvokeMember("ProjectItems", System.Reflection.BindingFlags.GetProperty, null, rootObj, null);
      countItems = (int)subItems.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, subItems, null);
      for (int i = 1; i <= countItems; ++i)
      {
        // Clearing all three at the start of each pass stops the finally block from releasing
        // objects left over from the previous item a second time.
        item = fileCodeModel = modelElements = null;
        try
        {
          item = subItems.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, subItems, new object[] { i });
          fileCodeModel = item.GetType().InvokeMember("FileCodeModel", System.Reflection.BindingFlags.GetProperty, null, item, null);
          if (fileCodeModel != null)
          {
            modelElements = fileCodeModel.GetType().InvokeMember("CodeElements", System.Reflection.BindingFlags.GetProperty, null, fileCodeModel, null);
            countElements = (int)modelElements.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, modelElements, null);
            //Scan 'modelElements' to find out the subspaces and
            //the imperative classes.
            for (int j = 1; j <= countElements; ++j)
            {
              element = null;
              try
              {
                element = modelElements.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, modelElements, new object[] { j });
                kind = (vsCMElement)System.Convert.ToInt32(element.GetType().InvokeMember("Kind", System.Reflection.BindingFlags.GetProperty, null, element, null));
                switch (kind)
                {
                  case vsCMElement.vsCMElementClass: ProcessClass(element, listBox, baseType);
                    break;
                  case vsCMElement.vsCMElementNamespace: ProcessNamespace(element, listBox, baseType);
                    break;
                }//switch
              }
              finally
              {
                if (element != null) Marshal.ReleaseComObject(element);
              }
            }//for
          }
          else
          {
            ProcessItems(item, listBox, baseType);
          }//if
        }
        finally
        {
          // Objects are released in the reverse order of acquisition: elements first, then the
          // code model, then the item.
          if (modelElements != null) Marshal.ReleaseComObject(modelElements);
          if (fileCodeModel != null) Marshal.ReleaseComObject(fileCodeModel);
          if (item != null) Marshal.ReleaseComObject(item);
        }
      }//for `countItems'
    }
    finally
    {
      if (subItems != null) Marshal.ReleaseComObject(subItems);
    }
  }

  /// <summary>
  /// Lists project classes that derive from ADXIEBar. Projects whose Kind equals the listed
  /// constant are skipped, which leaves the list box as it was. A missing DTE throws, and scan
  /// errors are swallowed.
  /// </summary>
  public void ScanBarTypes(ListBox listBox)
  {

    object rootObj = null;

    GetDTE();
    if (DTEObj == null)
    {
      throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
    }

    System.Array activeSolutionProjects = dteObj.GetType().InvokeMember("ActiveSolutionProjects", BindingFlags.GetProperty, null, dteObj, null) as System.Array;

    if (activeSolutionProjects.Length == 0)
    {
      return;
    }

    try
    {

      rootObj = activeSolutionProjects.GetValue(0);
      string kind = (string)rootObj.GetType().InvokeMember("Kind", BindingFlags.GetProperty, null, rootObj, null);
      if (!ObroVik.Design.Globals.CompareOBDELIXStrings(kind, "{656346D9-4656-40DA-A068-22D5425D4639}"))
      {
        listBox.BeginUpdate();
        ProcessItems(rootObj, listBox, typeof(ADXIEBar));
      }
    }
    catch { }
    finally
    {
      listBox.EndUpdate();

      if (rootObj != null) Marshal.ReleaseComObject(rootObj);
    }

  }

  /// <summary>
  /// Follows the same flow as ScanBarTypes with ADXIEToolbar as the base type.
  /// </summary>
  public void ScanToolBarTypes(ListBox listBox)
  {

    object rootObj = null;

    GetDTE();
    if (DTEObj == null)
    {
      throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
    }

    System.Array activeSolutionProjects = dteObj.GetType().InvokeMember("ActiveSolutionProjects", BindingFlags.GetProperty, null, dteObj, null) as System.Array;

    if (activeSolutionProjects.Length == 0)
    {
      return;
    }

    try
    {

      rootObj = activeSolutionProjects.GetValue(0);
      string kind = (string)rootObj.GetType().InvokeMember("Kind", BindingFlags.GetProperty, null, rootObj, null);
      if (!ObroVik.Design.Globals.CompareOBDELIXStrings(kind, "{656346D9-4656-40DA-A068-22D5425D4639}"))
      {
        listBox.BeginUpdate();
        ProcessItems(rootObj, listBox, typeof(ADXIEToolbar));
      }
    }
    catch { }
    finally
    {
      listBox.EndUpdate();

      if (rootObj != null)
      {
        Marshal.ReleaseComObject(rootObj);
      }
    }
  }

  /// <summary>
  /// Makes two passes over the same project, so classes deriving from ADXIEBar are listed before
  /// those deriving from ADXIEToolbar.
  /// </summary>
  public void ScanAllTypes(ListBox listBox)
  {

    object rootObj = null;

    GetDTE();
    if (DTEObj == null)
    {
      throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
    }

    System.Array activeSolutionProjects = dteObj.GetType().InvokeMember("ActiveSolutionProjects", BindingFlags.GetProperty, null, dteObj, null) as System.Array;

    if (activeSolutionProjects.Length == 0)
    {
      return;
    }

    try
    {

      rootObj = activeSolutionProjects.GetValue(0);
      string kind = (string)rootObj.GetType().InvokeMember("Kind", BindingFlags.GetProperty, null, rootObj, null);
      if (!ObroVik.Design.Globals.CompareOBDELIXStrings(kind, "{656346D9-4656-40DA-A068-22D5425D4639}"))
      {
        listBox.BeginUpdate();
        ProcessItems(rootObj, listBox, typeof(ADXIEBar));
        ProcessItems(rootObj, listBox, typeof(ADXIEToolbar));
      }
    }
    catch { }
    finally
    {
      listBox.EndUpdate();

      if (rootObj != null) Marshal.ReleaseComObject(rootObj);
    }

  }

  /// <summary>
  /// Follows the same flow as ScanBarTypes with ADXIEAdvancedBar as the base type.
  /// </summary>
  public void ScanAdvancedBarsTypes(ListBox listBox)
  {

    object rootObj = null;

    GetDTE();
    if (DTEObj == null)
    {
      throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
    }

    System.Array activeSolutionProjects = dteObj.GetType().InvokeMember("ActiveSolutionProjects", BindingFlags.GetProperty, null, dteObj, null) as System.Array;

    if (activeSolutionProjects.Length == 0)
    {
      return;
    }

    try
    {

      rootObj = activeSolutionProjects.GetValue(0);
      string kind = (string)rootObj.GetType().InvokeMember("Kind", BindingFlags.GetProperty, null, rootObj, null);
      if (!ObroVik.Design.Globals.CompareOBDELIXStrings(kind, "{656346D9-4656-40DA-A068-22D5425D4639}"))
      {
        listBox.BeginUpdate();
        ProcessItems(rootObj, listBox, typeof(ADXIEAdvancedBar));
      }
    }
    catch { }
    finally
    {
      listBox.EndUpdate();

      if (rootObj != null) Marshal.ReleaseComObject(rootObj);
    }
  }
  #endregion

	#region Component property changing/changed event handlers

	/// <summary>
	/// Throwing from the ComponentChanging handler sends the exception back to whoever started the
	/// change. A rename is therefore refused while the custom tree-view collection editor has an
	/// active instance. Changes to any other member pass through.
	/// </summary>
	protected virtual void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
	{
        if (e.Member != null)
            if (e.Member.Name == "Name")
            {
                if (ADXIECustomTreeViewCollectionEditor.ActiveInstance != null)
                    throw new ApplicationException("This property can only be changed in the Properties window of Visual Studio. Please close the designer window and choose the component in the Properties window.");
            }
	}

  /// <summary>
  /// Keeps command image indexes inside their image lists. When an ImageList component changes, the
  /// first ADXIECommands found in the container that uses that list is checked. When the
  /// NormalImages or LargeImages property of an ADXIECommands changes, its commands are checked
  /// against the new list. For example, if a list shrinks from 5 images to 3, a command with index
  /// 4 is reset to -1 and one with index 2 keeps its index.
  /// </summary>
  protected virtual void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
  {

    // A change with no Member describes the whole component, so it is ignored.
    if (e.Member == null) return;

    if (e.Component is ImageList)
    {
      foreach (IComponent component in instance.Container.Components)
      {
        if (component is ADXIECommands)
        {
          ADXIECommands commands = component as ADXIECommands;
          if (e.Component.Equals(commands.NormalImages))
          {
            for (int i = 0; i < (commands.Controls as ADXIECommandCollection).Count; i++)
            {
              ADXIECustomCommand command = commands.Controls[i] as ADXIECustomCommand;
              if (command != null && (command.NormalImage >= (e.Component as ImageList).Images.Count))
              {
                command.NormalImage = -1;
              }
            }
          }
          if (e.Component.Equals(commands.LargeImages))
          {
            for (int i = 0; i < (commands.Controls as ADXIECommandCollection).Count; i++)
            {
              ADXIECustomCommand command = commands.Controls[i] as ADXIECustomCommand;
              if (command != null && (command.LargeImage >= (e.Component as ImageList).Images.Count))
              {
                command.LargeImage = -1;
              }
            }
          }
          // The loop stops after the first ADXIECommands found, whether or not it used the changed
          // list. ComponentAdding allows only one such component per container.
          break;
        }
      }
    }
    else
    {
      if (ObroVik.Design.Globals.CompareOBDELIXStrings(e.Member.Name, "NormalImages"))
      {
        if (e.Component is ADXIECommands)
        {
          ADXIECommands commands = e.Component as ADXIECommands;
          for (int i = 0; i < (commands.Controls as ADXIECommandCollection).Count; i++)
          {
            ADXIECustomCommand command = commands.Controls[i] as ADXIECustomCommand;
            // When the new value is null, every command's NormalImage is reset, because there is
            // no list left for an index to point into.
            if (command != null && ((e.NewValue == null) || (command.NormalImage >= (e.NewValue as ImageList).Images.Count)))
            {
              command.NormalImage = -1;
            }
          }
        }
      }
      else if (ObroVik.Design.Globals.CompareOBDELIXStrings(e.Member.Name, "LargeImages"))
      {
        if (e.Component is ADXIECommands)
        {
          ADXIECommands commands = e.Component as ADXIECommands;
          for (int i = 0; i < (commands.Controls as ADXIECommandCollection).Count; i++)
          {
            ADXIECustomCommand command = commands.Controls[i] as ADXIECustomCommand;
            if (command != null && (((e.NewValue == null) || (command.LargeImage >= (e.NewValue as ImageList).Images.Count))))
            {
              command.LargeImage = -1;
            }
          }
        }
      }
    }	
  }
  #endregion

	#region Component removing/adding event handlers, also ComponentAdded

  /// <summary>
  /// No action is taken, although the handler is still subscribed in Initialize and unsubscribed in
  /// Dispose.
  /// </summary>
  protected virtual void ComponentRemoving(object sender, ComponentEventArgs e)
	{
  }

	/// <summary>
	/// Throwing here rejects a second ADXIEHTMLDocEvents, ADXIECommands, ADXIEMainMenu or
	/// ADXIEAdvancedBarsManager, whether it comes from the toolbox or from a verb. The new
	/// component is not yet in the container when this event fires, so the loop cannot find the
	/// component itself.
	/// </summary>
	protected virtual void ComponentAdding(object sender, ComponentEventArgs e)
	{
    if (e.Component is ADXIEHTMLDocEvents)
    {
      for (int i = 0; i < this.instance.Container.Components.Count; i++)
      {
        IComponent component = this.instance.Container.Components[i];
        if (component is ADXIEHTMLDocEvents)
        {
          throw new Exception("This components is already added.");
        }
      }
    }
    else if (e.Component is ADXIECommands)
    {
      for (int i = 0; i < this.instance.Container.Components.Count; i++)
      {
        IComponent component = this.instance.Container.Components[i];
        if (component is ADXIECommands)
        {
          throw new Exception("This components is already added.");
        }
      }
    }
    else if (e.Component is ADXIEMainMenu)
    {
      for (int i = 0; i < this.instance.Container.Components.Count; i++)
      {
        IComponent component = this.instance.Container.Components[i];
        if (component is ADXIEMainMenu)
        {
          throw new Exception("This components is already added.");
        }
      }
    }
    else if (e.Component is ADXIEAdvancedBarsManager)
    {
      for (int i = 0; i < this.instance.Container.Components.Count; i++)
      {
        IComponent component = this.instance.Container.Components[i];
        if (component is ADXIEAdvancedBarsManager)
        {
          throw new Exception("This components is already added.");
        }
      }
    }
	}

	/// <summary>
	/// A newly added command gets its site name as its initial Caption, so it shows a non-empty
	/// label until the user edits it.
	/// </summary>
	protected virtual void ComponentAdded(object sender, ComponentEventArgs e)
	{
    if (e.Component is ADXIECustomCommand)
    {
      ADXIECustomCommand cmd = e.Component as ADXIECustomCommand;
      cmd.Caption = cmd.Site.Name;
    }
  }
  #endregion

  /// <summary>
  /// Detaches the same five handlers that Initialize attached. Removing a new delegate built from
  /// the same method and target removes the earlier subscription. The embedded designer is disposed
  /// and cleared before the base class cleans up.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {

      DisconnectEditCommands();

      if (visualDesigner != null)
      {
        visualDesigner.Dispose();
        visualDesigner = null;
      }

      if (this.iComponentChangeService != null)
      {
        this.iComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(ComponentPropertyChanged);
        this.iComponentChangeService.ComponentChanging -= new ComponentChangingEventHandler(ComponentPropertyChanging);
        this.iComponentChangeService.ComponentAdding -= new ComponentEventHandler(ComponentAdding);
        this.iComponentChangeService.ComponentAdded -= new ComponentEventHandler(ComponentAdded);
        this.iComponentChangeService.ComponentRemoving -= new ComponentEventHandler(ComponentRemoving);
      }

    }
    base.Dispose(disposing);
  }

  #region Nested Types

  /// <summary>
  /// Wraps the integer handle from GetHWND as an IWin32Window so that it can be passed as the owner
  /// of message boxes and dialogs.
  /// </summary>
  private class MainWindow : System.Windows.Forms.IWin32Window
  {
    private int handle;

    public MainWindow(int handle)
    {
      this.handle = handle;
    }

    public IntPtr Handle
    {
      get
      {
        return new IntPtr(handle);
      }
    }
  }

  private enum vsCMAccess
  {
    vsCMAccessAssemblyOrFamily = 64,
    vsCMAccessDefault = 32,
    vsCMAccessPrivate = 2,
    vsCMAccessProject = 4,
    vsCMAccessProjectOrProtected = 12,
    vsCMAccessProtected = 8,
    vsCMAccessPublic = 1,
    vsCMAccessWithEvents = 128,
  }

  /// <summary>
  /// Inside this class the nested enum hides the EnvDTE type of the same name. The late-bound Kind
  /// integers are cast to it, so its values must match the code-model numbering.
  /// </summary>
  private enum vsCMElement
  {
    vsCMElementAssignmentStmt = 16,
    vsCMElementAttribute = 7,
    vsCMElementClass = 1,
    vsCMElementDeclareDecl = 24,
    vsCMElementDefineStmt = 25,
    vsCMElementDelegate = 9,
    vsCMElementEnum = 10,
    vsCMElementEvent = 38,
    vsCMElementEventsDeclaration = 22,
    vsCMElementFunction = 2,
    vsCMElementFunctionInvokeStmt = 14,
    vsCMElementIDLCoClass = 33,
    vsCMElementIDLImport = 31,
    vsCMElementIDLImportLib = 32,
    vsCMElementIDLLibrary = 34,
    vsCMElementImplementsStmt = 18,
    vsCMElementImportStmt = 35,
    vsCMElementIncludeStmt = 27,
    vsCMElementInheritsStmt = 17,
    vsCMElementInterface = 8,
    vsCMElementLocalDeclStmt = 13,
    vsCMElementMacro = 29,
    vsCMElementMap = 30,
    vsCMElementMapEntry = 36,
    vsCMElementModule = 39,
    vsCMElementNamespace = 5,
    vsCMElementOptionStmt = 19,
    vsCMElementOther = 0,
    vsCMElementParameter = 6,
    vsCMElementProperty = 4,
    vsCMElementPropertySetStmt = 15,
    vsCMElementStruct = 11,
    vsCMElementTypeDef = 26,
    vsCMElementUDTDecl = 23,
    vsCMElementUnion = 12,
    vsCMElementUsingStmt = 28,
    vsCMElementVariable = 3,
    vsCMElementVBAttributeGroup = 21,
    vsCMElementVBAttributeStmt = 20,
    vsCMElementVCBase = 37,
  }

  #endregion // Nested Types
}
}
