namespace ObroVik.IE.Design {
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	/// <summary>
	/// A tree editor whose nodes keep their sub-items in an "Items" collection: the component being
	/// edited is the root node, and the subclass says which item types each node takes. Its toolbar
	/// and context menu add items, delete them (with confirmation) and move them up and down; items
	/// are also moved by drag and drop.
	/// </summary>
	[ComVisibleAttribute(false)]
	public abstract class ADXIEItemsEditorForm : ADXIECustomTreeViewCollectionEditor.ADXIECustomCollectionForm {
		// Indexes into the editor's image list, as in the context menu editor.
		private const int ItemImage = 2, PopupImage = 3, SeparatorImage = 4, RootImage = 5, DeleteImage = 6;
		private ImageList images;
		private ToolBar toolBar;
		private ContextMenu contextMenu;
		private MenuItem deleteMenuItem, upMenuItem, downMenuItem;
		private string[] commands;
		private string designerID;

		/// <summary>commands are the captions of the add commands, in the order NewTypes answers them.</summary>
		protected ADXIEItemsEditorForm(ADXIECustomTreeViewCollectionEditor editor, string[] commands, string designerID) : base(editor) {
			this.commands = commands;
			this.designerID = designerID;
			this.images = new ImageList();
			this.images.ImageSize = new Size(16, 16);
			this.images.ImageStream = (ImageListStreamer)new ComponentResourceManager(typeof(ADXIEContextMenuEditorForm)).GetObject("imageList1.ImageStream");
			this.toolBar = new ToolBar();
			this.toolBar.Appearance = ToolBarAppearance.Flat;
			this.toolBar.ImageList = this.images;
			this.toolBar.ShowToolTips = true;
			this.toolBar.Dock = DockStyle.Top;
			this.contextMenu = new ContextMenu();
			for (int i = 0; i < commands.Length; i++) {
				ToolBarButton button = new ToolBarButton();
				button.ToolTipText = commands[i];
				button.ImageIndex = (i == 0) ? ItemImage : (i == 1 ? SeparatorImage : PopupImage);
				button.Tag = i;
				this.toolBar.Buttons.Add(button);
				this.contextMenu.MenuItems.Add(new MenuItem(commands[i], new EventHandler(this.AddMenuItem_Click)));
			}
			ToolBarButton separator = new ToolBarButton();
			separator.Style = ToolBarButtonStyle.Separator;
			ToolBarButton delete = new ToolBarButton();
			delete.ToolTipText = "Delete";
			delete.ImageIndex = DeleteImage;
			delete.Tag = "remove";
			this.toolBar.Buttons.AddRange(new ToolBarButton[] { separator, delete });
			this.toolBar.ButtonClick += new ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			this.deleteMenuItem = new MenuItem("Delete", delegate(object s, EventArgs e) { this.RemoveButtonClick(s, e); });
			this.upMenuItem = new MenuItem("Move Up", delegate(object s, EventArgs e) { this.UpButtonClick(s, e); });
			this.downMenuItem = new MenuItem("Move Down", delegate(object s, EventArgs e) { this.DownButtonClick(s, e); });
			this.contextMenu.MenuItems.AddRange(new MenuItem[] { new MenuItem("-"), deleteMenuItem, new MenuItem("-"), upMenuItem, downMenuItem });
			this.topPanel.Controls.Add(this.toolBar);
			// The table moves down under the toolbar panel, keeping its bottom edge.
			int shift = this.topPanel.Height;
			this.overArchingTableLayoutPanel.Top += shift;
			this.overArchingTableLayoutPanel.Height -= shift;
			this.listBox.ImageList = this.images;
			this.listBox.ContextMenu = this.contextMenu;
		}

		/// <summary>The base type of the items a node's value holds, or null when it holds none.</summary>
		protected abstract Type ChildType(object parent);

		/// <summary>The type each add command makes under a node's value; null where it is not offered.</summary>
		protected abstract Type[] NewTypes(object parent);

		internal override void CreateDesigner() {
			this.topPanel.Visible = true;
		}

		internal override string DesignerID() {
			return designerID;
		}

		protected override void RestoreSettings() {
			this.RestoreSize();
		}

		protected override ImageList GetImages() {
			return images;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				images.Dispose();
				contextMenu.Dispose();
			}
			base.Dispose(disposing);
		}

		private static object ValueOf(TreeNode node) {
			return ((ListItem)node.Tag).Value;
		}

		/// <summary>The collection of a node's value: the edited collection for the root, else its Items.</summary>
		private IList ChildList(object parent) {
			if (parent == this.Context.Instance)
				return (IList)this.EditValue;
			PropertyDescriptor items = TypeDescriptor.GetProperties(parent)["Items"];
			return (items != null) ? items.GetValue(parent) as IList : null;
		}

		/// <summary>Changes the collection of a node's value, telling the designer host which component changed.</summary>
		private void ChangeList(object parent, Action<IList> change) {
			IComponentChangeService changes = (IComponentChangeService)this.Context.GetService(typeof(IComponentChangeService));
			IComponent owner = parent as IComponent;
			PropertyDescriptor property = (parent == this.Context.Instance) ? this.Context.PropertyDescriptor : TypeDescriptor.GetProperties(parent)["Items"];
			if (changes != null && owner != null)
				changes.OnComponentChanging(owner, property);
			change(ChildList(parent));
			if (changes != null && owner != null)
				changes.OnComponentChanged(owner, property, null, null);
		}

		private bool Accepts(object parent, object item) {
			Type type = ChildType(parent);
			return type != null && type.IsInstanceOfType(item);
		}

		private string NodeText(object value) {
			IComponent component = value as IComponent;
			string name = (component != null && component.Site != null) ? component.Site.Name : value.GetType().Name;
			if (value is ADXIESeparatorMenuItem)
				return name;
			PropertyDescriptor caption = TypeDescriptor.GetProperties(value)["Caption"];
			string text = (caption != null) ? caption.GetValue(value) as string : null;
			return string.IsNullOrEmpty(text) ? name : text.Replace("&", string.Empty);
		}

		private TreeNode MakeNode(object value) {
			TreeNode node = new TreeNode(NodeText(value));
			node.Tag = new ListItem(value);
			if (value == this.Context.Instance)
				node.ImageIndex = RootImage;
			else if (value is ADXIESeparatorMenuItem)
				node.ImageIndex = SeparatorImage;
			else
				node.ImageIndex = (ChildType(value) != null) ? PopupImage : ItemImage;
			node.SelectedImageIndex = node.ImageIndex;
			if (ChildType(value) != null) {
				IList children = ChildList(value);
				if (children != null) {
					foreach (object child in children)
						node.Nodes.Add(MakeNode(child));
				}
			}
			return node;
		}

		protected override void OnEditValueChanged() {
			this.listBox.Nodes.Clear();
			if (this.EditValue == null)
				return;
			IComponent root = (IComponent)this.Context.Instance;
			this.Text = root.GetType().Name + " " + this.Context.PropertyDescriptor.Name + " Collection";
			this.propertyBrowser.Site = new PropertyGridSite(this.Context, this.propertyBrowser);
			this.listBox.Nodes.Add(MakeNode(root));
			this.listBox.ExpandAll();
			this.listBox.SelectedNode = this.listBox.Nodes[0];
			UpdateEnabled();
			AdjustListBoxItemHeight();
		}

		protected override void UpdateEnabled() {
			TreeNode node = this.listBox.SelectedNode;
			bool enabled = node != null && this.CollectionEditable;
			Type[] types = enabled ? NewTypes(ValueOf(node)) : new Type[0];
			for (int i = 0; i < commands.Length; i++) {
				bool can = i < types.Length && types[i] != null;
				this.toolBar.Buttons[i].Enabled = can;
				this.contextMenu.MenuItems[i].Enabled = can;
			}
			bool remove = enabled && node.Parent != null;
			this.toolBar.Buttons[commands.Length + 1].Enabled = remove;
			this.deleteMenuItem.Enabled = remove;
			this.upButton.Enabled = this.upMenuItem.Enabled = enabled && node.PrevNode != null;
			this.downButton.Enabled = this.downMenuItem.Enabled = enabled && node.NextNode != null;
			this.propertyBrowser.Enabled = node != null;
			base.UpdateEnabled();
		}

		private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
			if (e.Button.Tag is int)
				AddItem((int)e.Button.Tag);
			else if ("remove".Equals(e.Button.Tag))
				RemoveButtonClick(e.Button, EventArgs.Empty);
		}

		private void AddMenuItem_Click(object sender, EventArgs e) {
			AddItem(((MenuItem)sender).Index);
		}

		/// <summary>Makes an item of the command's type as the last child of the selected node and selects it.</summary>
		private void AddItem(int command) {
			TreeNode parent = this.listBox.SelectedNode;
			if (parent == null)
				return;
			object parentItem = ValueOf(parent);
			Type[] types = NewTypes(parentItem);
			if (command >= types.Length || types[command] == null)
				return;
			try {
				object instance = CreateInstance(types[command]);
				ChangeList(parentItem, delegate(IList list) { list.Add(instance); });
				TreeNode node = MakeNode(instance);
				parent.Nodes.Add(node);
				parent.Expand();
				this.listBox.SelectedNode = node;
			}
			catch (Exception ex) {
				DisplayError(ex);
			}
			UpdateEnabled();
		}

		protected override bool IsRemoveItemAllowed() {
			return this.deleteMenuItem.Enabled;
		}

		protected override void RemoveButtonClick(object sender, EventArgs e) {
			TreeNode node = this.listBox.SelectedNode;
			if (node != null && node.Parent != null) {
				ListItem item = (ListItem)node.Tag;
				if (MessageBox.Show("Would you like to delete the '" + this.GetDisplayShortText(item) + "' control?", "ObroVik .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return;
				if (!CanRemoveInstance(item.Value)) {
					DisplayError(new Exception("The collection editor can't remove the '" + this.GetDisplayText(item) + "' item."));
					return;
				}
				TreeNode parent = node.Parent;
				TreeNode next = (node.PrevNode != null) ? node.PrevNode : parent;
				ChangeList(ValueOf(parent), delegate(IList list) { list.Remove(item.Value); });
				node.Remove();
				DestroyInstance(item.Value);
				this.listBox.SelectedNode = next;
			}
			base.RemoveButtonClick(sender, e);
		}

		protected override void UpButtonClick(object sender, EventArgs e) {
			TreeNode node = this.listBox.SelectedNode;
			if (node != null && node.PrevNode != null)
				Move(node, node.Parent, node.PrevNode.Index);
			base.UpButtonClick(sender, e);
		}

		protected override void DownButtonClick(object sender, EventArgs e) {
			TreeNode node = this.listBox.SelectedNode;
			if (node != null && node.NextNode != null)
				Move(node, node.Parent, node.NextNode.Index);
			base.DownButtonClick(sender, e);
		}

		/// <summary>Puts a node and its item at an index among the children of another node (or the same).</summary>
		private void Move(TreeNode node, TreeNode parent, int index) {
			object item = ValueOf(node);
			bool expanded = node.IsExpanded;
			TreeNode oldParent = node.Parent;
			ChangeList(ValueOf(oldParent), delegate(IList list) { list.Remove(item); });
			node.Remove();
			ChangeList(ValueOf(parent), delegate(IList list) { list.Insert(Math.Min(index, list.Count), item); });
			parent.Nodes.Insert(Math.Min(index, parent.Nodes.Count), node);
			parent.Expand();
			if (expanded)
				node.Expand();
			this.listBox.SelectedNode = node;
		}

		/// <summary>A node goes into a node that takes it, or else before a sibling whose parent takes it.</summary>
		protected override void DragOverCondition(TreeNode dropNode, DragEventArgs e) {
			object item = ValueOf(this.dragNode);
			if (Accepts(ValueOf(dropNode), item) || (dropNode.Parent != null && Accepts(ValueOf(dropNode.Parent), item)))
				e.Effect = DragDropEffects.Move;
		}

		protected override void DragDropCondition(TreeNode dropNode, DragEventArgs e) {
			object item = ValueOf(this.dragNode);
			if (Accepts(ValueOf(dropNode), item)) {
				Move(this.dragNode, dropNode, dropNode.Nodes.Count);
			}
			else if (dropNode.Parent != null && Accepts(ValueOf(dropNode.Parent), item)) {
				// Removing the dragged node first shifts a later sibling's index by one.
				int index = dropNode.Index;
				if (this.dragNode.Parent == dropNode.Parent && this.dragNode.Index < index)
					index--;
				Move(this.dragNode, dropNode.Parent, index);
			}
		}

		/// <summary>Relabels the node of a renamed or recaptioned item.</summary>
		protected override void ComponentChanged(ComponentChangedEventArgs e) {
			if (e.Member == null || (e.Member.Name != "Caption" && e.Member.Name != "Name") || this.listBox.Nodes.Count == 0)
				return;
			TreeNode node = FindNode(this.listBox.Nodes, e.Component);
			if (node != null)
				node.Text = NodeText(e.Component);
		}
	}

	/// <summary>
	/// The main menu editor: the ADXIEMainMenu with its menus (ADXIEMainMenuItem), which hold menu
	/// items, separators and popups; popups nest further.
	/// </summary>
	[ComVisibleAttribute(false)]
	public class ADXIEMainMenuEditorForm : ADXIEItemsEditorForm {
		public ADXIEMainMenuEditorForm(ADXIECustomTreeViewCollectionEditor editor)
			: base(editor, new string[] { "Menu Item", "Menu Separator", "Popup Menu" }, "IEMainMenuDesigner") {
		}

		protected override Type ChildType(object parent) {
			if (parent == this.Context.Instance)
				return typeof(ADXIEMainMenuItem);
			if (parent is ADXIEMainMenuItem || parent is ADXIEPopupMenuItem)
				return typeof(ADXIECustomMenuItem);
			return null;
		}

		protected override Type[] NewTypes(object parent) {
			if (parent == this.Context.Instance)
				return this.NewItemTypes;
			if (ChildType(parent) != null)
				return new Type[] { typeof(ADXIEMenuItem), typeof(ADXIESeparatorMenuItem), typeof(ADXIEPopupMenuItem) };
			return new Type[0];
		}
	}

	/// <summary>The commands editor: a module's commands, a flat list.</summary>
	[ComVisibleAttribute(false)]
	public class ADXIECommandsEditorForm : ADXIEItemsEditorForm {
		public ADXIECommandsEditorForm(ADXIECustomTreeViewCollectionEditor editor)
			: base(editor, new string[] { "Command" }, "IECommandsDesigner") {
		}

		protected override Type ChildType(object parent) {
			return (parent == this.Context.Instance) ? typeof(ADXIECustomCommand) : null;
		}

		protected override Type[] NewTypes(object parent) {
			return (parent == this.Context.Instance) ? this.NewItemTypes : new Type[0];
		}
	}
}
