using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.Design {
    /// <summary>
    /// The bottom designer pane of the visual designer: a header that opens and closes it, and a
    /// <see cref="DesignerPaneBase"/> below that mirrors the components of the designed document.
    /// It keeps one <see cref="ControlInfo"/> per component, follows the designer host's changes
    /// and selection, and carries out on the host what the user does in the pane.
    /// </summary>
    internal class DesignerPaneManager : UserControl {
        internal enum DPState {
            Opened,
            Closed
        }

        private const int WM_COLLAPSE = 1124;
        private const int WM_FORCE_OPEN = 1134;

        private readonly IOleServiceProvider services;
        private readonly IDesignerHost host;
        private readonly string dteVersion;
        /// <summary>
        /// Keyed by id. The SortedList indexer gives null for an id it lacks, so lookups of 0 or of
        /// removed ids yield null and the callers return. Values come in id order.
        /// </summary>
        private readonly SortedList controlList = new SortedList();
        private readonly Panel headerPanel;
        private readonly Label headerLabel;
        private readonly DesignerPaneBase pane;
        private Control parentContainer;
        private DPState currentState = DPState.Opened;
        /// <summary>
        /// Ids start at 1, so 0 never names an entry, and a ParentId of 0 means no parent yet.
        /// </summary>
        private int nextId = 1;
        private int rootId;
        /// <summary>
        /// Set while this class pushes a selection in either direction, so the change it causes is
        /// not echoed back.
        /// </summary>
        private bool syncingSelection;

        public DesignerPaneManager(IOleServiceProvider services, IDesignerHost host, string dteVersion, string designerName) {
            this.services = services;
            this.host = host;
            this.dteVersion = dteVersion;
            // A size before the first layout: the pane reads it to place its splitter.
            this.Size = new Size(913, 150);

            headerPanel = new Panel();
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Height = 20;
            headerLabel = new Label();
            headerLabel.Dock = DockStyle.Fill;
            headerLabel.TextAlign = ContentAlignment.MiddleLeft;
            headerLabel.Click += delegate { ToggleState(); };
            headerPanel.Controls.Add(headerLabel);
            Controls.Add(headerPanel);

            pane = new ComponentTreePane(designerName);
            Controls.Add(pane);
            // The pane is set up before the components are loaded, since Add hands each entry to
            // it.
            pane.InitializePane(this);
            LoadComponents();
            UpdateHeader();

            // Host events are subscribed only after loading. OnComponentAdded skips components
            // that are already known in any case.
            IComponentChangeService changes = (IComponentChangeService)host.GetService(typeof(IComponentChangeService));
            if (changes != null) {
                changes.ComponentAdded += OnComponentAdded;
                changes.ComponentRemoved += OnComponentRemoved;
                changes.ComponentRename += OnComponentRename;
                changes.ComponentChanged += OnComponentChanged;
            }
            ISelectionService selection = (ISelectionService)host.GetService(typeof(ISelectionService));
            if (selection != null) {
                selection.SelectionChanged += OnSelectionChanged;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                IComponentChangeService changes = (IComponentChangeService)host.GetService(typeof(IComponentChangeService));
                if (changes != null) {
                    changes.ComponentAdded -= OnComponentAdded;
                    changes.ComponentRemoved -= OnComponentRemoved;
                    changes.ComponentRename -= OnComponentRename;
                    changes.ComponentChanged -= OnComponentChanged;
                }
                ISelectionService selection = (ISelectionService)host.GetService(typeof(ISelectionService));
                if (selection != null) {
                    selection.SelectionChanged -= OnSelectionChanged;
                }
                DesignerPaneBase.DestroyDesignerView(pane, true);
            }
            base.Dispose(disposing);
        }

        #region What the surface and the pane use

        public DPState CurrentState {
            get { return currentState; }
            set {
                currentState = value;
                // Closing hides the pane, while the header stays.
                pane.Visible = value == DPState.Opened;
                UpdateHeader();
            }
        }

        public Control HeaderPanel {
            get { return headerPanel; }
        }

        /// <summary>The pane that shows the components.</summary>
        internal DesignerPaneBase Pane {
            get { return pane; }
        }

        public void SetParentContainer(Control container) {
            parentContainer = container;
        }

        public string DTEVersion {
            get { return dteVersion; }
        }

        /// <summary>
        /// Takes the part before the first dot, so "10.0" gives 10. A null or non-numeric version
        /// falls back to 8.
        /// </summary>
        public int GetMajorDTEVersion() {
            try {
                string[] parts = dteVersion.Split('.');
                if (parts.Length > 0) {
                    return Convert.ToInt32(parts[0]);
                }
            } catch (Exception) {
            }
            return 8;
        }

        public IOleServiceProvider Services {
            get { return services; }
        }

        /// <summary>The <see cref="ControlInfo"/> entries by id.</summary>
        public SortedList ControlList {
            get { return controlList; }
        }

        /// <summary>Moves a component into the collection of another at the index (-1: last).</summary>
        public void DoOnChangeParent(int id, int parentId, int index) {
            ControlInfo info = controlList[id] as ControlInfo;
            ControlInfo newParent = controlList[parentId] as ControlInfo;
            // Unknown ids give null, and the root never moves.
            if (info == null || newParent == null || id == rootId) {
                return;
            }
            ControlInfo oldParent = controlList[info.ParentId] as ControlInfo;
            // Both collection changes share one transaction, so the move undoes as one step.
            using (DesignerTransaction transaction = host.CreateTransaction("Move " + Name(info.Component))) {
                if (oldParent != null && oldParent.Collection != null && oldParent.Collection.Contains(info.Component)) {
                    ChangeCollection(oldParent, delegate(IList items) { items.Remove(info.Component); });
                }
                if (newParent.Collection != null && newParent.IsTypeSupported(info.TypeName)) {
                    ChangeCollection(newParent, delegate(IList items) {
                        // An index out of range appends. Within the same parent the removal comes
                        // first, so moving b in [a,b,c,d,e] to index 3 gives [a,c,d,b,e]. Reparent
                        // also removes before inserting, so the tree matches.
                        if (index < 0 || index > items.Count) items.Add(info.Component); else items.Insert(index, info.Component);
                    });
                }
                transaction.Commit();
            }
            // The tree follows after the commit, with a refresh.
            Reparent(info, newParent, index, true);
        }

        public void DoOnSelect(int id, SelectionTypes mode) {
            ControlInfo info = controlList[id] as ControlInfo;
            if (info != null) {
                Select(info.Component, mode);
            }
        }

        public void DoOnItemSelect(int id, string collectionName, int index, SelectionTypes mode) {
            ControlInfo info = controlList[id] as ControlInfo;
            // The index must fall inside the entry's own collection.
            if (info != null && info.Collection != null && index >= 0 && index < info.Collection.Count) {
                Select(info.Collection[index], mode);
            }
        }

        /// <summary>Creates a component of the type and puts it into the collection of the parent.</summary>
        public void DoOnCreate(string typeName, int parentId) {
            ControlInfo parent = controlList[parentId] as ControlInfo;
            Type type = host.GetType(typeName);
            // An unknown type name or parent does nothing.
            if (parent == null || type == null) {
                return;
            }
            IComponent component;
            using (DesignerTransaction transaction = host.CreateTransaction("Add " + type.Name)) {
                component = host.CreateComponent(type);
                // The designer gives the new component its defaults before it joins the
                // collection.
                IComponentInitializer initializer = host.GetDesigner(component) as IComponentInitializer;
                if (initializer != null) {
                    initializer.InitializeNewComponent(null);
                }
                if (parent.Collection != null && parent.IsTypeSupported(type.FullName)) {
                    ChangeCollection(parent, delegate(IList items) { items.Add(component); });
                }
                transaction.Commit();
            }
            // Creating the component raised ComponentAdded, which put the entry under the root. It
            // moves under the parent only when the collection took it.
            ControlInfo info = Find(component);
            if (info != null && parent.Collection != null && parent.Collection.Contains(component)) {
                Reparent(info, parent, -1, true);
            }
            // Selected through the host's selection service, so that the tree selects the new node too.
            ISelectionService selection = (ISelectionService)host.GetService(typeof(ISelectionService));
            if (selection != null) {
                selection.SetSelectedComponents(new object[] { component }, SelectionTypes.Replace);
            }
        }

        /// <summary>Deletes the component with its children.</summary>
        public void DoOnRemove(int id) {
            ControlInfo info = controlList[id] as ControlInfo;
            // The root can't be deleted.
            if (info == null || id == rootId) {
                return;
            }
            using (DesignerTransaction transaction = host.CreateTransaction("Delete " + Name(info.Component))) {
                // The whole subtree goes in one transaction, so it undoes as one step.
                Remove(info);
                transaction.Commit();
            }
        }

        public void DoOnShowProperties(int id) {
            // The properties window shows the current selection, so the component is selected
            // first.
            DoOnSelect(id, SelectionTypes.Replace);
            IMenuCommandService commands = host.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
            if (commands != null) {
                commands.GlobalInvoke(StandardCommands.PropertiesWindow);
            }
        }

        public void DoOnDefaultAction(int id) {
            ControlInfo info = controlList[id] as ControlInfo;
            IDesigner designer = info == null ? null : host.GetDesigner(info.Component);
            if (designer != null) {
                designer.DoDefaultAction();
            }
        }

        #endregion

        #region Keeping in step with the host

        private void LoadComponents() {
            pane.BeginUpdate(null);
            try {
                // The root is added first, so it gets id 1.
                rootId = Add(host.RootComponent).Id;
                foreach (IComponent component in host.Container.Components) {
                    if (component != host.RootComponent) {
                        Add(component);
                    }
                }
                // Children are placed from each entry's collection. A component held by several
                // collections ends under the holder with the highest id.
                foreach (ControlInfo info in new ArrayList(controlList.Values)) {
                    SyncChildren(info);
                }
                foreach (ControlInfo info in new ArrayList(controlList.Values)) {
                    // Whatever no collection holds goes under the root, appended.
                    if (info.Id != rootId && info.ParentId == 0) {
                        Reparent(info, (ControlInfo)controlList[rootId], -1, false);
                    }
                }
            } finally {
                // EndUpdate runs even if loading throws.
                pane.EndUpdate(null);
            }
        }

        private ControlInfo Add(IComponent component) {
            ControlInfo info = new ControlInfo(nextId++, component);
            // The root is the only entry that can't be moved.
            info.IsMovable = component != host.RootComponent;
            controlList[info.Id] = info;
            pane.AddControl(info);
            pane.UpdateControlProperty(info, "Caption", Name(component), false);
            return info;
        }

        /// <summary>Puts the components of the entry's collection under it, in the collection's order.</summary>
        private void SyncChildren(ControlInfo parent) {
            IList items = parent.Collection;
            if (items == null) {
                return;
            }
            for (int i = 0; i < items.Count; i++) {
                ControlInfo child = Find(items[i] as IComponent);
                // Only a wrong parent or position moves the entry, so children already in
                // collection order cause no work.
                if (child != null && (child.ParentId != parent.Id || parent.Controls.IndexOf(child.Id) != i)) {
                    Reparent(child, parent, i, false);
                }
            }
        }

        private void Reparent(ControlInfo info, ControlInfo parent, int index, bool refreshUI) {
            // For a new entry ParentId is 0 and there is no old parent.
            ControlInfo oldParent = controlList[info.ParentId] as ControlInfo;
            if (oldParent != null) {
                oldParent.Controls.Remove(info.Id);
            }
            // The entry leaves its old list before the index is applied, so the index counts the
            // list without it. Out of range appends.
            if (index < 0 || index > parent.Controls.Count) {
                parent.Controls.Add(info.Id);
            }
            else {
                parent.Controls.Insert(index, info.Id);
            }
            info.ParentId = parent.Id;
            // The pane gets the index as passed, -1 for last.
            pane.SetParent(parent, info, index, refreshUI);
        }

        private void Remove(ControlInfo info) {
            // Children go first, over a copy. Destroying a child raises ComponentRemoved, whose
            // handler takes the child out of this list.
            foreach (int childId in info.Controls.ToArray()) {
                ControlInfo child = controlList[childId] as ControlInfo;
                if (child != null) {
                    Remove(child);
                }
            }
            ControlInfo parent = controlList[info.ParentId] as ControlInfo;
            if (parent != null && parent.Collection != null && parent.Collection.Contains(info.Component)) {
                ChangeCollection(parent, delegate(IList items) { items.Remove(info.Component); });
            }
            // DestroyComponent raises ComponentRemoved, and OnComponentRemoved drops the entry and
            // its tree node.
            host.DestroyComponent(info.Component);
        }

        private void ChangeCollection(ControlInfo owner, Action<IList> change) {
            IComponentChangeService changes = (IComponentChangeService)host.GetService(typeof(IComponentChangeService));
            PropertyDescriptor property = owner.CollectionProperty;
            // Changing and Changed bracket the edit so the host records it. The Changed call also
            // reaches OnComponentChanged here, which resyncs the owner's children when the
            // property is its default collection.
            if (changes != null) changes.OnComponentChanging(owner.Component, property);
            change(owner.Collection);
            if (changes != null) changes.OnComponentChanged(owner.Component, property, null, null);
        }

        private ControlInfo Find(IComponent component) {
            if (component == null) {
                return null;
            }
            // A linear search over all entries.
            foreach (ControlInfo info in controlList.Values) {
                if (info.Component == component) {
                    return info;
                }
            }
            return null;
        }

        private void OnComponentAdded(object sender, ComponentEventArgs e) {
            // Known components are not added twice.
            if (Find(e.Component) == null) {
                ControlInfo info = Add(e.Component);
                // New components go under the root, and a later change to some collection moves
                // them.
                Reparent(info, (ControlInfo)controlList[rootId], -1, false);
            }
        }

        private void OnComponentRemoved(object sender, ComponentEventArgs e) {
            ControlInfo info = Find(e.Component);
            if (info == null) {
                return;
            }
            ControlInfo parent = controlList[info.ParentId] as ControlInfo;
            if (parent != null) {
                parent.Controls.Remove(info.Id);
            }
            pane.DeleteControl(info);
            controlList.Remove(info.Id);
        }

        private void OnComponentRename(object sender, ComponentRenameEventArgs e) {
            ControlInfo info = Find(e.Component as IComponent);
            if (info != null) {
                pane.UpdateControlProperty(info, "Caption", e.NewName, false);
            }
        }

        /// <summary>A collection changed elsewhere (say, in a collection editor): its components follow.</summary>
        private void OnComponentChanged(object sender, ComponentChangedEventArgs e) {
            ControlInfo info = Find(e.Component as IComponent);
            // Only changes to the default collection matter; other property changes are ignored.
            if (info != null && e.Member != null && e.Member.Name == info.DefaultCollectionName) {
                SyncChildren(info);
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e) {
            // Ignores the change that Select itself caused.
            if (syncingSelection) {
                return;
            }
            ISelectionService selection = (ISelectionService)sender;
            ControlInfo info = Find(selection.PrimarySelection as IComponent);
            if (info != null) {
                // While the tree follows, a tree selection event that calls Select returns early,
                // so nothing loops back to the host.
                syncingSelection = true;
                try {
                    pane.DoControlSelect(info.Id.ToString(), string.Empty, -1, SelectionTypes.Replace);
                } finally {
                    syncingSelection = false;
                }
            }
        }

        private void Select(object component, SelectionTypes mode) {
            ISelectionService selection = (ISelectionService)host.GetService(typeof(ISelectionService));
            if (selection == null || syncingSelection) {
                return;
            }
            syncingSelection = true;
            try {
                selection.SetSelectedComponents(new object[] { component }, mode);
            } finally {
                syncingSelection = false;
            }
        }

        private static string Name(IComponent component) {
            // An unsited component shows its type name.
            return component.Site != null ? component.Site.Name : component.GetType().Name;
        }

        #endregion

        #region Header

        /// <summary>
        /// Opens or closes the pane: the surface is told by its private messages (1134 opens, 1124
        /// collapses to the header), so it sizes the bottom area and saves the layout.
        /// </summary>
        internal void ToggleState() {
            CurrentState = currentState == DPState.Opened ? DPState.Closed : DPState.Opened;
            // PostMessage does not wait. With no parent or no handle yet, only the state changes.
            if (parentContainer != null && parentContainer.IsHandleCreated) {
                PostMessage(parentContainer.Handle, currentState == DPState.Opened ? WM_FORCE_OPEN : WM_COLLAPSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private void UpdateHeader() {
            // A down arrow while open, an up arrow while closed.
            headerLabel.Text = (currentState == DPState.Opened ? "\u25BC " : "\u25B2 ") + "Components";
            headerLabel.ForeColor = pane.ColorTitleText;
        }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            // Layout already runs when the header is added in the constructor, before the pane is
            // assigned.
            if (pane == null) {
                return;
            }
            // The pane is not docked (DesignerPaneBase): it takes the room below the header.
            pane.SetBounds(0, headerPanel.Height, Width, Math.Max(0, Height - headerPanel.Height));
        }

        [DllImport("user32", EntryPoint = "PostMessage")]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        #endregion
    }
}
