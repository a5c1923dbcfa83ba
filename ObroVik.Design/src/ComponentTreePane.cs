using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

using ObroVik.Design.Controls;

namespace ObroVik.Design {
    /// <summary>
    /// The bottom designer pane: the tree of the components on the left (move with Ctrl+arrows or
    /// by dragging, Delete, Properties, double click for the default action), the preview of the
    /// items on the right.
    /// </summary>
    internal class ComponentTreePane : DesignerPaneBase {
        private readonly string designerName;
        private readonly TreeViewPane tree;
        private readonly TreeModel model;
        private readonly Panel treePanel;
        private readonly Splitter splitter;
        private readonly Panel viewPanel;
        private readonly PresentationLayer presentation;
        private readonly ImageList images;
        private ToolStripMenuItem addItem;

        public ComponentTreePane(string designerName) {
            this.designerName = designerName;
            model = new TreeModel();
            tree = new TreeViewPane();
            tree.Dock = DockStyle.Fill;
            tree.Model = model;
            treePanel = new Panel();
            treePanel.Dock = DockStyle.Left;
            treePanel.Width = 200;
            treePanel.Controls.Add(tree);
            splitter = new Splitter();
            splitter.Dock = DockStyle.Left;
            viewPanel = new Panel();
            viewPanel.Dock = DockStyle.Fill;
            // Docking runs from the last control added: the tree takes the left, the view the rest.
            Controls.Add(viewPanel);
            Controls.Add(splitter);
            Controls.Add(treePanel);
            presentation = new PresentationLayer(viewPanel);
            // The component icons (blank placeholders).
            images = new ImageList();
            images.ImageSize = new Size(16, 16);
            images.Images.Add(new Bitmap(16, 16));
        }

        public override TreeViewPane Tree {
            get { return tree; }
        }

        public override TreeModel TreeModel {
            get { return model; }
        }

        public override string DesignerName {
            get { return designerName; }
        }

        protected override PresentationLayer DesignerImpl {
            get { return presentation; }
        }

        protected override ImageList ImageList {
            get { return images; }
        }

        /// <summary>
        /// Every type maps to index 0, the single image the list holds.
        /// </summary>
        protected override int SetImage(string typeName) {
            return 0;
        }

        /// <summary>
        /// Encodes that same placeholder as PNG. Each call returns a new byte array, and the stream
        /// is disposed before returning.
        /// </summary>
        protected override byte[] GetImage(string typeName) {
            using (MemoryStream stream = new MemoryStream()) {
                images.Images[0].Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        protected override void CreateUIElements() {
            ContextMenuStrip menu = new ContextMenuStrip();
            // The caption of each item is the command sent to ProcessToolClick, so changing a
            // caption changes the command.
            foreach (string action in new string[] { "Move Up", "Move Down", "Move Left", "Move Right", "Delete", "Properties" }) {
                menu.Items.Add(action);
            }
            menu.ItemClicked += delegate(object sender, ToolStripItemClickedEventArgs e) {
                // Add is skipped because clicking it only opens its drop-down. Its entries arrive
                // through DropDownItemClicked.
                if (e.ClickedItem != addItem) ProcessToolClick(e.ClickedItem.Text);
            };
            // Add offers the types that the selected component's collection takes.
            addItem = new ToolStripMenuItem("Add");
            // The entry's text is the short type name from GetAddableTypes, sent as the command as
            // it stands.
            addItem.DropDownItemClicked += delegate(object sender, ToolStripItemClickedEventArgs e) { ProcessToolClick(e.ClickedItem.Text); };
            // Inserted at 0 after the loop so that Add heads the menu.
            menu.Items.Insert(0, addItem);
            // Rebuilt at every opening because the addable types depend on the node selected at
            // that moment. With no types, Add is disabled rather than showing an empty drop-down.
            menu.Opening += delegate {
                addItem.DropDownItems.Clear();
                foreach (string typeName in GetAddableTypes()) {
                    addItem.DropDownItems.Add(typeName);
                }
                addItem.Enabled = addItem.DropDownItems.Count > 0;
            };
            // Without this renderer the menu keeps the default one.
            if (vsCTXRenderer != null) {
                menu.Renderer = vsCTXRenderer;
            }
            tree.ContextMenuStrip = menu;

            tree.SelectionChanged += delegate {
                // The selection can become empty, as when the selected node is removed; nothing is
                // forwarded then.
                if (tree.SelectedNode != null) {
                    SelectiontChanged(tree.SelectedNode);
                }
            };
            tree.PreviewKeyDown += delegate(object sender, PreviewKeyDownEventArgs e) {
                // Delete is handled here. Every other key, not only the arrows, goes to
                // ArrowKeyDown.
                if (e.KeyCode == Keys.Delete) {
                    ProcessToolClick("Delete");
                }
                else {
                    ArrowKeyDown(e);
                }
            };
            tree.DoubleClick += delegate { ProcessToolClick("DefaultAction"); };
            tree.ItemDrag += DoItemDrag;
            tree.DragEnter += DoDragEnter;
            tree.DragOver += DoDragOver;
            tree.DragDrop += DoDragDrop;
            tree.DragLeave += DoDragLeave;
            tree.GiveFeedback += DoGiveFeedback;
            tree.MouseUp += DoMouseUp;
            splitter.SplitterMoved += delegate { SaveSplitterPosition(); };
        }

        /// <summary>
        /// The names (without the namespace) of the creatable types in the namespace of the pane
        /// that the selected node's collection takes.
        /// </summary>
        internal System.Collections.Generic.List<string> GetAddableTypes() {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            // 0 is treated as no component. With no selection the lookup is skipped and 0 is used.
            int id = Tree.SelectedNode == null ? 0 : GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(Tree.SelectedNode)));
            ControlInfo info = id == 0 ? null : DesignerPane.ControlList[id] as ControlInfo;
            Type itemType = info == null ? null : info.ItemType;
            // With no item type or a full collection the list is empty, which disables Add.
            if (itemType == null || IsExceededControlsCount(id)) {
                return names;
            }
            string ns = GetTypeNamespace();
            // Only exported types of the item type's own assembly are offered, so derived types in
            // other assemblies never appear.
            foreach (Type type in itemType.Assembly.GetExportedTypes()) {
                // The namespace from GetTypeNamespace is compared with a trailing dot, so it must
                // end with one. A type in the global namespace has a null Namespace and yields
                // just ".". GetConstructor(Type.EmptyTypes) finds only a public parameterless
                // constructor.
                if (!type.IsAbstract && itemType.IsAssignableFrom(type) && (type.Namespace + ".") == ns
                    && type.GetConstructor(Type.EmptyTypes) != null && IsControlAllowed(id, type.FullName)) {
                    names.Add(type.Name);
                }
            }
            // Sorted by short name with the default, culture-sensitive string comparison.
            names.Sort();
            return names;
        }

        internal override void DoControlSelect(string controlID, string collectionName, int index, SelectionTypes mode) {
            // The id arrives as text, and Convert.ToInt32 throws on anything that is not a number.
            SelectiontChanged(Convert.ToInt32(controlID), collectionName, index, mode);
        }

        /// <summary>
        /// A component is dropped into a node whose collection takes it, or else before a node in
        /// its parent's collection.
        /// </summary>
        protected override void DragOverCondition(TreeViewNode dropNode, DragEventArgs e) {
            string typeName = GetControlTypeName(srcControlInfoKey);
            int dropId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(dropNode)));
            // For a top-level node Parent is null, its path is empty, and FindNode gives null.
            int parentId = GetControlInfoKey(TreeModel.FindNode(Tree.GetPath(dropNode.Parent)));
            // First choice: into the node's own collection, appended (index -1). A node is never
            // dropped onto itself.
            if (dropId != 0 && dropNode != srcNode && IsControlAllowed(dropId, typeName) && !IsExceededControlsCount(dropId)) {
                destNode = dropNode;
                destIndex = -1;
                e.Effect = DragDropEffects.Move;
            }
            else if (parentId != 0 && dropNode != srcNode && IsControlAllowed(parentId, typeName)) {
                destNode = dropNode.Parent;
                // The dragged component takes the node's index in the parent's collection, which
                // pushes the node down by one.
                destIndex = TreeModel.FindNode(Tree.GetPath(dropNode)).Index;
                e.Effect = DragDropEffects.Move;
            }
        }

        protected override void DragDropCondition(TreeViewNode dropNode, DragEventArgs e) {
            // A drop outside any node does nothing.
            if (dropNode == null) {
                return;
            }
            // The over check runs again on the drop node so that destNode and destIndex match
            // where the drop happened. Only a Move effect sends the command.
            DragOverCondition(dropNode, e);
            if (e.Effect == DragDropEffects.Move) {
                ProcessToolClick("DragDrop");
            }
        }
    }
}
