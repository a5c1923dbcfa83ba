/*
 * Supplies the Visual Studio design-time root designer for an ADXIEBarModule component. Initialize
 * grabs the host services and subscribes to component change events. When the registry allows it,
 * it also hosts an embedded VisualDesigner that GetView returns as the design surface. Designer
 * verbs add child components, open the context menu editor, toggle the help panel and show the
 * About box. Several helpers reach the IDE's automation object through the ProjectItem service,
 * either to own dialogs or to walk the active project's .resx files and list the icon resources
 * found there. Dispose detaches the edit command hooks, disposes the visual designer and
 * unsubscribes the change events.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Design;
using System.ComponentModel.Design;
using System.Resources;
using System.IO;
using System.Reflection;
using System.Collections;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using EnvDTE;
using ObroVik.Design;
using ObroVik.Projects.Common;

namespace ObroVik.IE.Design
{
    /// <summary>
    /// ObroVik Internet Explorer Bar Module designer
    /// </summary>
    [ComVisible(false)]
    public partial class IEBarModuleDesigner : IEBaseControlDesigner, IRootDesigner, IDesigner, IDisposable, IHelpPanel
    {
        /// <summary>
        /// Holds the automation object from the most recent GetDTE call; it is null when no
        /// ProjectItem service was available.
        /// </summary>
        private object dteObj = null;
        private ADXIEBarModule instance;
        private IComponentChangeService iComponentChangeService;
        private DesignerVerbCollection verbCollection;
        /// <summary>
        /// Static, so it is shared by every designer instance in the process; Initialize fills it
        /// only while it is still null.
        /// </summary>
        private static IOleServiceProvider VSOLEServises;
        private VisualDesigner visualDesigner;
        /// <summary>
        /// Cut, copy, paste and delete command event sources whose BeforeExecute hooks route to the
        /// matching handlers below.
        /// </summary>
        private CommandEvents cutEvent;
        private CommandEvents copyEvent;
        private CommandEvents pasteEvent;
        private CommandEvents deleteEvent;
        /// <summary>
        /// Kept separately from the verb collection so the help panel's visibility callback can set
        /// this verb's check mark.
        /// </summary>
        private DesignerVerb helpPanelVerb;

        /// <summary>
        /// Maps help panel item indexes to captions; IHelpPanel.GetVerbs hands it out and
        /// ExecuteVerb acts on the same indexes.
        /// </summary>
        private SortedList helpVerbs = new SortedList();

        public IEBarModuleDesigner()
        {
        }

        /// <summary>Returns component's verbs</summary>
        public override DesignerVerbCollection Verbs
        {
            get
            {
                // The collection is built once on first access and cached, so every later read
                // returns the same verb objects.
                if (verbCollection == null)
                {
                    // Verb order here sets the order shown in the IDE; helpPanelVerb is assigned
                    // inside the array initializer so it refers to the same object that ends up in
                    // the collection.
                    verbCollection = new DesignerVerbCollection
                    (
                        new DesignerVerb[] {
                        new DesignerVerb("Add Main Menu", new EventHandler(OnVerbAddMainMenu)),
                        new DesignerVerb("Add Keyboard Shortcut", new EventHandler(OnVerbAddShortcut)),
                        new DesignerVerb("Add HTML Events", new EventHandler(OnVerbAddHTMLEvents)),
                        new DesignerVerb("Edit Context Menu Items", new EventHandler(OnVerbEditCTXItems)),
                        (helpPanelVerb = new DesignerVerb("Help Panel", new EventHandler(OnVerbHelpPanel))),
                        new DesignerVerb("About...", new EventHandler(OnVerbAbout))
                    });
                }
                return verbCollection;
            }
        }

        /// <summary>
        /// Respond to the "About..." verb. Displays an about box.
        /// </summary>
        /// <param name="sender">Verb</param>
        /// <param name="e">Event arguments</param>
        public void OnVerbAbout(object sender, EventArgs e)
        {
            About about = new About();
            if (about != null)
            {
                about.Status = "Registered";
                // Parents the About dialog to the IDE main window; when no automation object is
                // found, GetHWND yields 0 and the owner handle is IntPtr.Zero.
                about.ShowDialog(new MainWindow(GetHWND()));
                about.Dispose();
            }
        }

        /// <summary>
        /// Respond to the "Context Menu Items" verb
        /// </summary>
        /// <param name="sender">Verb</param>
        /// <param name="e">Event arguments</param>
        protected void OnVerbEditCTXItems(object sender, System.EventArgs e)
        {
            // Opens the value editor for the module's property named "IEContextMenu", passing this
            // designer as the context.
            EditorServiceContext.EditValue(this, this.instance, "IEContextMenu");
        }

        /// <summary>
        /// Returns true only when the IDE's active window hosts a designer whose root component
        /// equals this designer's root, so clipboard commands are intercepted only while this
        /// module's design surface is active.
        /// </summary>
        private bool IsModuleSelected()
        {
            // With no ProjectItem service the method returns false without touching the IDE.
            ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
            if (projectItem != null)
            {
                try
                {
                    DTE dte = projectItem.DTE;
                    if (dte != null)
                    {
                        EnvDTE.Window activeWindow = null;

                        // Reading ActiveWindow can throw, so that failure is swallowed and treated
                        // as no active window.
                        try
                        {
                            activeWindow = dte.ActiveWindow;
                        }
                        catch
                        {
                        }

                        if (activeWindow != null)
                        {
                            IDesignerHost host = null;

                            try
                            {
                                // Windows that are not designers, such as code editors, give null
                                // here and fall through to false.
                                host = activeWindow.Object as IDesignerHost;
                            }
                            catch
                            {
                            }

                            if (host != null)
                            {
                                IDesignerHost designer = this.GetService(typeof(IDesignerHost)) as IDesignerHost;

                                // If this designer has no IDesignerHost, the resulting exception
                                // is caught by the outer catch and the method returns false.
                                if (designer.RootComponent.Equals(host.RootComponent))
                                    return true;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Matches the CommandEvents.BeforeExecute signature; setting CancelDefault to true through
        /// the visual designer stops the IDE's own cut.
        /// </summary>
        private void CutBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            // Both conditions must hold: the command must target this module's surface, and the
            // embedded designer must exist, which it does only when Initialize created it.
            if ((IsModuleSelected()) && (visualDesigner != null))
            {
                visualDesigner.CutBeforeExecute(ref CancelDefault);
            }
        }

        private void CopyBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if ((IsModuleSelected()) && (visualDesigner != null))
            {
                visualDesigner.CopyBeforeExecute(ref CancelDefault);
            }
        }

        private void PasteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if ((IsModuleSelected()) && (visualDesigner != null))
            {
                visualDesigner.PasteBeforeExecute(ref CancelDefault);
            }
        }

        private void DeleteBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
        {
            if ((IsModuleSelected()) && (visualDesigner != null))
            {
                visualDesigner.DeleteBeforeExecute(ref CancelDefault);
            }
        }

        /// <summary>
        /// This method is called by the designer host when the designer instance is being created. 
        /// </summary>
        public override void Initialize(IComponent component)
        {
            // The base call comes first so that GetService and ParentComponent are usable in the
            // steps below.
            base.Initialize(component);

            // The first designer that obtains the OLE service provider stores it for all later
            // instances.
            if (null == VSOLEServises)
            {
                VSOLEServises = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
            }
            // The "as" cast leaves instance null for a component of another type; ComponentAdding
            // reads instance.Container.
            instance = component as ADXIEBarModule;

            // The five handlers wired here are the same five that Dispose removes, so any handler
            // added here must also be removed there.
            iComponentChangeService = (IComponentChangeService)(GetService(typeof(IComponentChangeService)));
            if (iComponentChangeService != null)
            {
                iComponentChangeService.ComponentAdding += new ComponentEventHandler(this.ComponentAdding);
                iComponentChangeService.ComponentAdded += new ComponentEventHandler(ComponentAdded);
                iComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(ComponentPropertyChanged);
                iComponentChangeService.ComponentChanging += new ComponentChangingEventHandler(ComponentPropertyChanging);
                iComponentChangeService.ComponentRemoving += new ComponentEventHandler(ComponentRemoving);
            }

            // The embedded designer is built only when the registry setting allows it and an OLE
            // service provider is known; otherwise GetView falls back to the parent control.
            if (this.IsEmbeddedDesignerEnabled() && (VSOLEServises != null))
            {
                Control parentComponent = this.ParentComponent as Control;
                // Requires the parent component to already sit inside a parent control, which the
                // visual designer needs as its host.
                if (parentComponent is System.Windows.Forms.Control
                    && parentComponent.Parent != null)
                {
                    //
                    // HelpPanel
                    //
                    helpVerbs[0] = "Getting Started";
                    helpVerbs[1] = "Deployment";
                    // Key 2 holds an empty caption, and ExecuteVerb has no case for index 2, so
                    // choosing it does nothing.
                    helpVerbs[2] = string.Empty;
                    helpVerbs[3] = "ObroVik Forums";

                    //
                    // create visualDesigner
                    //
                    try
                    {
                        // The field is assigned before Initialize runs, so a failure inside
                        // Initialize still leaves a non-null visualDesigner.
                        visualDesigner = new VisualDesigner(VSOLEServises, true);
                        visualDesigner.Initialize(this, parentComponent, (IDesignerHost)GetService(typeof(IDesignerHost)), "IEBarModule", false, false);
                    }
                    catch (Exception exc)
                    {
                        // A construction or initialization failure is shown as an error box owned
                        // by the IDE main window and is not rethrown, so designer loading
                        // continues.
                        MessageBox.Show(
                            new MainWindow(GetHWND()),
                            exc.Message,
                            "ObroVik for Internet Explorer and .NET",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
            }
        }

        ViewTechnology[] IRootDesigner.SupportedTechnologies
        {
            // Only the default view technology is advertised, and GetView ignores its argument.
            get { return new ViewTechnology[] { ViewTechnology.Default }; }
        }

        /// <summary>
        /// Prefers the embedded designer's view; otherwise it returns the parent of the parent
        /// control, and returns null when ParentComponent is not a control.
        /// </summary>
        object IRootDesigner.GetView(ViewTechnology technology)
        {
            if (visualDesigner != null)
                return visualDesigner.View;
            else if (this.ParentComponent is System.Windows.Forms.Control)
                return ((System.Windows.Forms.Control)this.ParentComponent).Parent;
            else
                return null;
        }

        private bool IsEmbeddedDesignerEnabled()
        {
            // The key is opened with false as its second argument, and CurrentKey is null when the
            // key does not exist.
            using (OBDELIXRegistry keyUser = OBDELIXRegistry.CurrentUser.OpenKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik for Internet Explorer and .NET\\", false))
            {
                if (keyUser.CurrentKey != null)
                {
                    // A missing value defaults to 1, so the designer is enabled unless the value
                    // is set to something other than 1, for example 0.
                    int val = (int)keyUser.CurrentKey.GetValue("EmbeddedDesignerEnabled", 1);
                    return ((val == 1) ? true : false);
                }
            }
            // Reached when the settings key is absent, so the default is enabled.
            return true;
        }

        private void OnVerbHelpPanel(object sender, System.EventArgs e)
        {
            if (visualDesigner != null)
            {
                // Flips visibility on the embedded designer; the check mark is updated later
                // through IHelpPanel.VisibleChanged, not here.
                visualDesigner.IsHelpPanelVisible = !visualDesigner.IsHelpPanelVisible;
            }
        }

        #region IHelpPanel Members

        /// <summary>
        /// Returns the live list rather than a copy, so the caller sees the entries filled in by
        /// Initialize.
        /// </summary>
        SortedList IHelpPanel.GetVerbs()
        {
            return helpVerbs;
        }

        void IHelpPanel.VisibleChanged(bool visible)
        {
            if (visualDesigner != null)
            {
                // Takes the checked state from the designer's current visibility rather than from
                // the visible argument.
                helpPanelVerb.Checked = visualDesigner.IsHelpPanelVisible;
            }
        }

        /// <summary>
        /// The index is a key of helpVerbs; each help call passes the IDE's version string and the
        /// "ie" argument through to Utilities.StartHelpProcess.
        /// </summary>
        void IHelpPanel.ExecuteVerb(int index)
        {
            ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
            if (projectItem != null)
            {
                switch (index)
                {
                    case 0: //"Getting Started"
                        // When the IDE reports version "10.0", a named topic is passed; for any
                        // other version an identifier string is passed instead.
                        if (((DTE)projectItem.DTE).Version == "10.0")
                            Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "ObdelixIeNetBarSample", "ie");
                        else
                            Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "12654510-747b-4d0a-b671-8ef8df920cf2", "ie");
                        break;
                    case 1: //"Deployment"
                        if (((DTE)projectItem.DTE).Version == "10.0")
                            Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "ObdelixIeNetBarDeployment", "ie");
                        else
                            Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "0d69060c-db89-40a0-96cd-6f1034b15a3b", "ie");
                        break;
                    // Index 3 passes a web address instead of a topic, still through
                    // StartHelpProcess.
                    case 3: //"Forums"
                        Utilities.StartHelpProcess(((DTE)projectItem.DTE).Version, "http://www.add-in-express.com/in-place.php?product=obdelix-ie&link=forum", "ie");
                        break;
                }
            }
        }

        #endregion

        /// <summary>Respond to the "Add Main Menu" verb</summary>
        /// <param name="sender">Verb</param>
        /// <param name="e">Event arguments</param>
        protected void OnVerbAddMainMenu(object sender, EventArgs e)
        {
            // Without a designer host, nothing is created.
            IDesignerHost designerHost = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (designerHost != null)
            {
                // Resolves the type by full name through the host, so nothing happens when the
                // type cannot be resolved in the project's context.
                System.Type TypeToCreate = designerHost.GetType("ObroVik.IE.ADXIEMainMenu");
                if (TypeToCreate != null)
                {
                    // Wrapping the creation in a transaction makes it one undo unit; if
                    // CreateComponent throws, for example from ComponentAdding because a main menu
                    // already exists, disposing the uncommitted transaction cancels it.
                    using (DesignerTransaction ts = designerHost.CreateTransaction("Creating new ObroVik.IE.ADXIEMainMenu..."))
                    {
                        IComponent NewComponent = designerHost.CreateComponent(TypeToCreate);
                        // Commits before selecting, so the selection change is not part of the
                        // undo unit.
                        ts.Commit();
                        // Selects the new component so its properties appear in the property grid;
                        // it is skipped silently when no selection service is available.
                        if (GetService(typeof(ISelectionService)) is ISelectionService selectionService)
                            selectionService.SetSelectedComponents(new IComponent[] { NewComponent });
                    }
                }
            }

        }

        /// <summary>Respond to the "Add HTML Events" verb</summary>
        /// <param name="sender">Verb</param>
        /// <param name="e">Event arguments</param>
        protected void OnVerbAddHTMLEvents(object sender, EventArgs e)
        {
            IDesignerHost designerHost = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (designerHost != null)
            {
                // Same flow as OnVerbAddMainMenu, but for the HTML document events type;
                // ComponentAdding places no single-instance limit on this type.
                System.Type TypeToCreate = designerHost.GetType("ObroVik.IE.ADXIEHTMLDocEvents");
                if (TypeToCreate != null)
                {
                    using (DesignerTransaction ts = designerHost.CreateTransaction("Creating new ObroVik.IE.ADXIEHTMLDocEvents..."))
                    {
                        IComponent NewComponent = designerHost.CreateComponent(TypeToCreate);
                        ts.Commit();
                        if (GetService(typeof(ISelectionService)) is ISelectionService selectionService)
                            selectionService.SetSelectedComponents(new IComponent[] { NewComponent });
                    }
                }
            }
        }

        /// <summary>
        /// Recursively walks an automation ProjectItems collection through late-bound reflection
        /// calls and adds one list entry for every Icon value in every .resx file found. In non-C++
        /// mode entries carry the folder path as a prefix: a folder "Res" holding "Img.resx" with
        /// icon key "App" yields "Res.Img.App", while C++ mode yields "Img.App".
        /// </summary>
        private void ScanItems(System.Windows.Forms.ListBox listBox, object items, string parentName, bool isCPP)
        {
            string name;
            string path;
            object item;
            object subProjectItems;
            int subCount;
            ResXResourceReader resxReader = null;

            // Count and Item are read by reflection so that any collection exposing those members
            // works, not only the typed EnvDTE interfaces.
            System.Int32 count = System.Convert.ToInt32(items.GetType().InvokeMember(
                "Count",
                BindingFlags.GetProperty,
                null,
                items,
                null));
            // Automation collections are indexed from 1, so the loop runs from 1 to Count
            // inclusive and is skipped when Count is 0.
            for (System.Int32 i = 1; i <= count; i++)
            {
                item = items.GetType().InvokeMember(
                    "Item",
                    BindingFlags.InvokeMethod,
                    null,
                    items,
                    new System.Object[] { i });
                name = System.Convert.ToString(item.GetType().InvokeMember(
                    "Name",
                    BindingFlags.GetProperty,
                    null,
                    item,
                    null));
                // The extension test goes through the project's own string comparison helper;
                // items that fail it are treated as possible containers.
                if (ObroVik.Design.Globals.CompareOBDELIXStrings(System.IO.Path.GetExtension(name), ".resx"))
                {
                    // Reads the FileNames property with the argument 0 to get the item's full path
                    // on disk.
                    path = System.Convert.ToString(item.GetType().InvokeMember(
                        "FileNames",
                        BindingFlags.GetProperty,
                        null,
                        item,
                        new System.Object[] { 0 }));
                    // Files listed in the project but missing on disk are skipped without error.
                    if (System.IO.File.Exists(path))
                    {
                        try
                        {
                            // Changes the process-wide current directory to the .resx folder
                            // before the reader opens the file.
                            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(path));
                            resxReader = new ResXResourceReader(path);
                            foreach (System.Collections.DictionaryEntry entry in resxReader)
                            {
                                // Only Icon values are listed; strings, bitmaps and other
                                // resources are ignored.
                                if (entry.Value is System.Drawing.Icon)
                                {
                                    // In C++ mode the accumulated folder prefix is ignored, so
                                    // only the file name and key are used.
                                    if (isCPP)
                                    {
                                        listBox.Items.Add(System.IO.Path.GetFileNameWithoutExtension(path) + "." + (string)entry.Key);
                                    }
                                    else
                                    {
                                        // Joins the folder prefix, the .resx file name without
                                        // extension, a dot and the resource key.
                                        listBox.Items.Add(parentName + System.IO.Path.GetFileNameWithoutExtension(path) + "." + (string)entry.Key);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (resxReader != null)
                            {
                                resxReader.Close();
                                resxReader = null;
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Appends this item's name and a dot before descending, so that nested
                        // entries inherit the path.
                        parentName = parentName + name + ".";
                        subProjectItems = item.GetType().InvokeMember(
                            "ProjectItems",
                            BindingFlags.GetProperty,
                            null,
                            item,
                            null);
                        subCount = System.Convert.ToInt32(subProjectItems.GetType().InvokeMember(
                            "Count",
                            BindingFlags.GetProperty,
                            null,
                            subProjectItems,
                            null));
                        // Recursion happens only when the item has children; an exception while
                        // reading ProjectItems propagates out once the finally block has run.
                        if (subCount > 0)
                        {
                            ScanItems(listBox, subProjectItems, parentName, isCPP);
                        }
                    }
                    finally
                    {
                        // Strips the name that was just appended, so the next sibling starts from
                        // the parent's prefix.
                        parentName = parentName.Replace(name + ".", string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Fills listBox with icon resource names from the first active solution project. It throws
        /// ApplicationException when no automation object is available; errors after that point are
        /// swallowed and leave whatever entries were already added.
        /// </summary>
        public void ScanResxs(System.Windows.Forms.ListBox listBox)
        {
            object Project = null;
            GetDTE();
            // Checked before the try block, so this exception reaches the caller.
            if (null == DTEObj)
            {
                throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
            }
            // Only the first element of ActiveSolutionProjects is scanned; an empty array returns
            // with the list untouched.
            System.Array projects = ((object)dteObj).GetType().InvokeMember(
                "ActiveSolutionProjects",
                BindingFlags.GetProperty,
                null,
                dteObj,
                null) as Array;
            if (projects.Length == 0)
            {
                return;
            }
            try
            {
                bool isCPP = false;
                string strProjectKind = string.Empty;
                string name;
                object projectItems;
                Project = projects.GetValue(0);
                try
                {
                    strProjectKind = System.Convert.ToString(Project.GetType().InvokeMember(
                        "Kind",
                        BindingFlags.GetProperty,
                        null,
                        Project,
                        null));
                    // When the project kind equals this GUID, the project's Object is saved and
                    // isCPP is set, which drops the folder prefixes in ScanItems.
                    if (ObroVik.Design.Globals.CompareOBDELIXStrings(strProjectKind, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"))
                    {
                        isCPP = true;
                        object vcProject = Project.GetType().InvokeMember(
                            "Object",
                            BindingFlags.GetProperty,
                            null,
                            Project,
                            null);
                        vcProject.GetType().InvokeMember(
                            "Save",
                            BindingFlags.InvokeMethod,
                            null,
                            vcProject,
                            null);
                    }
                    else
                    {
                        // Other project kinds are saved under their own FullName. A failed save is
                        // ignored and scanning continues.
                        name = System.Convert.ToString(Project.GetType().InvokeMember(
                            "FullName",
                            BindingFlags.GetProperty,
                            null,
                            Project,
                            null));
                        Project.GetType().InvokeMember(
                            "Save",
                            BindingFlags.InvokeMethod,
                            null,
                            Project,
                            new System.Object[] { name });
                    }
                }
                catch
                {
                }
                // BeginUpdate suspends repainting while many items are added, and the finally
                // block always pairs it with EndUpdate.
                listBox.BeginUpdate();
                projectItems = Project.GetType().InvokeMember(
                    "ProjectItems",
                    BindingFlags.GetProperty,
                    null,
                    Project,
                    null);
                ScanItems(listBox, projectItems, string.Empty, isCPP);
            }
            catch
            {
            }
            finally
            {
                // Runs on every path, including a failure before BeginUpdate was reached.
                listBox.EndUpdate();
                if (Project != null)
                {
                    // Releases the COM reference to the project obtained from the projects array.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(Project);
                }
            }
        }

        /// <summary>Occurs when a property value is changing</summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">A ComponentChangingEventArgs that contains the event data</param>
        protected virtual void ComponentPropertyChanging(object sender, ComponentChangingEventArgs e)
        {
        }

        /// <summary>Occurs when a property value is changed</summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">A ComponentChangedEventArgs that contains the event data</param>
        protected virtual void ComponentPropertyChanged(object sender, ComponentChangedEventArgs e)
        {
            MemberDescriptor member = e.Member;
        }

        /// <summary>Occurs when a component is removed</summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">A ComponentEventArgs that contains the event data</param>
        protected virtual void ComponentRemoving(object sender, ComponentEventArgs e)
        {
        }

        /// <summary>Occurs when a component is added before</summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">A ComponentEventArgs that contains the event data</param>
        protected virtual void ComponentAdding(object sender, ComponentEventArgs e)
        {
            int i;
            if (e.Component is ADXIEMainMenu)
            {
                // Runs before the new component joins the container, so finding any existing
                // ADXIEMainMenu means a second one is being added; the exception aborts the
                // addition.
                for (i = 0; i < instance.Container.Components.Count; i++)
                {
                    IComponent cmp = instance.Container.Components[i];
                    if (cmp is ADXIEMainMenu)
                        throw new Exception("This components is already added.");
                }
            }
        }

        /// <summary>Occurs when a component is added after</summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">A ComponentEventArgs that contains the event data</param>
        protected virtual void ComponentAdded(object sender, ComponentEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Edit command hooks are detached before the visual designer is disposed, so
                // clipboard commands no longer reach it.
                DisconnectEditCommands();

                // The field is nulled after disposal, so GetView and the verb handlers see no
                // embedded designer afterward.
                if (visualDesigner != null)
                {
                    visualDesigner.Dispose();
                    visualDesigner = null;
                }

                // Removes exactly the five handlers subscribed in Initialize.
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

        /// <summary>
        /// Wraps a raw window handle as an IWin32Window so WinForms dialogs and message boxes can
        /// be parented to the IDE main window.
        /// </summary>
        private class MainWindow : IWin32Window
        {
            private int handle;
            public MainWindow(int handle)
            {
                this.handle = handle;
            }

            /// <summary>
            /// Rebuilds an IntPtr from the stored int on each read.
            /// </summary>
            public IntPtr Handle	// IWin32Window.Handle
            {
                get
                {
                    return new System.IntPtr(this.handle);
                }
            }
        }

        /// <summary>
        /// returns VSProject folder name
        /// </summary>
        /// <returns></returns>
        public string GetProjectFolder()
        {
            // Returns the directory of the active project file, or an empty string on any failure,
            // including the missing automation object thrown just below.
            try
            {
                GetDTE();
                if (null == DTEObj)
                {
                    throw new System.ApplicationException("Error: The active process of Visual Studio is not found.");
                }

                EnvDTE.DTE DTE = DTEObj as EnvDTE.DTE;
                Project activeProject = null;
                Array projects = null;

                try
                {
                    // Any exception while reading ActiveSolutionProjects is swallowed, leaving
                    // activeProject null so the selection fallback is tried next.
                    projects = DTE.ActiveSolutionProjects as Array;
                    if (projects.Length == 0)
                        return string.Empty;

                    activeProject = projects.GetValue(0) as Project;
                }
                catch (System.Exception)
                { }

                // Falls back to the first selected item: its project when it is a project node,
                // otherwise the project containing the selected project item.
                if (activeProject == null && DTE.SelectedItems != null && DTE.SelectedItems.Count > 0)
                {
                    // SelectedItems is indexed from 1.
                    SelectedItem selItem = DTE.SelectedItems.Item(1);
                    if (selItem.Project != null)
                        activeProject = selItem.Project;
                    else if (selItem.ProjectItem != null)
                        activeProject = selItem.ProjectItem.ContainingProject;
                }

                // For a project at C:\Work\App\App.csproj this returns C:\Work\App.
                if (activeProject != null)
                    return System.IO.Path.GetDirectoryName(activeProject.FullName);
            }
            catch (System.Exception)
            { }

            return string.Empty;
        }

        /// <summary>
        /// Running Visual Studio process
        /// </summary>
        public object DTEObj
        {
            // Returns only what the last GetDTE call stored; it does not query the IDE itself.
            get { return dteObj; }
        }

        private void GetDTE()
        {
            // Cleared first, so a call without a ProjectItem service leaves DTEObj null rather
            // than keeping an older value.
            dteObj = null;
            ProjectItem projectItem = this.GetService(typeof(ProjectItem)) as ProjectItem;
            if (projectItem != null)
            {
                dteObj = projectItem.DTE;
            }
        }

        /// <summary>
        /// Refreshes the automation object, then returns the IDE main window handle as an int, or 0
        /// when no DTE is available.
        /// </summary>
        private int GetHWND()
        {
            GetDTE();
            if (dteObj is EnvDTE.DTE)
            {
                return (int)((DTE)(dteObj as EnvDTE.DTE)).MainWindow.HWnd;
            }
            else
                return 0;
        }

    }

}
