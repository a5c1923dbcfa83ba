using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.Controls {
    /// <summary>
    /// The address of a model node: the nodes from the top level down to it. An empty path
    /// addresses no node.
    /// </summary>
    internal class TreePath {
        /// <summary>
        /// The array is kept as given, not copied.
        /// </summary>
        private readonly Node[] fullPath;

        public TreePath(Node[] fullPath) {
            this.fullPath = fullPath;
        }

        public Node[] FullPath {
            get { return fullPath; }
        }

        public Node LastNode {
            // An empty path gives null, which both FindNode methods pass on as null.
            get { return fullPath.Length > 0 ? fullPath[fullPath.Length - 1] : null; }
        }
    }

    /// <summary>
    /// A node of the <see cref="TreeModel"/>. Changes to its Nodes and Text reach the views of the model.
    /// </summary>
    internal class Node {
        private string text;
        /// <summary>
        /// Set by NodeCollection when the node or an ancestor is inserted into a model's tree. It
        /// is null while detached, and Text changes then raise nothing.
        /// </summary>
        internal TreeModel Model;

        public Node(string text) {
            this.text = text;
            // Children inserted here get this node as their Parent.
            Nodes = new NodeCollection(this);
        }

        public string Text {
            get { return text; }
            set {
                text = value;
                if (Model != null) {
                    Model.OnNodeChanged(this);
                }
            }
        }

        public Node Parent { get; internal set; }

        public NodeCollection Nodes { get; private set; }

        public int Index {
            get {
                // A top-level node has no Parent and is indexed in the model's top level. A
                // detached node with no model gives -1.
                IList<Node> owner = Parent != null ? (IList<Node>)Parent.Nodes : (Model != null ? Model.Nodes : null);
                return owner == null ? -1 : owner.IndexOf(this);
            }
        }

        public Node PreviousNode {
            get {
                int index = Index;
                // The first node, or a node with no owner (index -1), has no predecessor.
                if (index <= 0) {
                    return null;
                }
                return Parent != null ? Parent.Nodes[index - 1] : Model.Nodes[index - 1];
            }
        }
    }

    /// <summary>The children of a node, or the top level of a model (owner null).</summary>
    internal class NodeCollection : Collection<Node> {
        private readonly Node owner;
        internal TreeModel Model;

        internal NodeCollection(Node owner) {
            this.owner = owner;
        }

        private TreeModel CurrentModel {
            // Read at each call, so a collection follows its owner when the owner is later
            // inserted into a model.
            get { return owner != null ? owner.Model : Model; }
        }

        protected override void InsertItem(int index, Node item) {
            // The item goes in before the event, and its whole subtree gets its Model first, so
            // handlers see a complete, attached subtree.
            base.InsertItem(index, item);
            item.Parent = owner;
            SetModel(item, CurrentModel);
            if (CurrentModel != null) {
                // Under a model the owner has already been inserted, so the view has a display
                // node to insert under.
                CurrentModel.OnNodeInserted(owner, index, item);
            }
        }

        protected override void RemoveItem(int index) {
            Node item = this[index];
            base.RemoveItem(index);
            item.Parent = null;
            if (CurrentModel != null) {
                // Raised after the node is out and has no Parent. The view drops its display
                // together with the subtree.
                CurrentModel.OnNodeRemoved(item);
            }
        }

        protected override void SetItem(int index, Node item) {
            // Replacing runs as a removal and then an insert, so views get both events and Parent
            // stays right.
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems() {
            // Removed one at a time so that each node raises its removal event and loses its
            // Parent; the base ClearItems would bypass RemoveItem. Taking the last each time keeps
            // the indices of the rest unchanged.
            while (Count > 0) {
                RemoveItem(Count - 1);
            }
        }

        private static void SetModel(Node node, TreeModel model) {
            node.Model = model;
            foreach (Node child in node.Nodes) {
                SetModel(child, model);
            }
        }
    }

    /// <summary>The data of a <see cref="TreeViewPane"/>: nodes with text, kept apart from their display.</summary>
    internal class TreeModel {
        internal event Action<Node, int, Node> NodeInserted;
        internal event Action<Node> NodeRemoved;
        internal event Action<Node> NodeChanged;

        public TreeModel() {
            Nodes = new NodeCollection(null);
            // The top-level collection has no owner node, so it gets the model here.
            Nodes.Model = this;
        }

        public NodeCollection Nodes { get; private set; }

        public TreePath GetPath(Node node) {
            List<Node> path = new List<Node>();
            for (Node n = node; n != null; n = n.Parent) {
                // Inserting at the front builds the path from the top level down. A null node
                // gives an empty path.
                path.Insert(0, n);
            }
            return new TreePath(path.ToArray());
        }

        public Node FindNode(TreePath path) {
            Node node = path == null ? null : path.LastNode;
            // Only nodes that belong to this model are found. A node of another model, or with no
            // model, gives null.
            return (node != null && node.Model == this) ? node : null;
        }

        internal void OnNodeInserted(Node parent, int index, Node node) {
            if (NodeInserted != null) NodeInserted(parent, index, node);
        }

        internal void OnNodeRemoved(Node node) {
            if (NodeRemoved != null) NodeRemoved(node);
        }

        internal void OnNodeChanged(Node node) {
            if (NodeChanged != null) NodeChanged(node);
        }
    }

    /// <summary>The display of one model node in a <see cref="TreeViewPane"/>.</summary>
    internal class TreeViewNode {
        internal readonly TreeNode TreeNode;
        internal readonly Node Node;
        private readonly TreeViewPane tree;

        /// <summary>
        /// With node null this is the root display. It has no TreeNode, and its Nodes are the inner
        /// tree's top level.
        /// </summary>
        internal TreeViewNode(TreeViewPane tree, Node node) {
            this.tree = tree;
            this.Node = node;
            if (node != null) {
                TreeNode = new TreeNode(node.Text);
                // The Tag leads from the TreeNode back to this object. Of and the pane cast every
                // Tag to TreeViewNode.
                TreeNode.Tag = this;
            }
        }

        private static TreeViewNode Of(TreeNode treeNode) {
            return treeNode == null ? null : (TreeViewNode)treeNode.Tag;
        }

        public TreeViewNode Parent {
            get { return TreeNode == null ? null : Of(TreeNode.Parent); }
        }

        public bool IsExpanded {
            get { return TreeNode != null && TreeNode.IsExpanded; }
            set {
                if (TreeNode == null) return;
                if (value) TreeNode.Expand(); else TreeNode.Collapse();
            }
        }

        public TreeViewNode NextVisibleNode {
            get { return TreeNode == null ? null : Of(TreeNode.NextVisibleNode); }
        }

        public TreeViewNode PrevVisibleNode {
            get { return TreeNode == null ? null : Of(TreeNode.PrevVisibleNode); }
        }

        public IList<TreeViewNode> Nodes {
            get {
                List<TreeViewNode> nodes = new List<TreeViewNode>();
                TreeNodeCollection children = TreeNode != null ? TreeNode.Nodes : tree.InnerTree.Nodes;
                foreach (TreeNode child in children) {
                    nodes.Add(Of(child));
                }
                // A snapshot: later inserts or removals are not reflected in it.
                return nodes.AsReadOnly();
            }
        }

        public bool IsVisible {
            get { return TreeNode != null && TreeNode.IsVisible; }
        }
    }

    /// <summary>A node control of the tree: sets the picture shown before a node's text.</summary>
    internal class NodeIcon {
        private readonly TreeViewPane tree;

        internal NodeIcon(TreeViewPane tree) {
            this.tree = tree;
        }

        /// <summary>
        /// Each call adds the image under a new key, even when the same image was given before, so
        /// the list grows by one per call.
        /// </summary>
        public void SetValue(TreeViewNode node, object value) {
            Image image = value as Image;
            if (node == null || node.TreeNode == null || image == null) {
                return;
            }
            ImageList images = tree.InnerTree.ImageList;
            if (images == null) {
                images = new ImageList();
                images.ColorDepth = ColorDepth.Depth32Bit;
                // The first image's size becomes the size of the list, and ImageList scales later
                // images to it.
                images.ImageSize = image.Size;
                tree.InnerTree.ImageList = images;
            }
            // Keys follow the count: the first image is "n0", the next "n1".
            string key = "n" + images.Images.Count.ToString();
            images.Images.Add(key, image);
            node.TreeNode.ImageKey = key;
            node.TreeNode.SelectedImageKey = key;
        }
    }

    /// <summary>
    /// A tree control that shows a <see cref="TreeModel"/>: every insert, removal and text change
    /// of the model's nodes is shown at once.
    /// </summary>
    internal class TreeViewPane : Control {
        internal readonly TreeView InnerTree;
        private TreeModel model;
        private readonly Dictionary<Node, TreeViewNode> viewNodes = new Dictionary<Node, TreeViewNode>();
        private readonly TreeViewNode root;
        private readonly List<object> nodeControls = new List<object>();

        public event EventHandler SelectionChanged;
        public event ItemDragEventHandler ItemDrag;

        public TreeViewPane() {
            root = new TreeViewNode(this, null);
            InnerTree = new PaneTreeView();
            InnerTree.Dock = DockStyle.Fill;
            // Keeps the selection shown when focus leaves the tree, as when the properties window
            // is used.
            InnerTree.HideSelection = false;
            InnerTree.BorderStyle = BorderStyle.None;
            InnerTree.AllowDrop = true;
            InnerTree.AfterSelect += (s, e) => { if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty); };
            InnerTree.ItemDrag += (s, e) => {
                // The item handed on is a one-element TreeViewNode array, not the TreeNode.
                if (ItemDrag != null) ItemDrag(this, new ItemDragEventArgs(e.Button, new TreeViewNode[] { (TreeViewNode)((TreeNode)e.Item).Tag }));
            };
            // The inner tree fills this control and receives all input, so its events are raised
            // again as this control's own.
            InnerTree.PreviewKeyDown += (s, e) => OnPreviewKeyDown(e);
            InnerTree.DragEnter += (s, e) => OnDragEnter(e);
            InnerTree.DragOver += (s, e) => OnDragOver(e);
            InnerTree.DragDrop += (s, e) => OnDragDrop(e);
            InnerTree.DragLeave += (s, e) => OnDragLeave(e);
            InnerTree.GiveFeedback += (s, e) => OnGiveFeedback(e);
            InnerTree.MouseUp += (s, e) => OnMouseUp(e);
            // Only a double click on a node counts as a double click of the pane.
            InnerTree.NodeMouseDoubleClick += (s, e) => OnDoubleClick(EventArgs.Empty);
            // A right click selects its node before the context menu opens (under Mono the menu opens
            // before NodeMouseClick).
            InnerTree.MouseDown += (s, e) => { if (e.Button == MouseButtons.Right && InnerTree.GetNodeAt(e.Location) != null) InnerTree.SelectedNode = InnerTree.GetNodeAt(e.Location); };
            Controls.Add(InnerTree);
            // The default icon control, reachable through NodeControls.
            nodeControls.Add(new NodeIcon(this));
        }

        /// <summary>
        /// Leaves the arrow keys without Shift to the pane, which moves the selection or the component
        /// on them (Mono's TreeView would move the selection itself before raising KeyDown).
        /// </summary>
        private class PaneTreeView : TreeView {
            protected override void OnKeyDown(KeyEventArgs e) {
                // With Shift, the TreeView keeps its own handling. PreviewKeyDown is raised before
                // this, so the pane still sees the arrows.
                if (!e.Shift && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)) {
                    e.Handled = true;
                    return;
                }
                base.OnKeyDown(e);
            }
        }

        public TreeModel Model {
            get { return model; }
            set {
                if (model != null) {
                    // The old model stops driving this view.
                    model.NodeInserted -= OnNodeInserted;
                    model.NodeRemoved -= OnNodeRemoved;
                    model.NodeChanged -= OnNodeChanged;
                }
                model = value;
                // The display is rebuilt from scratch. The existing top-level nodes are replayed
                // as inserts, each bringing its subtree, and a null model leaves the tree empty.
                InnerTree.Nodes.Clear();
                viewNodes.Clear();
                if (model != null) {
                    model.NodeInserted += OnNodeInserted;
                    model.NodeRemoved += OnNodeRemoved;
                    model.NodeChanged += OnNodeChanged;
                    for (int i = 0; i < model.Nodes.Count; i++) {
                        OnNodeInserted(null, i, model.Nodes[i]);
                    }
                }
            }
        }

        public IList<object> NodeControls {
            get { return nodeControls; }
        }

        public TreeViewNode Root {
            get { return root; }
        }

        public TreeViewNode SelectedNode {
            get { return InnerTree.SelectedNode == null ? null : (TreeViewNode)InnerTree.SelectedNode.Tag; }
            set { InnerTree.SelectedNode = value == null ? null : value.TreeNode; }
        }

        public int RowHeight {
            get { return InnerTree.ItemHeight; }
            set { InnerTree.ItemHeight = value; }
        }

        protected override void OnContextMenuStripChanged(EventArgs e) {
            // Passed on to the inner tree because that is where the clicks land.
            InnerTree.ContextMenuStrip = ContextMenuStrip;
            base.OnContextMenuStripChanged(e);
        }

        public void BeginUpdate() {
            InnerTree.BeginUpdate();
        }

        public void EndUpdate() {
            InnerTree.EndUpdate();
        }

        public void ExpandAll() {
            InnerTree.ExpandAll();
        }

        public TreeViewNode FindNode(TreePath path) {
            TreeViewNode node;
            Node last = path == null ? null : path.LastNode;
            // A node not shown in this pane gives null.
            return (last != null && viewNodes.TryGetValue(last, out node)) ? node : null;
        }

        public TreePath GetPath(TreeViewNode node) {
            // The root display, a display without a node, or no model give an empty path.
            return (node == null || node.Node == null || model == null) ? new TreePath(new Node[0]) : model.GetPath(node.Node);
        }

        public TreeViewNode GetNodeAt(Point point) {
            TreeNode treeNode = InnerTree.GetNodeAt(point);
            return treeNode == null ? null : (TreeViewNode)treeNode.Tag;
        }

        public void ScrollTo(TreeViewNode node) {
            EnsureVisible(node);
        }

        public void EnsureVisible(TreeViewNode node) {
            if (node != null && node.TreeNode != null) {
                node.TreeNode.EnsureVisible();
            }
        }

        private void OnNodeInserted(Node parent, int index, Node node) {
            TreeViewNode viewNode = new TreeViewNode(this, node);
            viewNodes[node] = viewNode;
            // Top-level nodes (parent null) go into the inner tree. Otherwise the parent must
            // already be shown, or the lookup throws.
            TreeNodeCollection owner = parent == null ? InnerTree.Nodes : viewNodes[parent].TreeNode.Nodes;
            owner.Insert(index, viewNode.TreeNode);
            // A subtree inserted at once raises only one event, so its children are shown here.
            for (int i = 0; i < node.Nodes.Count; i++) {
                OnNodeInserted(node, i, node.Nodes[i]);
            }
        }

        private void OnNodeRemoved(Node node) {
            TreeViewNode viewNode;
            if (viewNodes.TryGetValue(node, out viewNode)) {
                // The map forgets the whole subtree, and removing the TreeNode takes its child
                // TreeNodes with it. A node that was never shown is ignored.
                Forget(node);
                viewNode.TreeNode.Remove();
            }
        }

        private void Forget(Node node) {
            viewNodes.Remove(node);
            foreach (Node child in node.Nodes) {
                Forget(child);
            }
        }

        private void OnNodeChanged(Node node) {
            TreeViewNode viewNode;
            if (viewNodes.TryGetValue(node, out viewNode)) {
                viewNode.TreeNode.Text = node.Text;
            }
        }
    }
}
