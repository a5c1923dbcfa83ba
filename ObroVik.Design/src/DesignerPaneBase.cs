/*
 * Hosts a designer's tree view of user controls and mirrors each change to a presentation layer
 * that a derived class supplies. The DesignerPaneManager calls InitializePane, then AddControl,
 * SetParent, SelectControl, UpdateControlProperty and DeleteControl; each of these edits the tree
 * model and passes the same change, by control id, to DesignerImpl. User actions travel the other
 * way. Key presses, queued tool requests and drag and drop turn the selected tree node into a
 * control id through the manager's ControlList, then call the manager's DoOn methods. The
 * lockUpdates and firstStartDragDrop flags keep selection callbacks quiet while those calls
 * reshape the tree. Tool requests wait for a timer tick, so they run outside the event that raised
 * them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.IO;

using ObroVik.Design.Controls;
using ObroVik.Projects.Common;

namespace ObroVik.Design {
    /// <summary>
    /// Base control for one designer pane. Derived designers must supply Tree, TreeModel,
    /// DesignerImpl and ImageList, because the base versions return null and most methods here
    /// dereference them without a check.
    /// </summary>
    internal class DesignerPaneBase : UserControl {

        #region Constructor
        /// <summary>
        /// Only the click timer and the system preference hook are set up here. Everything that
        /// needs the manager waits for InitializePane, which must run before any other member is
        /// used.
        /// </summary>
        public DesignerPaneBase() {
            clickTimer = new System.Windows.Forms.Timer();
            this.clickTimer.Tick += new System.EventHandler(this.clickTimer_Tick);
            // UserPreferenceChanged is a static event, so its delegate holds this control until
            // Dispose detaches it.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        }
        #endregion Constructor

        #region Dispose

        /// <summary>
        /// The disposed flag makes the static-event detach happen once, however often Dispose is
        /// called with disposing true. The base class still runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (!disposed) {
                    disposed = true;
                    Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
                }
            }
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Public Methods

        /// <summary>
        /// Returns designer of specific type
        /// </summary>
        /// <param name="typeName">type name of designer</param>
        /// <returns></returns>
        internal static DesignerPaneBase GetDesignerByTypeName(string typeName) {
            return null;
        }

        /// <summary>
        /// Destroys <see cref="DesignerPane"/>
        /// </summary>
        /// <param name="view">Designer, is being destroyed</param>
        /// <param name="complete">Defines whether to destroy also the real view or not</param>
        internal static void DestroyDesignerView(DesignerPaneBase view, bool complete) {
            // The pane is hidden first. The presentation layer's view is torn down only when
            // complete is true. In both cases the WinForms control is detached from its parent and
            // disposed, so the pane can't be used afterwards.
            view.Visible = false;
            if (complete) {
                view.DesignerImpl.DestroyView();
            }

            if (view.Parent != null) {
                view.Parent.Controls.Remove(view);
            }

            view.Dispose();
        }

        /// <summary>
        /// Destroys the real view of <see cref="DesignerPane"/>
        /// </summary>
        /// <param name="view">Designer, is being destroyed</param>
        internal static void DestroyPresentationLayer(DesignerPaneBase view) {
            // Unlike DestroyDesignerView, this tears down only the presentation layer's view and
            // leaves the control parented and alive.
            view.DesignerImpl.DestroyView();
        }

        /// <summary>
        /// Initializes designer pane
        /// </summary>
        /// <param name="designerPane">Reference</param>
        public virtual void InitializePane(DesignerPaneManager designerPane) {
            // The manager reference has to be stored before the steps below. UpdateColorSchema
            // reads its Services, and RestoreSplitterPosition reads its Width.
            this.designerPane = designerPane;

            // creation of a timer used for switch desk top when drag and dropping
            dropTimer = new System.Windows.Forms.Timer();
            // Every 300 ms the drop timer calls dropTimer_Tick, which scrolls the tree by one row
            // when the pointer is near its top or bottom edge.
            dropTimer.Interval = 300;
            dropTimer.Tick += new EventHandler(dropTimer_Tick);

            // set up a new image list for drag and drop operation
            imageListDrag = new ImageList();
            // A 32-bit list keeps the alpha channel of the 16 by 16 drag images.
            imageListDrag.ColorDepth = ColorDepth.Depth32Bit;
            imageListDrag.ImageSize = new Size(16, 16);
            imageListDrag.TransparentColor = Color.Transparent;

            // just to keep track of whether the designer control has been shown for the first time
            this.Visible = false;
            // firstStart stays true until DesignerPane_ClientSizeChanged sees a size change while
            // the pane is visible.
            firstStart = true;
            // Designer does not occupy all the available space
            this.Dock = DockStyle.None;
            //Designer handles OnSizeChanged to recalculate required area
            this.ClientSizeChanged += new EventHandler(this.DesignerPane_ClientSizeChanged);

            // Order matters. Colors come first, then the splitter width and row height, both of
            // which read Tree. Next, CreateUIElements lets the subclass build its controls. Only
            // after that does the presentation layer create its view.
            UpdateColorSchema();

            RestoreSplitterPosition();

            AdjustListBoxItemHeight();

            // Creates UI elements for specific design
            CreateUIElements();

            DesignerImpl.CreateView();

        }

        /// <summary>
        /// Defines a reference to <see cref="DesignerPane"/> treeview
        /// </summary>
        public virtual TreeViewPane Tree {
            // The base returns null, yet BeginUpdate, AddControl, the key handlers and the drag
            // handlers all use Tree directly, so every derived designer has to return a real tree
            // here.
            get { return null; }
        }

        /// <summary>
        /// Defines a reference to <see cref="DesignerPane"/> treemodel
        /// </summary>
        public virtual TreeModel TreeModel {
            // Paired with Tree. Paths taken from this model are looked up in Tree and the other
            // way round, so the two must describe the same hierarchy.
            get { return null; }
        }

        /// <summary>
        /// Defines <see cref="DesignerPane"/>'s name
        /// </summary>
        public virtual string DesignerName {
            // This also serves as the registry value name for the stored splitter position, so two
            // designers returning the same name share one stored width.
            get { return ""; }
        }

        /// <summary>
        /// Defines a reference to <see cref="DesignerPaneManager"/>, which     
        /// has created this instance
        /// </summary>
        public DesignerPaneManager DesignerPane {
            get { return designerPane; }
        }

        /// <summary>
        /// Begins updating designer
        /// </summary>
        public void BeginUpdate(ControlInfo controlInfo) {
            // Tree updates are suspended before the view's. A null controlInfo sends id 0, the
            // same value GetControlInfoKey returns for no control, to BeginUpdateView.
            Tree.BeginUpdate();

            if (controlInfo == null) {
                DesignerImpl.BeginUpdateView(0);
            }
            else {
                this.DesignerImpl.BeginUpdateView(controlInfo.Id);
            }

        }

        /// <summary>
        /// Ends updating designer
        /// </summary>
        public void EndUpdate(ControlInfo controlInfo) {
            // EndUpdate follows the same order as BeginUpdate: tree first, then the view, with 0
            // standing for a null controlInfo.
            Tree.EndUpdate();

            if (controlInfo == null) {
                DesignerImpl.EndUpdateView(0);
            }
            else {
                DesignerImpl.EndUpdateView(controlInfo.Id);
                // Once the view is released, the updated control's node is opened so its new
                // children show. A node at the root has no parent, so the whole tree is expanded
                // instead.
                TreeViewNode treeNode = this.Tree.FindNode(TreeModel.GetPath(controlInfo.Node));
                if (treeNode != null) {
                    if (treeNode.Parent == null) {
                        this.Tree.ExpandAll();
                    }
                    else {
                        treeNode.IsExpanded = true;
                    }
                }

            }

        }

        /// <summary>
        /// Returns major version of Visual Studio
        /// </summary>
        /// <returns></returns>
        protected int GetMajorDTEVersion() {

            // The text before the first dot is parsed, so "11.0" gives 11. A null or empty version
            // string, or a prefix that isn't a number, throws; the exception is swallowed and the
            // method returns 8.
            try {
                string dteVersion = designerPane.DTEVersion;
                string[] dteVersions = dteVersion.Split('.');
                if (dteVersions.Length > 0) {
                    // String.Split always returns at least one element, so element 0 exists here
                    // whenever the string itself is not null.
                    return Convert.ToInt32(dteVersions[0]);
                }

            } catch (System.Exception) {
            }
            return 8;
        }

        /// <summary>
        /// Adds user's control to the <see cref="DesignerPane"/>
        /// </summary>
        /// <param name="controlInfo">Allocated memory for a control</param>
        public void AddControl(ControlInfo controlInfo) {
            // The new node is titled with the type name and is always added at the model root;
            // SetParent is what moves a node under a parent. Storing it in controlInfo.Node lets
            // GetControlInfoKey map the tree back to this control.
            Node node = new Node(controlInfo.TypeName);
            TreeModel.Nodes.Add(node);
            controlInfo.Node = node;

            // Finding the model node in Tree shows whether it is on screen. Without a matching
            // tree node no icon is set, but the view is still told about the control.
            TreeViewNode treeNode = this.Tree.FindNode(TreeModel.GetPath(node));
            if (treeNode != null) {

                // Icons are set only on the first node control, and only when that control is a
                // NodeIcon.
                NodeIcon nodeIcon = this.Tree.NodeControls[0] as NodeIcon;

                if (nodeIcon != null) {
                    // When the host's major version is 11 or above, the icon comes from raw image
                    // bytes returned by GetImage. Older hosts take an image from ImageList at the
                    // index returned by SetImage.
                    if (this.GetMajorDTEVersion() >= 11) {
                        controlInfo.RAWImage = this.GetImage(controlInfo.TypeName);
                        if (controlInfo.RAWImage != null) {

                            // The icon edge follows Utilities.DPI. Below 120 it is 16, from 120 up
                            // to 144 it is 20, from 144 up to 192 it is 24, and at 192 or more it
                            // is 32. At 150 DPI the icon is 24 by 24.
                            int iconSize = 16;
                            if (Utilities.DPI >= 192f) {
                                iconSize = 32;
                            }
                            else if (Utilities.DPI >= 144f) {
                                iconSize = 24;
                            }
                            else if (Utilities.DPI >= 120f) {
                                iconSize = 20;
                            }

                            // The Bitmap constructor draws a scaled copy, so the decoded image can
                            // be disposed at the end of the using block while the node keeps the
                            // copy.
                            using (Image tempImage = System.Drawing.Image.FromStream(new MemoryStream(controlInfo.RAWImage))) {
                                nodeIcon.SetValue(treeNode, new Bitmap(tempImage, iconSize, iconSize));
                            }
                        }
                    }
                    else {

                        int imageIndex = this.SetImage(controlInfo.TypeName);
                        // The range check means a negative or too-large index from SetImage leaves
                        // the node without an icon instead of throwing.
                        if ((imageIndex >= 0) && (imageIndex < this.ImageList.Images.Count)) {
                            Image icon = this.ImageList.Images[this.SetImage(controlInfo.TypeName)];
                            if (icon != null) {
                                // Cloning gives the node its own image, separate from the one held
                                // by ImageList.
                                nodeIcon.SetValue(treeNode, icon.Clone() as Image);
                            }
                        }

                    }
                }


            }

            // The presentation layer is told last, after the tree node exists, and gets the
            // control's type name and id.
            DesignerImpl.AddControlView(controlInfo.TypeName, controlInfo.Id);
        }

        /// <summary>
        /// Sets child control to a specific place depending on the parent's control
        /// </summary>
        /// <param name="parentInfo"></param>
        /// <param name="controlInfo"></param>
        /// <param name="index"></param>
        public void SetParent(ControlInfo parentInfo, ControlInfo controlInfo, int index, bool refreshUI) {

            // When the parent has no node, the tree is left alone and only the view is updated
            // below. Otherwise the child is first removed from whichever collection holds it, the
            // model root or its parent node. That happens before the index is applied. With three
            // siblings, moving the first one to index 2 leaves two siblings, so 2 is no longer
            // below the count and the child is appended last.
            Node parentNode = parentInfo.Node;

            if (parentNode != null) {
                Node childNode = controlInfo.Node;
                if (childNode.Parent == null) {
                    TreeModel.Nodes.RemoveAt(childNode.Index);
                }
                else {
                    childNode.Parent.Nodes.RemoveAt(childNode.Index);
                }
                // -1, or any index at or past the end, appends the child. Any other index inserts
                // it before the node already there, so index 1 makes the child the second entry.
                if (index >= parentNode.Nodes.Count || index == -1) {
                    parentNode.Nodes.Add(childNode);
                }
                else {
                    parentNode.Nodes.Insert(index, childNode);
                }
                // Expanding the new parent makes sure the moved child is visible in the tree.
                TreeViewNode tempNode = this.Tree.FindNode(TreeModel.GetPath(parentNode));
                if (tempNode != null) {
                    tempNode.IsExpanded = true;
                }
            }

            // With refreshUI set, the UI is refreshed for whatever node is selected now, which
            // need not be the moved control. A node with no owning control gives an empty type
            // name and is skipped.
            if (Tree.SelectedNode != null) {
                if (refreshUI) {
                    string tName = GetControlTypeName(Tree.SelectedNode);
                    if (!string.IsNullOrEmpty(tName)) {
                        this.UpdateUI(tName, this.currentSelectionMode);
                    }
                }

            }

            // When the parent is a collection item, the view gets the item's own parent id with
            // the item's type name as the collection name. A normal parent is addressed by its own
            // id and its DefaultCollectionName.
            if (parentInfo.IsCollectionItem) {
                DesignerImpl.SetParentControlView(parentInfo.ParentId, controlInfo.Id, index, parentInfo.TypeName);
            }
            else {
                DesignerImpl.SetParentControlView(parentInfo.Id, controlInfo.Id, index, parentInfo.DefaultCollectionName);
            }
        }

        /// <summary>
        /// Deletes user's control from the <see cref="DesignerPane"/>
        /// </summary>
        /// <param name="controlInfo"></param>
        public void DeleteControl(ControlInfo controlInfo) {
            // A node at the model root has no parent, so it is removed from TreeModel.Nodes
            // directly. A control with no node skips the tree step but still reaches the view,
            // which gets both its id and its parent's id.
            Node node = controlInfo.Node;
            if (node != null) {
                if (node.Parent != null) {
                    node.Parent.Nodes.Remove(node);
                }
                else {
                    TreeModel.Nodes.Remove(node);
                }
            }

            DesignerImpl.DeleteControlView(controlInfo.Id, controlInfo.ParentId);
        }

        /// <summary>
        /// Selects a user's control on the <see cref="DesignerPane"/>
        /// </summary>
        /// <param name="controlInfo"></param>
        public void SelectControl(ControlInfo controlInfo, string collectionName, int itemIndex) {

            // A node at the root expands the whole tree, while a nested node only expands itself.
            // The node is then selected and the UI refreshed, but only when it was found in the
            // tree. The view's selection is forwarded in every case.
            TreeViewNode tempNode = this.Tree.FindNode(TreeModel.GetPath(controlInfo.Node));
            if (tempNode != null) {
                if (tempNode.Parent == null) {
                    this.Tree.ExpandAll();
                }
                else {
                    tempNode.IsExpanded = true;
                }

                this.Tree.SelectedNode = tempNode;

                this.UpdateUI(controlInfo.TypeName, this.currentSelectionMode);
            }

            DesignerImpl.SelectControlView(controlInfo.Id, collectionName, itemIndex);
        }

        /// <summary>
        /// Updates a property on the <see cref="DesignerPane"/>
        /// </summary>
        /// <param name="controlInfo"></param>
        /// <param name="propName"></param>
        /// <param name="value"></param>
        /// <param name="reset"></param>
        public void UpdateControlProperty(ControlInfo controlInfo, string propName, object value, bool reset) {
            Node node = controlInfo.Node;
            if (node != null) {

                // Only these five properties are copied into the node text, and for them the value
                // must be a string or the cast throws. Every other property goes only to the view.
                switch (propName) {
                    case "Caption":
                    case "CommandBarName":
                    case "CategoryName":
                    case "FunctionName":
                    case "ParameterName":
                        node.Text = (string)value;
                        break;
                    default:
                        break;

                }
            }

            // A reset sends an empty string in place of the value, so the view sees it as a
            // cleared property.
            DesignerImpl.UpdateControlPropertyView(controlInfo.Id, propName, reset ? string.Empty : value);

        }

        /// <summary>
        /// Gets the key of the control bound to a tree node
        /// </summary>
        /// <returns></returns>
        public int GetControlInfoKey(object treeNode) {
            // Scans every ControlList entry and compares its model Node with Equals, so the cost
            // grows with the number of controls. It returns 0 for a null node or for a node no
            // control owns. All callers here treat 0 as no control, so 0 cannot act as a real
            // control key.
            if (treeNode != null) {
                int key;
                object tempNode;

                for (int i = 0; i < designerPane.ControlList.GetKeyList().Count; i++) {
                    key = (int)(designerPane.ControlList.GetKeyList()[i]);
                    tempNode = (designerPane.ControlList[key] as ControlInfo).Node;
                    if (treeNode.Equals(tempNode)) {
                        return key;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Uses the same scan as GetControlInfoKey but returns the owning control's TypeName, or an
        /// empty string when the node is null or has no owner.
        /// </summary>
        public string GetControlTypeName(object treeNode) {
            if (treeNode != null) {
                int key;
                object tempNode;

                for (int i = 0; i < designerPane.ControlList.GetKeyList().Count; i++) {
                    key = (int)(designerPane.ControlList.GetKeyList()[i]);
                    tempNode = (designerPane.ControlList[key] as ControlInfo).Node;
                    if (treeNode.Equals(tempNode)) {
                        return (designerPane.ControlList[key] as ControlInfo).TypeName;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets a full type name by the control ID
        /// </summary>
        /// <param name="controlId"></param>
        /// <returns></returns>
        public string GetControlTypeName(int controlId) {
            // Looks the id up directly instead of scanning. When the entry isn't a ControlInfo,
            // the result is an empty string.
            ControlInfo controlInfo = designerPane.ControlList[controlId] as ControlInfo;

            if (controlInfo != null)
                return controlInfo.TypeName;

            return string.Empty;
        }

        /// <summary>
        /// Defines whether control could be added or not
        /// </summary>
        /// <param name="controlId"></param>
        /// <returns></returns>
        public bool IsExceededControlsCount(int controlId) {
            // A ControlsRestricted of 0 means there is no limit. With a limit of 2 and two
            // children already present, the result is true. An id that yields no ControlInfo gives
            // false.
            ControlInfo controlInfo = designerPane.ControlList[controlId] as ControlInfo;

            return (controlInfo != null) && ((controlInfo.ControlsRestricted != 0) && (controlInfo.Controls.Count >= controlInfo.ControlsRestricted));
        }

        /// <summary>
        /// Defines whether the type's compatible with the control or not
        /// </summary>
        /// <param name="controlId">control ID</param>
        /// <param name="typeName">type name</param>
        /// <returns></returns>
        public bool IsControlAllowed(int controlId, string typeName) {
            // An id that yields no ControlInfo gives false, so no type counts as allowed under it.
            ControlInfo controlInfo = designerPane.ControlList[controlId] as ControlInfo;

            return (controlInfo != null) && controlInfo.IsTypeSupported(typeName);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Updates user interface
        /// </summary>
        /// <param name="typeName"></param>
        protected virtual void UpdateUI(string typeName, SelectionTypes mode) {
        }

        /// <summary>
        /// Implementation of drag over condition
        /// </summary>
        protected virtual void DragOverCondition(TreeViewNode dropNode, DragEventArgs e) {
        }

        /// <summary>
        /// Implementation of drag drop condition
        /// </summary>
        protected virtual void DragDropCondition(TreeViewNode dropNode, DragEventArgs e) {
        }

        /// <summary>
        /// Creates user interface 
        /// </summary>
        protected virtual void CreateUIElements() {
        }

        /// <summary>
        /// Do Bar resize
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        internal virtual void DoBarResize(int width, int height) {
        }

        /// <summary>
        /// Is called when a user selects a control inside designer
        /// </summary>
        /// <param name="controlID">ID of a control being selected</param>
        /// <param name="collectionName"></param>
        internal virtual void DoControlSelect(string controlID, string collectionName, int index, SelectionTypes mode) {
        }

        /// <summary>
        /// Is called when a user changes <see cref="DefaultAction"/> property of a select control by right clicking on it
        /// </summary>
        internal virtual void DoDefaultAction() {
        }

        /// <summary>
        /// Is called when a user wants to show a context menu
        /// </summary>
        /// <param name="parent">Owner window</param>
        /// <param name="position">Mouse cursor coords</param>
        internal virtual void DoShowContextMenu(Control parent, Point position) {
            // ContextMenuStrip.Show with two integers takes screen coordinates, so position must
            // already be on the screen. Nothing is shown when the tree or its menu is missing.
            if (Tree != null) {
                if (Tree.ContextMenuStrip != null) {
                    Tree.ContextMenuStrip.Show(position.X, position.Y);
                }
            }
        }

        /// <summary>
        /// Is called when controls change position in a collection or move from a collection to another.
        /// </summary>
        /// <param name="controlId">A control ID which changed position</param>
        /// <param name="parentId">A control ID of a new parent control</param>
        /// <param name="position">A new position of control in a collection of a new control</param>
        internal virtual void DoMoveControl(int controlId, int parentId, int position) {
            // The move is passed to the manager unchanged. The tree itself changes only through
            // the manager's later calls into this class.
            designerPane.DoOnChangeParent(controlId, parentId, position);
        }

        protected virtual PresentationLayer DesignerImpl {
            // The base returns null, and every Begin, End, Add, Set, Select, Update and Delete
            // method above calls into it, so derived designers must supply a presentation layer.
            get { return null; }
        }

        protected virtual byte[] GetImage(string typeName) {
            // Returning null leaves nodes without icons on hosts of major version 11 or above.
            return null;
        }

        /// <summary>
        /// The default index 0 takes the first image in ImageList for every type on hosts older
        /// than version 11.
        /// </summary>
        protected virtual int SetImage(string typeName) { return 0; }

        /// <summary>
        /// Is called when a selection is changed
        /// </summary>
        /// <param name="selection"></param>
        protected void SelectiontChanged(TreeViewNode selection) {
            // While lockUpdates is set, selection changes are ignored, except during a drag
            // started by DoItemDrag, whose firstStartDragDrop flag lets them through.
            if (lockUpdates && !firstStartDragDrop) {
                return;
            }
            int controlId;
            // Tree path to model node to control key. A key of 0 means the node belongs to no
            // control, and then nothing is reported.
            if ((controlId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(selection)))) != 0) {
                ControlInfo controlInfo = designerPane.ControlList[controlId] as ControlInfo;
                this.UpdateUI((designerPane.ControlList[controlId] as ControlInfo).TypeName, this.currentSelectionMode);
                // When a collection item is selected, both the view and the manager get its
                // parent's id. The view also gets the item's type name as the collection name,
                // with index -1 meaning no single item.
                if (controlInfo.IsCollectionItem) {
                    controlId = controlInfo.ParentId;
                }

                if (controlInfo.IsCollectionItem) {
                    DesignerImpl.SelectControlView(controlId, controlInfo.TypeName, -1);
                }
                else {
                    DesignerImpl.SelectControlView(controlId, string.Empty, -1);
                }

                designerPane.DoOnSelect(controlId, this.currentSelectionMode);
            }
        }

        /// <summary>
        /// Is called when selecting a user's control on designer
        /// </summary>
        /// <param name="controlId">A control ID which was selected</param>
        /// <param name="collectionName">A type name of selected collection item</param>
        /// <param name="index">Item index in case a user selected an item of collection</param>
        protected void SelectiontChanged(int controlId, string collectionName, int index, SelectionTypes mode) {
            try {
                // The mode applies only to this call. The finally block restores Replace even when
                // a lookup throws, so a later tree-driven selection never inherits a stale mode.
                this.currentSelectionMode = mode;

                if (controlId == 0) {
                    // Id 0 stands for no control and selects the tree root.
                    this.Tree.SelectedNode = this.Tree.Root;
                }
                else {
                    ControlInfo controlInfo = designerPane.ControlList[controlId] as ControlInfo;
                    if (controlInfo != null) {
                        TreeViewNode treeViewNode = this.Tree.FindNode(TreeModel.GetPath(controlInfo.Node));
                        if (treeViewNode != null) {
                            // With no collection name, or with an item index, the control's own
                            // node is selected. A collection name with a negative index means the
                            // whole collection, which is matched among the control's children
                            // below.
                            if (string.IsNullOrEmpty(collectionName) || index >= 0) {
                                // Clearing the selection first turns the next assignment into a
                                // real change, even when this node was already selected.
                                if (this.Tree.SelectedNode == treeViewNode) {
                                    this.Tree.SelectedNode = null;
                                }
                                this.Tree.SelectedNode = treeViewNode;

                                if (index >= 0) {
                                    // Only an actual item index, 0 or more, is passed on to the
                                    // manager as an item selection.
                                    designerPane.DoOnItemSelect(controlId, collectionName, index, mode);
                                }

                            }
                            else {
                                // The first child whose TypeName equals collectionName is
                                // selected. When no child matches, the selection stays as it was.
                                foreach (int childId in controlInfo.Controls) {
                                    controlInfo = designerPane.ControlList[childId] as ControlInfo;
                                    if (controlInfo.TypeName == collectionName) {
                                        treeViewNode = this.Tree.FindNode(TreeModel.GetPath(controlInfo.Node));
                                        if (treeViewNode != null) {
                                            this.Tree.SelectedNode = treeViewNode;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            } finally {
                this.currentSelectionMode = SelectionTypes.Replace;
            }
        }

        /// <summary>
        /// Ensures <see cref="ScrollToVisible"/> property
        /// in case if a user presses ctrl + up or ctrl + down
        /// </summary>
        /// <param name="treeNode"></param>
        private void EnsureNodeVisible(TreeViewNode treeNode) {
            Tree.ScrollTo(treeNode);
        }

        #region Keydown handling

        /// <summary>
        /// Nothing happens without a selected node. Ctrl alone with an arrow queues a move command
        /// through ProcessToolClick, so the move runs on the next timer tick. Shift with an arrow
        /// does nothing here. Plain arrows, and arrows held with Alt, navigate.
        /// </summary>
        protected void ArrowKeyDown(PreviewKeyDownEventArgs e) {
            if (Tree.SelectedNode != null) {
                if (e.KeyCode == Keys.Down) {
                    if (e.Control && !e.Alt && !e.Shift) {
                        ProcessToolClick("Move Down");
                        return;
                    }
                    if (!e.Shift) {
                        // Down moves to the next visible node and stays put on the last one.
                        TreeViewNode tempNode = Tree.SelectedNode.NextVisibleNode;
                        if (tempNode != null) {
                            Tree.SelectedNode = tempNode;
                        }
                    }
                }
                else if (e.KeyCode == Keys.Up) {
                    if (e.Control && !e.Alt && !e.Shift) {
                        ProcessToolClick("Move Up");
                        return;
                    }
                    if (!e.Shift) {
                        // Up moves to the previous visible node and stays put on the first one.
                        TreeViewNode tempNode = Tree.SelectedNode.PrevVisibleNode;
                        if (tempNode != null) {
                            Tree.SelectedNode = tempNode;
                        }
                    }
                }
                else if (e.KeyCode == Keys.Right) {
                    if (e.Control && !e.Alt && !e.Shift) {
                        ProcessToolClick("Move Right");
                        return;
                    }
                    if (!e.Shift) {
                        TreeViewNode tempNode = Tree.SelectedNode;
                        if (tempNode != null) {
                            // Right first expands a collapsed node that has children. Once the
                            // node is expanded, Right steps into its first child. A leaf doesn't
                            // move.
                            if (tempNode.Nodes.Count > 0 && !Tree.SelectedNode.IsExpanded) {
                                Tree.SelectedNode.IsExpanded = true;
                            }
                            else if (tempNode.Nodes.Count > 0) {
                                Tree.SelectedNode = tempNode.Nodes[0];
                            }
                        }
                    }
                }
                else if (e.KeyCode == Keys.Left) {
                    if (e.Control && !e.Alt && !e.Shift) {
                        ProcessToolClick("Move Left");
                        return;
                    }
                    if (!e.Shift) {
                        TreeViewNode tempNode = Tree.SelectedNode;
                        if (tempNode != null) {
                            // Left first collapses an expanded node that has children. Otherwise
                            // it steps to the parent, and at the root it does nothing.
                            if (tempNode.Nodes.Count > 0 && Tree.SelectedNode.IsExpanded) {
                                Tree.SelectedNode.IsExpanded = false;
                            }
                            else if (tempNode.Parent != null) {
                                Tree.SelectedNode = tempNode.Parent;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// takeParent adds the new type to the selected node's parent, making it a sibling of the
        /// selection; otherwise it goes into the selected node itself. When that node maps to no
        /// control, nothing is created.
        /// </summary>
        protected void CreateComponent(string typeName, bool takeParent) {
            if (Tree.SelectedNode != null) {
                if (takeParent) {
                    int controlId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode.Parent)));
                    if (controlId != 0) {
                        designerPane.DoOnCreate(typeName, controlId);
                    }
                }
                else {
                    int controlId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode)));
                    if (controlId != 0) {
                        designerPane.DoOnCreate(typeName, controlId);
                    }
                }
            }
        }

        protected void DeleteComponent() {
            if (Tree.SelectedNode != null) {
                // Removal goes through the manager by control id. The tree node is removed only
                // when DeleteControl is called with that control.
                int controlId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode)));
                if (controlId != 0) {
                    designerPane.DoOnRemove(controlId);
                }
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m) {
            base.WndProc(ref m);
        }

        /// <summary>
        /// Each direction only acts on a movable control whose ids resolve. Every move goes through
        /// the manager's DoOnChangeParent, with lockUpdates set for the duration, and the moved
        /// control's node is reselected afterwards.
        /// </summary>
        protected void MoveComponent(MovingDirection direction) {
            if (Tree.SelectedNode != null) {
                if (direction == MovingDirection.Up || direction == MovingDirection.Down) {
                    int controlId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode)));
                    if (controlId != 0) {
                        ControlInfo controlInfo = designerPane.ControlList[(int)controlId] as ControlInfo;
                        if ((controlInfo != null) && controlInfo.IsMovable) {
                            int parentId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode.Parent)));
                            if (parentId != 0) {
                                if (direction == MovingDirection.Up) {
                                    // Up swaps the node with its previous sibling: a node at index
                                    // 2 is asked to move to index 1. At index 0 nothing happens.
                                    if (controlInfo.Node.Index - 1 >= 0) {
                                        try {
                                            // lockUpdates keeps the intermediate tree changes made
                                            // during the manager's call from being reported as
                                            // selection changes. The finally block clears it even
                                            // when the call throws.
                                            this.lockUpdates = true;
                                            designerPane.DoOnChangeParent(controlId, parentId, controlInfo.Node.Index - 1);
                                        } finally {
                                            this.lockUpdates = false;
                                        }
                                        // The tree node is looked up again through the model path,
                                        // because the move can leave a different tree node at the
                                        // old place.
                                        Tree.SelectedNode = Tree.FindNode(TreeModel.GetPath(controlInfo.Node));
                                    }
                                }
                                else {
                                    // Down is bounded by the sibling count in the tree, so the
                                    // last child stays where it is.
                                    if (controlInfo.Node.Index + 1 < Tree.SelectedNode.Parent.Nodes.Count) {
                                        try {
                                            this.lockUpdates = true;
                                            designerPane.DoOnChangeParent(controlId, parentId, controlInfo.Node.Index + 1);
                                        } finally {
                                            this.lockUpdates = false;
                                        }
                                        Tree.SelectedNode = Tree.FindNode(TreeModel.GetPath(controlInfo.Node));
                                    }
                                }
                            }
                        }
                    }
                }
                else if (direction == MovingDirection.Left) {
                    int controlId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode)));
                    if (controlId != 0) {
                        ControlInfo controlInfo = designerPane.ControlList[(int)controlId] as ControlInfo;
                        if ((controlInfo != null) && controlInfo.IsMovable) {
                            // Left promotes the node one level, to sit beside its former parent.
                            // It needs a grandparent, and the former parent must not be a
                            // collection item.
                            TreeViewNode newParent = Tree.SelectedNode.Parent;
                            if (newParent != null) {
                                ControlInfo temp = designerPane.ControlList[GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(newParent)))] as ControlInfo;
                                if (temp != null && !temp.IsCollectionItem) {
                                    // The node lands just after its former parent: a parent at
                                    // index 3 in the grandparent puts the node at index 4.
                                    int nodeNewPrevIndex = temp.Node.Index + 1;
                                    if (newParent.Parent != null) {
                                        int controlNewParentId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(newParent.Parent)));
                                        if (controlNewParentId != 0) {
                                            ControlInfo controlNewParentInfo = designerPane.ControlList[(int)controlNewParentId] as ControlInfo;
                                            // The grandparent must accept the type and have room.
                                            // A ControlsRestricted of 0 means unlimited, the same
                                            // rule IsExceededControlsCount uses.
                                            if ((controlNewParentInfo != null)
                                                && controlNewParentInfo.IsTypeSupported(controlInfo.TypeName)
                                                && (controlNewParentInfo.ControlsRestricted == 0 || controlNewParentInfo.Controls.Count < controlNewParentInfo.ControlsRestricted)) {
                                                try {
                                                    this.lockUpdates = true;
                                                    designerPane.DoOnChangeParent(controlId, controlNewParentId, nodeNewPrevIndex);
                                                } finally {
                                                    this.lockUpdates = false;
                                                }
                                                Tree.SelectedNode = Tree.FindNode(TreeModel.GetPath(controlInfo.Node));
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (direction == MovingDirection.Right) {
                    int controlId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode)));
                    if (controlId != 0) {
                        ControlInfo controlInfo = designerPane.ControlList[(int)controlId] as ControlInfo;
                        if ((controlInfo != null) && controlInfo.IsMovable) {
                            // Right nests the node under its previous sibling, so the first child
                            // of a parent cannot move right.
                            Node prevSibling = controlInfo.Node.PreviousNode;
                            if (prevSibling != null) {
                                ControlInfo prevSiblingInfo = designerPane.ControlList[GetControlInfoKey(prevSibling)] as ControlInfo;
                                if ((prevSiblingInfo != null)
                                    && prevSiblingInfo.IsTypeSupported(controlInfo.TypeName)
                                    && (prevSiblingInfo.ControlsRestricted == 0 || prevSiblingInfo.Controls.Count < prevSiblingInfo.ControlsRestricted)) {
                                    try {
                                        this.lockUpdates = true;
                                        // The node is appended after the sibling's existing
                                        // children, at index Controls.Count.
                                        designerPane.DoOnChangeParent(controlId, prevSiblingInfo.Id, prevSiblingInfo.Controls.Count);
                                    } finally {
                                        this.lockUpdates = false;
                                    }
                                    Tree.SelectedNode = Tree.FindNode(TreeModel.GetPath(controlInfo.Node));
                                }
                            }
                        }
                    }
                }
            }


        }

        protected void ShowComponentProperties() {
            if (Tree.SelectedNode != null) {
                // Properties are requested for the control of the selected node.
                int controlId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode)));
                if (controlId != 0) {
                    designerPane.DoOnShowProperties(controlId);
                }
            }
        }

        protected void ProcessDefaultAction() {
            if (Tree.SelectedNode != null) {
                // The default action is requested from the manager by control id. When the
                // selection has no owning control, nothing happens.
                int controlId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode)));
                if (controlId != 0) {
                    designerPane.DoOnDefaultAction(controlId);
                }
            }
        }

        #endregion Keydown handling

        #region Drag/Drop Stuff

        /// <summary>
        /// Determines drop target while dragging
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DoDragOver(object sender, DragEventArgs e) {
            // The effect starts as None and only DragOverCondition can raise it. Drags not started
            // by DoItemDrag have no srcNode and are always refused.
            e.Effect = DragDropEffects.None;

            Point dropPoint = Tree.PointToClient(new Point(e.X, e.Y));
            TreeViewNode dropNode = Tree.GetNodeAt(dropPoint);
            if (dropNode == null || srcNode == null) {
                return;
            }

            DateTime now = DateTime.Now;
            // tSpan is the time since the last auto-scroll, and it throttles scrolling in the
            // slower bands below.
            TimeSpan tSpan = new TimeSpan(now.Ticks - m_Ticks);

            // scroll tree when we drag too close to its borders
            if (dropPoint.Y < Tree.RowHeight) // at the top
            {
                // In the top row the target moves up one visible node, and the tree scrolls
                // without delay when that node is hidden.
                if (dropNode.PrevVisibleNode != null) {
                    dropNode = dropNode.PrevVisibleNode;
                }
                if (dropNode != null && !dropNode.IsVisible) {
                    Tree.EnsureVisible(dropNode);
                    m_Ticks = DateTime.Now.Ticks;
                }
            }
            else if (dropPoint.Y < Tree.RowHeight + Tree.RowHeight / 4) // one space inside
            {
                // Between one row and one and a quarter rows from the top, scrolling happens at
                // most every 250 ms and steps up to two nodes. With RowHeight 20 this band covers
                // y from 20 to 24.
                if (tSpan.TotalMilliseconds > 250) // To Slow down the scrolling
                {
                    dropNode = dropNode.PrevVisibleNode ?? dropNode;
                    if (dropNode.PrevVisibleNode != null) {
                        dropNode = dropNode.PrevVisibleNode;
                    }

                    if (dropNode != null && !dropNode.IsVisible) {
                        Tree.EnsureVisible(dropNode);
                        m_Ticks = DateTime.Now.Ticks;
                    }
                }
            }
            else if (dropPoint.Y > Tree.Height - Tree.RowHeight / 2)
            // at the bottom
            {
                // The bottom band is tested before the slower one. With Height 200 and RowHeight
                // 20, y above 190 scrolls at once, while y from 181 to 190 falls into the
                // throttled band.
                if (dropNode.NextVisibleNode != null) {
                    dropNode = dropNode.NextVisibleNode;
                }
                if (dropNode != null && !dropNode.IsVisible) {
                    Tree.EnsureVisible(dropNode);
                    m_Ticks = DateTime.Now.Ticks;
                }
            }
            else if (dropPoint.Y > (Tree.Height - Tree.RowHeight))
            // one space inside
            {
                if (tSpan.TotalMilliseconds > 250) // To Slow down the scrolling
                {
                    // The throttled bottom band steps down up to two visible nodes, mirroring the
                    // throttled top band.
                    dropNode = dropNode.NextVisibleNode ?? dropNode;

                    if (dropNode.NextVisibleNode != null) {
                        dropNode = dropNode.NextVisibleNode;
                    }

                    if (dropNode != null && !dropNode.IsVisible) {
                        Tree.EnsureVisible(dropNode);
                        m_Ticks = DateTime.Now.Ticks;
                    }
                }
            }
            // The subclass decides the effect for the node actually targeted, which after
            // scrolling can be a neighbour of the node under the pointer.
            this.DragOverCondition(dropNode, e);

            // avoid dropping child inside itself
            if (e.Effect == DragDropEffects.Move) {
                // The latest target is kept in tempDropNode so subclasses still have it if a later
                // call yields no node.
                if (this.tempDropNode != dropNode) {
                    this.tempDropNode = dropNode;
                }

                // The walk up the ancestors refuses a Move whose target lies inside the dragged
                // node's own subtree. Dropping on the source itself is not caught here but is
                // skipped in DoDragDrop.
                TreeViewNode TVN = dropNode;
                while (TVN.Parent != null) {
                    if (TVN.Parent == srcNode) {
                        e.Effect = DragDropEffects.None;
                    }
                    TVN = TVN.Parent;
                }
            }
        }

        protected void DoDragEnter(object sender, DragEventArgs e) {
            // Entering the tree locks selection handling until DoDragDrop or DoDragLeave releases
            // it.
            this.lockUpdates = true;
        }

        protected void DoMouseUp(object sender, MouseEventArgs e) {
        }

        protected virtual ImageList ImageList {
            // The base returns null. AddControl only reads it on hosts below major version 11.
            get { return null; }
        }

        /// <summary>
        /// Starts dragging the selected nodes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DoItemDrag(object sender, ItemDragEventArgs e) {
            // firstStartDragDrop lets SelectiontChanged run despite the lock, so selecting the
            // source node just below is still reported.
            this.lockUpdates = true;
            this.firstStartDragDrop = true;

            TreeViewNode[] nodeToMove = e.Item as TreeViewNode[];
            if (nodeToMove != null) {
                // Only the first dragged node is tracked as the source, and its control key is
                // recorded up front for DragDropComponent.
                this.srcNode = nodeToMove[0];
                this.srcControlInfoKey = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(this.srcNode)));
                this.Tree.SelectedNode = this.srcNode;

                // Control.DoDragDrop runs a modal loop and returns only once the drag ends, so the
                // over, drop and leave handlers run during this call.
                this.Tree.DoDragDrop(nodeToMove, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Ends dragging outside the tree and refreshes the selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DoDragLeave(object sender, EventArgs e) {
            // Leaving the tree releases the lock and reports the current selection once, so the
            // manager learns of the node that was selected during the drag.
            try {
            } finally {
                // enable selection events again
                this.lockUpdates = false;
                // selection changed get fired at the last time
                this.SelectiontChanged(this.Tree.SelectedNode);
            }
        }

        /// <summary>
        /// Performs drag and drop operation
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        protected void DoDragDrop(object sender, DragEventArgs e) {
            try {
                // The event gives screen coordinates, so they are converted to tree client
                // coordinates before the node lookup.
                Point dropPoint = this.Tree.PointToClient(new Point(e.X, e.Y));
                TreeViewNode dropNode = Tree.GetNodeAt(dropPoint);

                // The mouse locations are relative to the screen, so they must be
                // converted to client coordinates.
                if (srcNode != dropNode) {
                    // Dropping a node onto itself does nothing. Other drops are left to the
                    // subclass's DragDropCondition.
                    this.DragDropCondition(dropNode, e);
                }
            } finally {
                // Both flags are cleared in finally, so a failing drop still restores normal
                // selection handling.
                this.lockUpdates = false;
                this.firstStartDragDrop = false;
            }
        }

        protected void DoGiveFeedback(object sender, GiveFeedbackEventArgs e) {
            // For a move, the system drag cursors are turned off and the tree shows the plain
            // arrow; every other effect keeps the default cursors.
            if (e.Effect == DragDropEffects.Move) {
                e.UseDefaultCursors = false;
                Tree.Cursor = Cursors.Default;
            }
            else
                e.UseDefaultCursors = true;

        }

        protected void AdjustListBoxItemHeight() {

            // Uses the same DPI steps as AddControl's icons, so each row is as tall as its icon:
            // 16, 20, 24 or 32 pixels.
            int iconSize = 16;
            if (Utilities.DPI >= 192f) {
                iconSize = 32;
            }
            else if (Utilities.DPI >= 144f) {
                iconSize = 24;
            }
            else if (Utilities.DPI >= 120f) {
                iconSize = 20;
            }

            Tree.RowHeight = iconSize;
            // An odd height is rounded up to the next even value; for example 17 gives 16 after
            // the integer halving, and 16 is less than 17, so it becomes 18.
            if ((Tree.RowHeight / 2) * 2 < Tree.RowHeight) {

                Tree.RowHeight = Tree.RowHeight + 1;
            }
        }

        protected void DragDropComponent() {
            try {
                // This needs srcControlInfoKey from DoItemDrag and a destNode set beforehand, with
                // destIndex as the position in the target. When either is missing, or destNode
                // maps to no control, nothing moves.
                if ((srcControlInfoKey != 0) && (destNode != null)) {
                    int dstControlInfoKey;

                    dstControlInfoKey = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(destNode)));
                    if (dstControlInfoKey != 0) {
                        designerPane.DoOnChangeParent(srcControlInfoKey, dstControlInfoKey, destIndex);
                        // After the manager has moved the control, its node is reselected through
                        // the model path so the moved control stays selected.
                        ControlInfo ci = (ControlInfo)designerPane.ControlList[(int)srcControlInfoKey];
                        if (ci != null) {
                            this.Tree.SelectedNode = this.Tree.FindNode(TreeModel.GetPath(ci.Node));
                        }
                    }
                }
            } finally {
                // The source and destination are cleared in finally, so a failed move doesn't leak
                // into the next drag.
                this.srcNode = null;
                this.destNode = null;
                this.srcControlInfoKey = 0;
            }
        }

        protected void SaveSplitterPosition() {

            bool reset = false;

            // Stores the geometry of the tree's host panel under this designer's name in the
            // current user's registry settings key.
            using (OBDELIXRegistry key = OBDELIXRegistry.CurrentUser.CreateKey(
                @"SOFTWARE\ObroVik\User Settings\ObroVik for Internet Explorer and .NET\")) {
                if (key.CurrentKey != null) {
                    if (reset) {
                        key.CurrentKey.DeleteValue(DesignerName, false);
                    }
                    else {
                        // The value is width, height, left and top joined by commas, for example
                        // "200,400,0,0". RestoreSplitterPosition reads back only the width.
                        key.CurrentKey.SetValue(DesignerName, this.Tree.Parent.Width.ToString() + "," +
                                                              this.Tree.Parent.Height.ToString() + "," +
                                                              this.Tree.Parent.Left.ToString() + "," +
                                                              this.Tree.Parent.Top.ToString());
                    }
                }
            }
        }
        #endregion

        #endregion Protected Methods
        #region Private Constants
        private const int WM_CHANGE_SELECTION = 0x88A6;
        #endregion Private Constants

        #region Private Fields
        /// <summary>
        /// This is the manager that called InitializePane. It owns ControlList, Services and the
        /// DoOn notifications used throughout this class.
        /// </summary>
        protected DesignerPaneManager designerPane;

        /// <summary>
        /// Source drag node
        /// </summary>
        protected TreeViewNode srcNode;

        /// <summary>
        /// Destination drag node
        /// </summary>
        protected TreeViewNode destNode;

        /// <summary>
        /// Holds the control key of the node being dragged, with 0 meaning no drag is in progress.
        /// </summary>
        protected int srcControlInfoKey;

        /// <summary>
        /// Destination drag node index
        /// </summary>
        protected int destIndex = -1;

        /// <summary>
        /// Avoids exceptions when drop node being nulled
        /// </summary>
        protected TreeViewNode tempDropNode;

        /// <summary>
        /// Timer to switch between tabs while dragging
        /// </summary>
        private Timer dropTimer;

        protected ImageList imageListDrag;

        /// <summary>
        /// While true, SelectiontChanged(TreeViewNode) ignores tree selection events unless
        /// firstStartDragDrop is also set.
        /// </summary>
        protected bool lockUpdates;
        /// <summary>
        /// Set when a drag starts and cleared on drop, so selection handling stays open during the
        /// drag despite lockUpdates.
        /// </summary>
        protected bool firstStartDragDrop;

        #endregion Private Fields

        #region Private Methods

        /// <summary>
        /// Restores last position of splitter bar within <see cref="DesignerPane"/>
        /// </summary>
        private void RestoreSplitterPosition() {

            // The width is read from the first field of the stored value and kept between MinWidth
            // and the pane width minus MinWidth. Only a clamped width is written back.
            using (OBDELIXRegistry root = OBDELIXRegistry.CurrentUser.CreateKey(
                @"SOFTWARE\ObroVik\User Settings\ObroVik for Internet Explorer and .NET\")) {
                if (root.CurrentKey != null) {
                    string val = (string)root.CurrentKey.GetValue(DesignerName, string.Empty);
                    if (val != string.Empty) {
                        string[] values = val.Split(',');
                        // A value with fewer than four comma-separated fields is ignored and
                        // leaves the panel size as it is.
                        if (values.Length >= 4) {
                            int temp = Convert.ToInt32(values[0].Trim());
                            // With a pane 300 wide and MinWidth 25, a stored 500 becomes 275 and
                            // 10 becomes 25. Either correction is saved again.
                            if (temp > designerPane.Width - MinWidth) {
                                temp = designerPane.Width - MinWidth;
                                Tree.Parent.Size = new Size(temp, Tree.Parent.Height);
                                SaveSplitterPosition();
                            }
                            else if (temp < MinWidth) {
                                temp = MinWidth;
                                Tree.Parent.Size = new Size(temp, Tree.Parent.Height);
                                SaveSplitterPosition();
                            }
                            else {
                                Tree.Parent.Size = new Size(temp, Tree.Parent.Height);
                            }
                        }
                    }
                    else {
                        // Without a stored value the panel takes a third of the pane, so a
                        // 300-wide pane gives 100, clamped the same way and not saved.
                        int devideFactor = designerPane.Width / 3;

                        if (devideFactor > designerPane.Width - MinWidth) {
                            devideFactor = designerPane.Width - MinWidth;
                        }
                        else if (devideFactor < MinWidth) {
                            devideFactor = MinWidth;
                        }

                        Tree.Parent.Size = new Size(devideFactor, Tree.Parent.Height);
                    }
                }
            }

        }

        /// <summary>
        /// PostMessage queues a message on the target window's thread and returns without waiting
        /// for it to be handled.
        /// </summary>
        [DllImport("user32", EntryPoint = "PostMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = false, ExactSpelling = false)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        #endregion Private Methods
        #region Private Fields

        /// <summary>
        /// Set on the first disposing call so the static event is detached only once.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Defines whether UI has been rendered once or not
        /// </summary>
        private bool firstStart;
        /// <summary>
        /// Both renderers are rebuilt by UpdateColorSchema from the host's tool window renderer.
        /// They stay null when the host provides none.
        /// </summary>
        protected ToolStripProfessionalRenderer vsToolRenderer;
        protected ToolStripProfessionalRenderer vsCTXRenderer;
        /// <summary>
        /// A one-shot timer at the default 100 ms interval. ProcessToolClick starts it, and the
        /// tick runs the queued action outside the event that requested it.
        /// </summary>
        private System.Windows.Forms.Timer clickTimer;
        /// <summary>
        /// Only the most recent request survives. Two calls before a tick run just the second
        /// action.
        /// </summary>
        private string targetAction = string.Empty;
        /// <summary>
        /// busy stops a tick from starting an action while another is still running. Such a tick is
        /// dropped, not retried.
        /// </summary>
        private bool busy = false;

        #endregion Private Fields

        #region Event Handlers

        /// <summary>
        /// Sets flag to indicate that design is being runned
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DesignerPane_ClientSizeChanged(object sender, EventArgs e) {
            // The flag clears on the first size change seen while the pane is visible and never
            // turns back on.
            if ((this.Visible == true) && (firstStart == true)) {
                firstStart = false;
            }
        }

        protected virtual void OnUserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e) {
            // Only color and visual style changes rebuild the renderers and title color. Other
            // preference changes are ignored.
            if (e.Category == Microsoft.Win32.UserPreferenceCategory.Color ||
                e.Category == Microsoft.Win32.UserPreferenceCategory.VisualStyle) {
                UpdateColorSchema();
            }
        }

        private void UpdateColorSchema() {
            // Colors and renderers come from the host's IUIService Styles dictionary. When no such
            // service is found, the renderers and title color keep their previous values.
            using (ServiceProvider services = new ServiceProvider(designerPane.Services)) {
                IUIService uiService = services.GetService(typeof(IUIService)) as IUIService;

                if (uiService != null) {
                    Color panelBorderColor = (Color)uiService.Styles["VsColorToolWindowBorder"];

                    ToolStripProfessionalRenderer r = uiService.Styles["VsToolWindowRenderer"] as ToolStripProfessionalRenderer;
                    if (r != null) {
                        // Both renderers share a VSColorTable built from the host's colors and
                        // border color. Only the tool strip one drops rounded edges.
                        vsToolRenderer = new ToolStripProfessionalRenderer(new VSColorTable(r.ColorTable, panelBorderColor)) { RoundedEdges = false };
                        vsCTXRenderer = new ToolStripProfessionalRenderer(new VSColorTable(r.ColorTable, panelBorderColor));
                    }
                    // The title text follows ForeColor, unless the host's major version is 11 or
                    // above and its Styles dictionary holds a Color for the panel title text.
                    colorTitleText = ForeColor;
                    if (designerPane.GetMajorDTEVersion() >= 11 && (uiService.Styles["VsColorPanelTitleBarText"] is Color)) {
                        colorTitleText = (Color)uiService.Styles["VsColorPanelTitleBarText"];
                    }

                }
            }
        }

        /// <summary>
        /// Holds the time in ticks of the last drag auto-scroll. It starts at 0, so the first
        /// throttled check in DoDragOver always passes.
        /// </summary>
        private long m_Ticks = 0;

        private void dropTimer_Tick(object sender, EventArgs e) {
            // Control.MousePosition is in screen coordinates, so it is converted to the tree's
            // client area before looking up the node under it.
            Point pt = this.Tree.PointToClient(Control.MousePosition);
            TreeViewNode node = this.Tree.GetNodeAt(pt);

            if (node == null) {
                return;
            }

            // Within 20 pixels of the top the tree shows the previous visible node, and within 30
            // pixels of the bottom the next one. Each tick moves at most one row.
            if (pt.Y < 20) // at the Top
            {
                if (node.PrevVisibleNode != null) {
                    node = node.PrevVisibleNode;
                    this.Tree.EnsureVisible(node);
                    this.Tree.Refresh();
                }
            }
            else if (pt.Y > this.Tree.Size.Height - 30) // At The Bottom
            {
                if (node.NextVisibleNode != null) {
                    node = node.NextVisibleNode;
                    this.Tree.EnsureVisible(node);
                    this.Tree.Refresh();
                }
            }
        }

        #endregion Event Handlers

        #region Design
        /// <summary>
        /// Minimum width in pixels for the tree's host panel and for the space left beside it, used
        /// by RestoreSplitterPosition's clamping.
        /// </summary>
        private int MinWidth = 25;
        private Color colorTitleText = SystemColors.WindowText;

        /// <summary>
        /// Holds Replace except while SelectiontChanged(int, string, int, SelectionTypes) runs, so
        /// UpdateUI and DoOnSelect see another mode only during that call.
        /// </summary>
        private SelectionTypes currentSelectionMode = SelectionTypes.Replace;

        internal Color ColorTitleText {
            get { return colorTitleText; }
        }

        #endregion Design

        #region Accessory Types
        /// <summary>
        /// Up and Down reorder among siblings, Left moves a node out one level and Right nests it
        /// under its previous sibling.
        /// </summary>
        protected enum MovingDirection {
            Up,
            Down,
            Left,
            Right
        }
        #endregion Accessory Types

        private void clickTimer_Tick(object sender, EventArgs e) {
            // The timer is disabled before anything else, so each request runs once. busy is
            // cleared in finally, so a throwing action doesn't block later ones.
            clickTimer.Enabled = false;
            if (busy) {
                return;
            }
            try {
                busy = true;
                // Command names are compared exactly and case-sensitively. "DragDrop" runs
                // DragDropComponent, which relies on drag state prepared earlier.
                if (targetAction == "Delete") {
                    DeleteComponent();
                }
                else if (targetAction == "Move Up") {
                    MoveComponent(MovingDirection.Up);
                }
                else if (targetAction == "Move Down") {
                    MoveComponent(MovingDirection.Down);
                }
                else if (targetAction == "Move Left") {
                    MoveComponent(MovingDirection.Left);
                }
                else if (targetAction == "Move Right") {
                    MoveComponent(MovingDirection.Right);
                }
                else if (targetAction == "Properties") {
                    ShowComponentProperties();
                }
                else if (targetAction == "DragDrop")
                {
                    DragDropComponent();
                } else if (targetAction == "DefaultAction")
                {
                    ProcessDefaultAction();
                } else {
                    // Any action name that is not a known command is treated as a control type
                    // name and prefixed with the namespace, e.g. "Button" with the default prefix
                    // becomes "ObroVik.IE.Button".
                    CreateComponent(GetTypeNamespace() + targetAction, TakeParentWhenAdding());
                }
            } finally {
                busy = false;
            }
        }

        internal void ProcessToolClick(string actionName) {
            // The action doesn't run here. It runs on the next timer tick, and a later call before
            // then replaces it.
            this.targetAction = actionName;
            clickTimer.Enabled = true;
        }

        protected virtual string GetTypeNamespace() {
            // The prefix is joined directly to the action name, so it has to end with a dot.
            // Designers with other control namespaces override it.
            return "ObroVik.IE.";
        }
        protected virtual bool TakeParentWhenAdding() {
            // The base adds new components inside the selected node. A designer returning true
            // adds them beside the selection, under its parent.
            return false;
        }
    }
}
