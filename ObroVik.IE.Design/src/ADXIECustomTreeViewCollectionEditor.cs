namespace ObroVik.IE.Design {
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using ObroVik.Projects.Common;

	/// <summary>
	/// The base of the tree collection editors: a modal editor for the property grid's "..." and the
	/// designers' Edit verbs. It shows the form the subclass creates inside a designer transaction;
	/// OK keeps the edited collection, Cancel puts back what it held.
	/// </summary>
	[ComVisibleAttribute(false)]
	public class ADXIECustomTreeViewCollectionEditor : UITypeEditor {
		/// <summary>The item types the subclass offers for new items.</summary>
		protected Type[] types;
		private Type collectionType;
		private ITypeDescriptorContext currentContext;
		/// <summary>
		/// Set only while a dialog is shown. A second editor opened meanwhile would replace it, and
		/// whichever closes first sets it back to null.
		/// </summary>
		private static ADXIECustomTreeViewCollectionEditor activeInstance;

		public ADXIECustomTreeViewCollectionEditor(Type type) {
			this.collectionType = type;
		}

		/// <summary>The editor whose form is open, or null; the module designer refuses renames meanwhile.</summary>
		public static ADXIECustomTreeViewCollectionEditor ActiveInstance {
			get { return activeInstance; }
		}

		protected virtual ADXIECustomCollectionForm CreateCollectionForm() {
			return new ADXIECustomCollectionForm(this);
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			if (provider == null)
				return value;
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			// Without a context there is no host or service to edit through, so the value comes
			// back unchanged.
			if (edSvc == null || context == null)
				return value;
			this.currentContext = context;
			IDesignerHost host = (IDesignerHost)context.GetService(typeof(IDesignerHost));
			// All changes made in the dialog form one designer transaction, named for example
			// "Edit " plus the collection type's name.
			DesignerTransaction trans = (host != null) ? host.CreateTransaction("Edit " + collectionType.Name) : null;
			bool commit = false;
			ADXIECustomCollectionForm form = CreateCollectionForm();
			try {
				activeInstance = this;
				form.EditValue = value;
				if (edSvc.ShowDialog(form) == DialogResult.OK) {
					value = form.EditValue;
					commit = true;
				}
			}
			finally {
				// Clearing EditValue unhooks the ComponentChanged handler and drops the saved
				// state before the form is disposed.
				form.EditValue = null;
				activeInstance = null;
				if (trans != null) {
					// An exception from the dialog leaves commit false, so the transaction is
					// cancelled.
					if (commit) trans.Commit(); else trans.Cancel();
				}
				form.Dispose();
				// Cleared last, so Context and GetService still work while the form is cleared and
				// disposed.
				this.currentContext = null;
			}
			return value;
		}

		/// <summary>
		/// The form of the tree editors: a tree of the component and its items, a property grid for
		/// the selected one, and the members a subclass needs to build, change and undo the tree.
		/// </summary>
		[ComVisibleAttribute(false)]
		public class ADXIECustomCollectionForm : Form {
			private const string SettingsKey = "SOFTWARE\\ObroVik\\User Settings\\ObroVik for Internet Explorer and .NET\\";
			/// <summary>Space left above the table when the top panel is hidden.</summary>
			protected static int originalTableShift = 4;

			protected TreeView listBox;
			protected PropertyGrid propertyBrowser;
			protected Panel topPanel;
			protected TableLayoutPanel overArchingTableLayoutPanel;
			protected Button addButton;
			protected Button addDownButton;
			protected Button removeButton;
			protected Button upButton;
			protected Button downButton;
			protected Button okButton;
			protected Button cancelButton;
			protected Button helpButton;
			protected Label membersLabel;
			protected Label propertiesLabel;
			protected GroupBox groupBox1;

			protected bool dirty;
			protected bool collectionUpdated;
			protected ArrayList originalItems;
			protected ArrayList createdItems;
			protected TreeNode dragNode;

			private ADXIECustomTreeViewCollectionEditor editor;
			private object editValue;
			private IComponentChangeService changeService;
			// What Cancel puts back: every collection of the tree with its items, the items as found,
			// the instances made here and the found items whose removal waits for OK.
			private ArrayList savedLists = new ArrayList();
			private Hashtable foundItems = new Hashtable();
			private ArrayList madeItems = new ArrayList();
			private ArrayList removedItems = new ArrayList();

			/// <summary>An entry of the tree: the node's Tag.</summary>
			protected class ListItem {
				private object value;

				public ListItem(object value) {
					this.value = value;
				}

				public object Value {
					get { return value; }
				}
			}

			/// <summary>
			/// One collection as found: its owner, the property it came from (null for the root),
			/// the list and a copy of its items.
			/// </summary>
			private class SavedList {
				public object Owner;
				public PropertyDescriptor Property;
				public IList List;
				public object[] Items;
			}

			public ADXIECustomCollectionForm() {
				InitializeComponent();
			}

			public ADXIECustomCollectionForm(ADXIECustomTreeViewCollectionEditor editor) : this() {
				this.editor = editor;
			}

			private void InitializeComponent() {
				this.listBox = new TreeView();
				this.propertyBrowser = new PropertyGrid();
				this.topPanel = new Panel();
				this.overArchingTableLayoutPanel = new TableLayoutPanel();
				this.addButton = new Button();
				this.addDownButton = new Button();
				this.removeButton = new Button();
				this.upButton = new Button();
				this.downButton = new Button();
				this.okButton = new Button();
				this.cancelButton = new Button();
				this.helpButton = new Button();
				this.membersLabel = new Label();
				this.propertiesLabel = new Label();
				this.groupBox1 = new GroupBox();
				FlowLayoutPanel sideButtons = new FlowLayoutPanel();
				FlowLayoutPanel addButtons = new FlowLayoutPanel();
				FlowLayoutPanel okCancel = new FlowLayoutPanel();
				this.SuspendLayout();

				this.ClientSize = new Size(673, 420);
				this.topPanel.Dock = DockStyle.Top;
				this.topPanel.Height = 28;
				this.topPanel.Visible = false;

				this.membersLabel.Text = "&Members:";
				this.membersLabel.AutoSize = true;
				this.propertiesLabel.Text = "&Properties:";
				this.propertiesLabel.AutoSize = true;
				this.listBox.Dock = DockStyle.Fill;
				this.listBox.HideSelection = false;
				this.listBox.AllowDrop = true;
				this.propertyBrowser.Dock = DockStyle.Fill;
				this.propertyBrowser.HelpVisible = true;

				this.upButton.Text = "Up";
				this.downButton.Text = "Down";
				this.removeButton.Text = "&Remove";
				this.addButton.Text = "&Add";
				this.addDownButton.Text = "v";
				this.okButton.Text = "OK";
				this.okButton.DialogResult = DialogResult.OK;
				this.cancelButton.Text = "Cancel";
				this.cancelButton.DialogResult = DialogResult.Cancel;
				this.helpButton.Text = "&Help";
				// New items come from the subclass's toolbar and context menu.
				addButtons.Visible = false;
				this.helpButton.Visible = false;
				foreach (Button b in new Button[] { upButton, downButton, removeButton, addButton, addDownButton, okButton, cancelButton, helpButton })
					b.AutoSize = true;
				sideButtons.FlowDirection = FlowDirection.TopDown;
				sideButtons.AutoSize = true;
				sideButtons.Controls.AddRange(new Control[] { upButton, downButton, removeButton });
				addButtons.AutoSize = true;
				addButtons.Controls.AddRange(new Control[] { addButton, addDownButton });
				okCancel.FlowDirection = FlowDirection.RightToLeft;
				okCancel.Dock = DockStyle.Fill;
				okCancel.AutoSize = true;
				okCancel.Controls.AddRange(new Control[] { helpButton, cancelButton, okButton });
				this.groupBox1.Height = 2;
				this.groupBox1.Dock = DockStyle.Fill;

				TableLayoutPanel t = this.overArchingTableLayoutPanel;
				t.ColumnCount = 3;
				t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
				t.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
				t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55F));
				t.RowCount = 5;
				t.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				t.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
				t.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				t.RowStyles.Add(new RowStyle(SizeType.Absolute, 8F));
				t.RowStyles.Add(new RowStyle(SizeType.AutoSize));
				t.Controls.Add(membersLabel, 0, 0);
				t.Controls.Add(propertiesLabel, 2, 0);
				t.Controls.Add(listBox, 0, 1);
				t.Controls.Add(sideButtons, 1, 1);
				t.Controls.Add(propertyBrowser, 2, 1);
				t.Controls.Add(addButtons, 0, 2);
				t.Controls.Add(groupBox1, 0, 3);
				t.SetColumnSpan(groupBox1, 3);
				t.Controls.Add(okCancel, 0, 4);
				t.SetColumnSpan(okCancel, 3);
				t.Location = new Point(6, originalTableShift);
				t.Size = new Size(this.ClientSize.Width - 12, this.ClientSize.Height - originalTableShift - 6);
				t.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

				this.Controls.Add(t);
				this.Controls.Add(topPanel);
				this.AcceptButton = okButton;
				this.CancelButton = cancelButton;
				this.MinimizeBox = false;
				this.MaximizeBox = false;
				this.ShowInTaskbar = false;
				this.StartPosition = FormStartPosition.CenterParent;
				this.Text = "Collection Editor";

				this.listBox.AfterSelect += new TreeViewEventHandler(this.listBox_AfterSelect);
				this.listBox.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.listBox_NodeMouseClick);
				this.listBox.ItemDrag += new ItemDragEventHandler(this.listBox_ItemDrag);
				this.listBox.DragOver += new DragEventHandler(this.listBox_DragOver);
				this.listBox.DragDrop += new DragEventHandler(this.listBox_DragDrop);
				this.removeButton.Click += delegate(object s, EventArgs e) { this.RemoveButtonClick(s, e); };
				this.upButton.Click += delegate(object s, EventArgs e) { this.UpButtonClick(s, e); };
				this.downButton.Click += delegate(object s, EventArgs e) { this.DownButtonClick(s, e); };
				this.ResumeLayout(false);
			}

			/// <summary>The collection edited; setting it loads the tree (null unloads it).</summary>
			public object EditValue {
				get { return editValue; }
				// Unhooks from the previous service and drops the old undo record before taking
				// the new value.
				set {
					if (changeService != null)
						changeService.ComponentChanged -= new ComponentChangedEventHandler(this.OnComponentChanged);
					changeService = null;
					editValue = value;
					dirty = false;
					savedLists.Clear();
					foundItems.Clear();
					madeItems.Clear();
					removedItems.Clear();
					if (value != null) {
						changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
						if (changeService != null)
							changeService.ComponentChanged += new ComponentChangedEventHandler(this.OnComponentChanged);
						// The snapshot is taken before OnEditValueChanged, so it precedes anything
						// the subclass changes while building the tree. The root has no property,
						// so Undo only refills it in place.
						SaveList(Context.Instance, null, value as IList);
					}
					OnEditValueChanged();
				}
			}

			/// <summary>The property grid's context the editor was called with.</summary>
			protected ITypeDescriptorContext Context {
				get { return (editor != null) ? editor.currentContext : null; }
			}

			/// <summary>The collection's items; setting them refills the collection itself.</summary>
			protected object[] Items {
				get {
					ICollection c = editValue as ICollection;
					if (c == null)
						return new object[0];
					// A copy, so callers can change the collection while walking the result. A
					// value that is not a collection gives an empty array.
					object[] items = new object[c.Count];
					c.CopyTo(items, 0);
					return items;
				}
				set {
					IList list = editValue as IList;
					// If OnComponentChanging refuses the change, the collection stays as it was.
					if (list == null || (Context != null && !Context.OnComponentChanging()))
						return;
					list.Clear();
					foreach (object item in value)
						list.Add(item);
					collectionUpdated = true;
					if (Context != null)
						Context.OnComponentChanged();
				}
			}

			/// <summary>The item types the editor offers for new items.</summary>
			protected Type[] NewItemTypes {
				get { return (editor != null && editor.types != null) ? editor.types : new Type[0]; }
			}

			protected bool CollectionEditable {
				get {
					IList list = editValue as IList;
					return list != null && !list.IsReadOnly;
				}
			}

			protected new object GetService(Type serviceType) {
				return (Context != null) ? Context.GetService(serviceType) : null;
			}

			/// <summary>Makes an item as the designer host does, so its designer names it.</summary>
			protected object CreateInstance(Type itemType) {
				IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));
				object instance;
				// Components go through the host so they get a site and a name. Other types need a
				// public parameterless constructor.
				if (host != null && typeof(IComponent).IsAssignableFrom(itemType)) {
					instance = host.CreateComponent(itemType);
					IComponentInitializer init = host.GetDesigner((IComponent)instance) as IComponentInitializer;
					if (init != null)
						init.InitializeNewComponent(null);
				}
				else {
					instance = Activator.CreateInstance(itemType);
				}
				// Recorded so Cancel destroys it.
				madeItems.Add(instance);
				return instance;
			}

			/// <summary>
			/// Destroys an item with its sub-items: it leaves the collections of the tree at once; one
			/// that the tree held when the editor opened is destroyed at OK.
			/// </summary>
			protected void DestroyInstance(object instance) {
				RemoveFromLists(editValue as IList, instance);
				PropertyDescriptor items = TypeDescriptor.GetProperties(instance)["Items"];
				IList children = (items != null) ? items.GetValue(instance) as IList : null;
				if (children != null) {
					// Walks a copy, so changes to the child list do not disturb the loop.
					foreach (object child in new ArrayList(children))
						DestroyInstance(child);
				}
				// An item found at open is only listed once and kept alive, so Cancel can put it
				// back. OnFormClosed destroys it at OK.
				if (foundItems.ContainsKey(instance)) {
					if (!removedItems.Contains(instance))
						removedItems.Add(instance);
					return;
				}
				madeItems.Remove(instance);
				Destroy(instance);
			}

			/// <summary>
			/// Removes the first occurrence from each list, then descends through every item's
			/// "Items" property to any depth.
			/// </summary>
			private static void RemoveFromLists(IList list, object instance) {
				if (list == null)
					return;
				if (list.Contains(instance))
					list.Remove(instance);
				foreach (object item in list) {
					PropertyDescriptor items = TypeDescriptor.GetProperties(item)["Items"];
					if (items != null)
						RemoveFromLists(items.GetValue(item) as IList, instance);
				}
			}

			private void Destroy(object instance) {
				IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));
				IComponent component = instance as IComponent;
				// A sited component goes through the host so its designer and undo see it.
				// Anything else is only disposed.
				if (host != null && component != null && component.Site != null)
					host.DestroyComponent(component);
				else if (instance is IDisposable)
					((IDisposable)instance).Dispose();
			}

			protected bool CanRemoveInstance(object value) {
				IComponent component = value as IComponent;
				if (component != null) {
					InheritanceAttribute inheritance = (InheritanceAttribute)TypeDescriptor.GetAttributes(component)[typeof(InheritanceAttribute)];
					// A component inherited from a base class cannot be removed here.
					if (inheritance != null && inheritance.InheritanceLevel != InheritanceLevel.NotInherited)
						return false;
				}
				return true;
			}

			protected void DisplayError(Exception ex) {
				IUIService ui = (IUIService)GetService(typeof(IUIService));
				if (ui != null)
					ui.ShowError(ex);
				else
					MessageBox.Show(this, ex.Message, "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			protected string GetDisplayShortText(ListItem item) {
				IComponent component = item.Value as IComponent;
				if (component != null && component.Site != null)
					return component.Site.Name;
				// An unsited item shows its type name; a null value shows an empty string.
				return (item.Value != null) ? item.Value.GetType().Name : string.Empty;
			}

			protected string GetDisplayText(ListItem item) {
				// For example, an item sited as "item1" of type Foo shows "item1 (Foo)", and an
				// unsited one shows "Foo (Foo)".
				return GetDisplayShortText(item) + " (" + ((item.Value != null) ? item.Value.GetType().Name : string.Empty) + ")";
			}

			/// <summary>The node, at any depth, whose item holds the value; null when there is none.</summary>
			protected TreeNode FindNode(TreeNodeCollection nodes, object value) {
				foreach (TreeNode node in nodes) {
					// Every node's Tag must be a ListItem. Matching is by reference, depth first,
					// and the first match wins.
					if (((ListItem)node.Tag).Value == value)
						return node;
					TreeNode found = FindNode(node.Nodes, value);
					if (found != null)
						return found;
				}
				return null;
			}

			protected void AdjustListBoxItemHeight() {
				ImageList images = GetImages();
				int height = this.listBox.Font.Height;
				if (images != null && images.ImageSize.Height > height)
					height = images.ImageSize.Height;
				// The larger of the font and image heights, plus 2: a font of 13 with 16-pixel
				// images gives 18.
				this.listBox.ItemHeight = height + 2;
			}

			/// <summary>Puts the form where and as large as the user left it ("w,h,l,t" under DesignerID).</summary>
			protected void RestoreSize() {
				using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.OpenKey(SettingsKey, false)) {
					if (reg.CurrentKey == null)
						return;
					// A missing value gives an empty string, which splits into one part and is
					// ignored, as is any unparsable entry. For example, "700,450,100,80" places
					// the form at left 100, top 80, 700 wide and 450 high.
					string[] size = ((string)reg.CurrentKey.GetValue(DesignerID(), string.Empty)).Split(',');
					int w, h, l, t;
					if (size.Length >= 4 && int.TryParse(size[0], out w) && int.TryParse(size[1], out h) && int.TryParse(size[2], out l) && int.TryParse(size[3], out t)) {
						// Manual, so CenterParent does not override the restored place.
						this.StartPosition = FormStartPosition.Manual;
						this.Bounds = new Rectangle(l, t, w, h);
					}
				}
			}

			private void SaveSize() {
				// CreateKey, so the first save also makes the key.
				using (OBDELIXRegistry reg = OBDELIXRegistry.CurrentUser.CreateKey(SettingsKey)) {
					if (reg.CurrentKey != null)
						reg.CurrentKey.SetValue(DesignerID(), Width + "," + Height + "," + Left + "," + Top);
				}
			}

			protected virtual void OnEditValueChanged() { }

			protected virtual void UpdateEnabled() {
				this.removeButton.Enabled = IsRemoveItemAllowed();
			}

			protected virtual bool IsRemoveItemAllowed() {
				return this.listBox.SelectedNode != null && this.listBox.SelectedNode.Parent != null && CollectionEditable;
			}

			protected virtual void RemoveButtonClick(object sender, EventArgs e) {
				UpdateEnabled();
			}

			protected virtual void UpButtonClick(object sender, EventArgs e) {
				UpdateEnabled();
			}

			protected virtual void DownButtonClick(object sender, EventArgs e) {
				UpdateEnabled();
			}

			protected virtual void ComponentChanged(ComponentChangedEventArgs e) { }

			protected virtual ImageList GetImages() {
				return null;
			}

			protected virtual void RestoreSettings() { }

			/// <summary>Sets e.Effect when dragNode may go onto dropNode.</summary>
			protected virtual void DragOverCondition(TreeNode dropNode, DragEventArgs e) { }

			/// <summary>Moves dragNode and its item onto dropNode.</summary>
			protected virtual void DragDropCondition(TreeNode dropNode, DragEventArgs e) { }

			internal virtual void CreateDesigner() { }

			internal virtual string DesignerID() {
				return "IECollectionEditor";
			}

			internal virtual void DestroyDesigner() { }

			protected override void OnLoad(EventArgs e) {
				CreateDesigner();
				RestoreSettings();
				base.OnLoad(e);
			}

			protected override void OnFormClosed(FormClosedEventArgs e) {
				if (this.DialogResult == DialogResult.OK) {
					// Found items removed during editing are destroyed only here, at OK.
					foreach (object item in removedItems)
						Destroy(item);
				}
				else {
					Undo();
				}
				// Raised once at close whenever a collection was recorded, OK or Cancel.
				if (Context != null && savedLists.Count > 0)
					Context.OnComponentChanged();
				removedItems.Clear();
				madeItems.Clear();
				SaveSize();
				DestroyDesigner();
				base.OnFormClosed(e);
			}

			/// <summary>Every collection gets its items back, and what was made here is destroyed.</summary>
			private void Undo() {
				foreach (SavedList saved in savedLists) {
					saved.List.Clear();
					foreach (object item in saved.Items)
						saved.List.Add(item);
					// The property is reassigned only if the owner now holds a different list
					// object and the property is writable.
					if (saved.Property != null && !saved.Property.IsReadOnly && saved.Property.GetValue(saved.Owner) != saved.List)
						saved.Property.SetValue(saved.Owner, saved.List);
				}
				// By this point the refilled lists no longer hold the made items, so destroying
				// them leaves no collection pointing at them.
				foreach (object item in madeItems)
					Destroy(item);
			}

			private void SaveList(object owner, PropertyDescriptor property, IList list) {
				if (list == null)
					return;
				SavedList saved = new SavedList();
				saved.Owner = owner;
				saved.Property = property;
				saved.List = list;
				saved.Items = new object[list.Count];
				list.CopyTo(saved.Items, 0);
				savedLists.Add(saved);
				foreach (object item in saved.Items) {
					// foundItems ensures each item is visited once, so shared or cyclic items
					// cannot recurse without end. Null items are skipped.
					if (item == null || foundItems.ContainsKey(item))
						continue;
					foundItems[item] = item;
					PropertyDescriptor items = TypeDescriptor.GetProperties(item)["Items"];
					if (items != null)
						SaveList(item, items, items.GetValue(item) as IList);
				}
			}

			private void OnComponentChanged(object sender, ComponentChangedEventArgs e) {
				ComponentChanged(e);
			}

			private void listBox_AfterSelect(object sender, TreeViewEventArgs e) {
				this.propertyBrowser.SelectedObject = (e.Node != null && e.Node.Tag is ListItem) ? ((ListItem)e.Node.Tag).Value : null;
				UpdateEnabled();
			}

			private void listBox_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
				// A right click acts on the node under the mouse.
				if (e.Button == MouseButtons.Right)
					this.listBox.SelectedNode = e.Node;
			}

			private void listBox_ItemDrag(object sender, ItemDragEventArgs e) {
				TreeNode node = e.Item as TreeNode;
				// The root node and read-only collections are never dragged.
				if (node == null || node.Parent == null || !CollectionEditable)
					return;
				this.dragNode = node;
				try {
					// Blocks until the drop ends; the finally clears dragNode even if it throws.
					this.listBox.DoDragDrop(node, DragDropEffects.Move);
				}
				finally {
					this.dragNode = null;
				}
			}

			private TreeNode DropTarget(DragEventArgs e) {
				if (this.dragNode == null)
					return null;
				// DragEventArgs gives screen coordinates.
				TreeNode node = this.listBox.GetNodeAt(this.listBox.PointToClient(new Point(e.X, e.Y)));
				// A node cannot go onto itself or into its own subtree.
				for (TreeNode n = node; n != null; n = n.Parent) {
					if (n == this.dragNode)
						return null;
				}
				return node;
			}

			private void listBox_DragOver(object sender, DragEventArgs e) {
				// Stays None unless DragOverCondition raises it.
				e.Effect = DragDropEffects.None;
				TreeNode node = DropTarget(e);
				if (node != null)
					DragOverCondition(node, e);
			}

			private void listBox_DragDrop(object sender, DragEventArgs e) {
				TreeNode node = DropTarget(e);
				if (node == null)
					return;
				// Taken before the subclass moves it. It is reselected only if it is still in a
				// tree.
				TreeNode dragged = this.dragNode;
				DragDropCondition(node, e);
				if (dragged.TreeView != null)
					this.listBox.SelectedNode = dragged;
				UpdateEnabled();
			}
		}
	}
}
