/*
 * Provides a design-time editor form that shows a module's context menu as a tree and lets the
 * user add, delete, reorder and drag its items. The root node stands for the edited module, its
 * children are the context-menu command items, and popup items hold nested menu items below them.
 * The toolbar and the tree's right-click menu list the same eight actions in the same order, so a
 * menu entry's Index also picks its toolbar button, whose Tag (set on Load) chooses either a type
 * to create or a command string. Each edit changes the tree nodes and the underlying collections
 * together, then rebuilds Items from the root node's direct children. The shared fields
 * originalItems, createdItems and dirty record what was loaded, what this form created and whether
 * anything changed.
 */
namespace ObroVik.IE.Design {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Runtime.InteropServices;
	using ObroVik.Design;
	using ObroVik.IE;

	/// <summary>
	/// Adds a toolbar to the base tree-view collection form and maps the base form's add, remove,
	/// move and drag hooks onto context-menu command items, popup items and separators.
	/// </summary>
	[ComVisibleAttribute(false)]
	public class ADXIEContextMenuEditorForm : ObroVik.IE.Design.ADXIECustomTreeViewCollectionEditor.ADXIECustomCollectionForm {
		/// <summary>
		/// Supplies the icons for the toolbar, the tree nodes (through SetImage and GetImages) and
		/// the owner-drawn menu entries.
		/// </summary>
		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Set as the tree's right-click menu on Load. Its eight entries line up index for index
		/// with topToolBar's eight buttons, which menuItem_Click and menuItem_DrawItem depend on.
		/// </summary>
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem commandMenuItem;
		private System.Windows.Forms.MenuItem comboMenuItem;
		private System.Windows.Forms.MenuItem deleteMenuItem;
		private System.Windows.Forms.MenuItem upMenuItem;
		private System.Windows.Forms.MenuItem downMenuItem;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.ToolBar topToolBar;
		private System.Windows.Forms.ToolBarButton deleteButton;
		private System.Windows.Forms.MenuItem dropdownMenuItem;
		private System.Windows.Forms.MenuItem menuMenuItem;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton moveupButton;
		private System.Windows.Forms.ToolBarButton movedownButton;
		private System.Windows.Forms.ToolBarButton groupButton;
		private System.Windows.Forms.ToolBarButton boxButton;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton commandButton;
		private System.Windows.Forms.ToolBarButton splitButton;
		private System.Windows.Forms.ToolBarButton labelButton;
		private System.Windows.Forms.ToolBarButton checkboxButton;
		private System.Windows.Forms.ToolBarButton editboxButton;
		private System.Windows.Forms.ToolBarButton comboboxButton;
		private System.Windows.Forms.ToolBarButton dropdownButton;
		private System.Windows.Forms.ToolBarButton galleryButton;
		private System.Windows.Forms.ToolBarButton menuButton;
		private System.Windows.Forms.ToolBarButton toolBarButton15;
		private System.Windows.Forms.ToolBarButton itemButton;
		private System.Windows.Forms.ToolBarButton menusepButton;
		private System.Windows.Forms.ToolBarButton launcherButton;
		private System.Windows.Forms.ToolBarButton toolBarButton19;
		private System.Windows.Forms.ToolBarButton buttonGroupButton;
		private System.Windows.Forms.MenuItem groupMenuItem;
		private System.Windows.Forms.MenuItem boxMenuItem;
		private System.Windows.Forms.MenuItem buttonGroupMenuItem;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem splitMenuItem;
		private System.Windows.Forms.MenuItem labelMenuItem;
		private System.Windows.Forms.MenuItem checkMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem galleryMenuItem;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem itemMenuItem;
		private System.Windows.Forms.MenuItem menusepMenuItem;
		private System.Windows.Forms.MenuItem launcherMenuItem;
		/// <summary>
		/// Holds three style entries. topToolBar_ButtonClick picks one of them by currentStyle.
		/// </summary>
		private System.Windows.Forms.ContextMenu styleContextMenu;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.ToolBarButton styleButton;
		private System.Windows.Forms.ToolBarButton styleSepButton;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// A 1-based index into styleContextMenu's entries that cycles 1, 2, 3, 1 on each "style"
		/// toolbar click.
		/// </summary>
		private int currentStyle = 1;

		public ADXIEContextMenuEditorForm() {
			InitializeComponent();
		}

		/// <summary>
		/// After building the controls, moves the table layout up to sit just below the toolbar
		/// panel and grows it by the same amount, so its bottom edge stays put. For example, with
		/// Top 60, a 28-pixel panel and a shift of 4, dlth is 28, Top becomes 32 and Height grows
		/// by 28.
		/// </summary>
		public ADXIEContextMenuEditorForm(ADXIECustomTreeViewCollectionEditor editor): base(editor) {
			InitializeComponent();

			int dlth = this.overArchingTableLayoutPanel.Top - (this.topPanel.Height + originalTableShift);
			this.overArchingTableLayoutPanel.Top = this.topPanel.Height + originalTableShift;
			this.overArchingTableLayoutPanel.Height += dlth;
			// The designer code docks the toolbar at the bottom of topPanel. This moves it to the
			// top.
			this.topToolBar.Dock = DockStyle.Top;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Components are disposed only on an explicit Dispose, not from a finalizer, and the
			// base form is always disposed after them.
			if( disposing )	{
				if(components != null)	{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ADXIEContextMenuEditorForm));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.groupMenuItem = new System.Windows.Forms.MenuItem();
			this.boxMenuItem = new System.Windows.Forms.MenuItem();
			this.buttonGroupMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.commandMenuItem = new System.Windows.Forms.MenuItem();
			this.splitMenuItem = new System.Windows.Forms.MenuItem();
			this.labelMenuItem = new System.Windows.Forms.MenuItem();
			this.checkMenuItem = new System.Windows.Forms.MenuItem();
			this.editMenuItem = new System.Windows.Forms.MenuItem();
			this.comboMenuItem = new System.Windows.Forms.MenuItem();
			this.dropdownMenuItem = new System.Windows.Forms.MenuItem();
			this.galleryMenuItem = new System.Windows.Forms.MenuItem();
			this.menuMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.itemMenuItem = new System.Windows.Forms.MenuItem();
			this.menusepMenuItem = new System.Windows.Forms.MenuItem();
			this.launcherMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.deleteMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.upMenuItem = new System.Windows.Forms.MenuItem();
			this.downMenuItem = new System.Windows.Forms.MenuItem();
			this.topToolBar = new System.Windows.Forms.ToolBar();
			this.groupButton = new System.Windows.Forms.ToolBarButton();
			this.boxButton = new System.Windows.Forms.ToolBarButton();
			this.buttonGroupButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			this.commandButton = new System.Windows.Forms.ToolBarButton();
			this.splitButton = new System.Windows.Forms.ToolBarButton();
			this.labelButton = new System.Windows.Forms.ToolBarButton();
			this.checkboxButton = new System.Windows.Forms.ToolBarButton();
			this.editboxButton = new System.Windows.Forms.ToolBarButton();
			this.comboboxButton = new System.Windows.Forms.ToolBarButton();
			this.dropdownButton = new System.Windows.Forms.ToolBarButton();
			this.galleryButton = new System.Windows.Forms.ToolBarButton();
			this.menuButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton15 = new System.Windows.Forms.ToolBarButton();
			this.itemButton = new System.Windows.Forms.ToolBarButton();
			this.menusepButton = new System.Windows.Forms.ToolBarButton();
			this.launcherButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton19 = new System.Windows.Forms.ToolBarButton();
			this.deleteButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.moveupButton = new System.Windows.Forms.ToolBarButton();
			this.movedownButton = new System.Windows.Forms.ToolBarButton();
			this.styleSepButton = new System.Windows.Forms.ToolBarButton();
			this.styleButton = new System.Windows.Forms.ToolBarButton();
			this.styleContextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// addButton
			// 
			this.addButton.Name = "addButton";
			// 
			// cancelButton
			// 
			this.cancelButton.Name = "cancelButton";
			// 
			// addDownButton
			// 
			this.addDownButton.Name = "addDownButton";
			// 
			// listBox
			// 
			this.listBox.Name = "listBox";
			// 
			// propertyBrowser
			// 
			this.propertyBrowser.Name = "propertyBrowser";
			// 
			// downButton
			// 
			this.downButton.Name = "downButton";
			// 
			// okButton
			// 
			this.okButton.Name = "okButton";
			// 
			// helpButton
			// 
			this.helpButton.Name = "helpButton";
			// 
			// membersLabel
			// 
			this.membersLabel.Name = "membersLabel";
			// 
			// propertiesLabel
			// 
			this.propertiesLabel.Name = "propertiesLabel";
			// 
			// upButton
			// 
			this.upButton.Name = "upButton";
			// 
			// removeButton
			// 
			this.removeButton.Name = "removeButton";
			// 
			// groupBox1
			// 
			this.groupBox1.Name = "groupBox1";
			// 
			// topPanel
			// 
			this.topPanel.BackColor = System.Drawing.SystemColors.Control;
			this.topPanel.Controls.Add(this.topToolBar);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(665, 28);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						this.itemMenuItem,
						this.menusepMenuItem,
						this.menuMenuItem,
						this.menuItem1,
						this.deleteMenuItem,
						this.menuItem2,
						this.upMenuItem,
						this.downMenuItem});
			// 
			// itemMenuItem
			// 
			this.itemMenuItem.Enabled = false;
			this.itemMenuItem.Index = 0;
			this.itemMenuItem.OwnerDraw = true;
			this.itemMenuItem.Text = "Menu Item";
			this.itemMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.itemMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.itemMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menusepMenuItem
			// 
			this.menusepMenuItem.Enabled = false;
			this.menusepMenuItem.Index = 1;
			this.menusepMenuItem.OwnerDraw = true;
			this.menusepMenuItem.Text = "Menu Separator";
			this.menusepMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.menusepMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.menusepMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menuMenuItem
			// 
			this.menuMenuItem.Enabled = false;
			this.menuMenuItem.Index = 2;
			this.menuMenuItem.OwnerDraw = true;
			this.menuMenuItem.Text = "Popup Menu";
			this.menuMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.menuMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.menuMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 3;
			this.menuItem1.Text = "-";
			// 
			// deleteMenuItem
			// 
			this.deleteMenuItem.Enabled = false;
			this.deleteMenuItem.Index = 4;
			this.deleteMenuItem.OwnerDraw = true;
			this.deleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.deleteMenuItem.Text = "Delete";
			this.deleteMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.deleteMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.deleteMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 5;
			this.menuItem2.Text = "-";
			// 
			// upMenuItem
			// 
			this.upMenuItem.Enabled = false;
			this.upMenuItem.Index = 6;
			this.upMenuItem.OwnerDraw = true;
			this.upMenuItem.Text = "Move Up";
			this.upMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.upMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.upMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// downMenuItem
			// 
			this.downMenuItem.Enabled = false;
			this.downMenuItem.Index = 7;
			this.downMenuItem.OwnerDraw = true;
			this.downMenuItem.Text = "Move Down";
			this.downMenuItem.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItem_DrawItem);
			this.downMenuItem.Click += new System.EventHandler(this.menuItem_Click);
			this.downMenuItem.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItem_MeasureItem);
			// 
			// topToolBar
			// 
			this.topToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.topToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
						this.itemButton,
						this.menusepButton,
						this.menuButton,
						this.toolBarButton15,
						this.deleteButton,
						this.toolBarButton1,
						this.moveupButton,
						this.movedownButton});
			this.topToolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.topToolBar.DropDownArrows = true;
			this.topToolBar.ImageList = this.imageList1;
			this.topToolBar.Location = new System.Drawing.Point(0, 0);
			this.topToolBar.Name = "topToolBar";
			this.topToolBar.ShowToolTips = true;
			this.topToolBar.Size = new System.Drawing.Size(665, 28);
			this.topToolBar.TabIndex = 0;
			this.topToolBar.Wrappable = false;
			this.topToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.topToolBar_ButtonClick);
			// 
			// itemButton
			// 
			this.itemButton.ImageIndex = 2;
			this.itemButton.ToolTipText = "Menu Item";
			// 
			// menusepButton
			// 
			this.menusepButton.ImageIndex = 4;
			this.menusepButton.ToolTipText = "Menu Separator";
			// 
			// menuButton
			// 
			this.menuButton.ImageIndex = 3;
			this.menuButton.ToolTipText = "Popup Menu";
			// 
			// toolBarButton15
			// 
			this.toolBarButton15.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// deleteButton
			// 
			this.deleteButton.ImageIndex = 6;
			this.deleteButton.ToolTipText = "Delete";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButton1.Visible = false;
			// 
			// moveupButton
			// 
			this.moveupButton.ImageIndex = 7;
			this.moveupButton.ToolTipText = "Move Up";
			this.moveupButton.Visible = false;
			// 
			// movedownButton
			// 
			this.movedownButton.ImageIndex = 8;
			this.movedownButton.ToolTipText = "Move Down";
			this.movedownButton.Visible = false;
			// 
			// styleContextMenu
			// 
			this.styleContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						this.menuItem3,
						this.menuItem4,
						this.menuItem7});
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 0;
			this.menuItem3.Text = "Office 2003";
			this.menuItem3.Click += new System.EventHandler(this.styleMenu_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.Text = "Office XP";
			this.menuItem4.Click += new System.EventHandler(this.styleMenu_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 2;
			this.menuItem7.Text = "Office 2000";
			this.menuItem7.Click += new System.EventHandler(this.styleMenu_Click);
			// 
			// ADXIEContextMenuEditorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ADXIEContextMenuEditorForm";
			this.Load += new System.EventHandler(this.OBDELIXTreeViewEditorForm_Load);
			this.topPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the panel that hosts the toolbar. The base form hides it unless a designer is
		/// created.
		/// </summary>
		internal override void CreateDesigner() {
			this.topPanel.Visible = true;
		}

		/// <summary>
		/// Returns the identifier the base form uses for this editor's designer.
		/// </summary>
		internal override string DesignerID() {
			return "IEContextMenuDesigner";
		}

		/// <summary>
		/// Creating the designer only shows a panel, so there is nothing to tear down here.
		/// </summary>
		internal override void DestroyDesigner() {
		}

		/// <summary>
		/// Only the window size is restored for this editor.
		/// </summary>
		protected override void RestoreSettings() {
			this.RestoreSize();
		}

		/// <summary>
		/// Recursively adds a node for each item in children under parent, depth first, and records
		/// every item in originalItems so ComponentChanged can spot later edits to it. Each node's
		/// label is the caption with ampersands removed, so "&amp;Open" shows as "Open". An empty
		/// caption falls back to the site name.
		/// </summary>
		private void ProcessSubNodes(TreeNode parent, ADXIEMenuItemCollection children) {
			TreeNode node;
			ListItem item;
			ADXIECustomMenuItem menuItem;
			for (int i = 0; i < children.Count; i++) {
				menuItem = children[i];
				node = new System.Windows.Forms.TreeNode();
				item = new ListItem(menuItem);
				node.Tag = item;
				node.ImageIndex = this.SetImage(menuItem);
				node.SelectedImageIndex = node.ImageIndex;
				if (menuItem.Caption != string.Empty) {
					node.Text = menuItem.Caption.Replace("&", string.Empty);
				}
				else {
					node.Text = menuItem.Site.Name;
				}
				parent.Nodes.Add(node);
				originalItems.Add(menuItem);
				// Recursion happens only for parent items that actually have children, so empty
				// popups get no further calls.
				if (menuItem.IsParent && menuItem.Items.Count > 0) {
					this.ProcessSubNodes(node, menuItem.Items);
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole tree from EditValue. It clears the previous snapshot of loaded items,
		/// adds one root node for the module in Context.Instance, and puts every entry of Items
		/// under it, with nested popup contents added through ProcessSubNodes.
		/// </summary>
		protected override void OnEditValueChanged() {
			// Starts a fresh editing session, so the base form sees the collection as not yet
			// updated.
			this.collectionUpdated = false;
			if (this.originalItems == null) {
				this.originalItems = new ArrayList();
			}
			this.originalItems.Clear();
			this.listBox.Nodes.Clear();

			if (this.EditValue != null) {
				TreeNode node;
				TreeNode rootNode;
				ListItem item;
				IRemoteModule control = null;
				ADXIECustomContextMenuCommandItem button = null;
				try {
					this.listBox.BeginUpdate();

					// The window title names the module kind. For any other instance type, the
					// existing title is kept.
					if (this.Context.Instance is ADXIEModule) {
						this.Text = "ADXIEModule Context Menu Collection";
					}
					else if (this.Context.Instance is ADXIEBarModule) {
						this.Text = "ADXIEBarModule Context Menu Collection";
					}
					else if (this.Context.Instance is ADXIEToolbarModule) {
						this.Text = "ADXIEToolbarModule Context Menu Collection";
					}

					// Gives the property grid a site tied to the current design context.
					this.propertyBrowser.Site = new PropertyGridSite(this.Context, this.propertyBrowser);

					rootNode = new System.Windows.Forms.TreeNode();
					control = this.Context.Instance as IRemoteModule;

					item = new ListItem(control);
					rootNode.Tag = item;
					rootNode.ImageIndex = this.SetImage(control);
					rootNode.SelectedImageIndex = rootNode.ImageIndex;
					rootNode.Text = control.GetSite().Name;
					this.listBox.Nodes.Add(rootNode);
					// Each top-level entry is treated as a context-menu command item. Its label
					// comes from the IMenuItem.Text view rather than Caption.
					foreach (object item1 in this.Items) {
						button = item1 as ADXIECustomContextMenuCommandItem;
						
						node = new System.Windows.Forms.TreeNode();
						item = new ListItem(button);
						node.Tag = item;
						node.ImageIndex = this.SetImage(button);
						node.SelectedImageIndex = node.ImageIndex;
						if (((IMenuItem)button).Text != string.Empty) {
							node.Text = ((IMenuItem)button).Text.Replace("&", string.Empty);
						}
						else {
							node.Text = button.Site.Name;
						}
						rootNode.Nodes.Add(node);
						this.originalItems.Add(button);
						if (((IMenuItem)button).IsParent && button.Items.Count > 0) {
							this.ProcessSubNodes(node, button.Items);
						}
					}
				}
				finally {
					// EndUpdate runs even if building the nodes throws, so the tree never stays
					// frozen.
					this.listBox.EndUpdate();
				}
				// Selecting the root first makes the add actions the ones enabled for a fresh
				// load, since UpdateEnabled reads the selection.
				this.listBox.SelectedNode = rootNode;
				this.listBox.ExpandAll();
				this.UpdateEnabled();
			}

			// Runs whether or not there was an edit value, so row height is always adjusted after
			// the tree is cleared.
			this.AdjustListBoxItemHeight();
		}

		/// <summary>
		/// Maps an item to its icon index in imageList1. Command items get 2, popups 3, separators
		/// 4 and the module 5, which matches the image indices of the item, popup and separator
		/// toolbar buttons. Anything else gets -1.
		/// </summary>
		private int SetImage(object control) {
			if (control is ADXIEContextMenuCommandItem) { return 2; }
			if (control is ADXIEContextMenuPopupItem) { return 3; }
			if (control is ADXIEContextMenuSeparatorItem) { return 4; }
			if (control is ADXIEMenuItem) { return 2; }
			if (control is ADXIEPopupMenuItem) { return 3; }
			if (control is ADXIESeparatorMenuItem) { return 4; }
			if (control is IRemoteModule) { return 5;}
			return -1;
		}

		/// <summary>
		/// Ties the base form's removal permission to the delete toolbar button, whose state
		/// UpdateEnabled sets from the current selection.
		/// </summary>
		protected override bool IsRemoveItemAllowed() {
			return this.deleteButton.Enabled;
		}

		/// <summary>
		/// Resets every toolbar button, every menu entry and the base move buttons to disabled,
		/// then enables only what suits the selected item. Index 0 to 2 are the add item, separator
		/// and popup actions, 4 is delete, and 6 and 7 are move up and down. Without a selection,
		/// or when the collection is not editable, everything stays disabled.
		/// </summary>
		protected override void UpdateEnabled() {
			bool enabled = (this.listBox.SelectedNode != null) && this.CollectionEditable;

			this.propertyBrowser.Enabled = enabled;
			for (int i = 0; i < this.topToolBar.Buttons.Count; i++) {
				this.topToolBar.Buttons[i].Enabled = false;
			}
			for (int j = 0; j < this.contextMenu.MenuItems.Count; j++) {
				this.contextMenu.MenuItems[j].Enabled = false;
			}
			this.upButton.Enabled = false;
			this.downButton.Enabled = false;
			if (enabled) {
				// Move up and move down depend only on having a sibling before or after the node.
				// The hidden move toolbar buttons are never enabled here; only the base buttons
				// and the menu entries are.
				if (this.listBox.SelectedNode.PrevNode != null) {
					this.upButton.Enabled = true;
					this.contextMenu.MenuItems[6].Enabled = true;
				}
				if (this.listBox.SelectedNode.NextNode != null) {
					this.downButton.Enabled = true;
					this.contextMenu.MenuItems[7].Enabled = true;
				}
				object parentItem = null;
				if (this.listBox.SelectedNode.Parent != null) {
					parentItem = ((ListItem)this.listBox.SelectedNode.Parent.Tag).Value;
				}
				object item;
				item = ((ListItem)this.listBox.SelectedNode.Tag).Value;
				// The module root can only receive new children and cannot be deleted.
				if (item is IRemoteModule) {
					this.topToolBar.Buttons[0].Enabled = this.CollectionEditable;
					this.topToolBar.Buttons[1].Enabled = this.CollectionEditable;
					this.topToolBar.Buttons[2].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[0].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[1].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[2].Enabled = this.CollectionEditable;
				}
				else if (item is ADXIEContextMenuCommandItem){
					this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
				}
				else if (item is ADXIEContextMenuSeparatorItem){
					this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
				}
				else if (item is ADXIEContextMenuPopupItem){
					this.topToolBar.Buttons[0].Enabled = this.CollectionEditable;
					this.topToolBar.Buttons[1].Enabled = this.CollectionEditable;
					this.topToolBar.Buttons[2].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[0].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[1].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[2].Enabled = this.CollectionEditable;
					this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
				}
				else if (item is ADXIEMenuItem || item is ADXIESeparatorMenuItem) {
					this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
				}
				else if (item is ADXIEPopupMenuItem){
					this.topToolBar.Buttons[0].Enabled = this.CollectionEditable;
					this.topToolBar.Buttons[1].Enabled = this.CollectionEditable;
					this.topToolBar.Buttons[2].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[0].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[1].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[2].Enabled = this.CollectionEditable;
					this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
				}
				else{
					this.topToolBar.Buttons[4].Enabled = this.CollectionEditable;
					this.contextMenu.MenuItems[4].Enabled = this.CollectionEditable;
				}
			}
			// Lets the base form update its own controls after this form's enable states are set.
			base.UpdateEnabled();
		}

		/// <summary>
		/// Puts the type-or-command Tags on the toolbar buttons. Both click handlers dispatch on
		/// these Tags, so nothing can be created or removed before Load runs. The three add buttons
		/// carry the general menu item types, and CreateAndAddInstance swaps them for the
		/// context-menu types when the root is selected.
		/// </summary>
		private void OBDELIXTreeViewEditorForm_Load(object sender, System.EventArgs e) {
			this.listBox.ImageList = this.imageList1;
			this.listBox.ContextMenu = this.contextMenu;
			this.menuButton.Tag = typeof(ADXIEPopupMenuItem);
			this.itemButton.Tag = typeof(ADXIEMenuItem);
			this.menusepButton.Tag = typeof(ADXIESeparatorMenuItem);
			this.deleteButton.Tag = "remove";
			this.moveupButton.Tag = "up";
			this.movedownButton.Tag = "down";
		}

		/// <summary>
		/// Reuses the toolbar's dispatch by finding the button at the clicked entry's Index. For
		/// example, Delete at index 4 reaches deleteButton with Tag "remove", and Move Up at index
		/// 6 reaches moveupButton with Tag "up", which calls UpButtonClick with the base upButton
		/// as sender.
		/// </summary>
		private void menuItem_Click(object sender, System.EventArgs e) {
			System.Windows.Forms.MenuItem menuItem = ( System.Windows.Forms.MenuItem ) sender;
			ToolBarButton tb = this.topToolBar.Buttons[menuItem.Index];
			if (tb.Tag is string) {
				if (Globals.CompareOBDELIXStrings((string)tb.Tag, "remove")) {
					this.RemoveButtonClick(tb, System.EventArgs.Empty);
				}
				else if (Globals.CompareOBDELIXStrings((string)tb.Tag, "up")) {
					UpButtonClick(upButton, System.EventArgs.Empty);
				}
				else if (Globals.CompareOBDELIXStrings((string)tb.Tag, "down")) {
					DownButtonClick(downButton, System.EventArgs.Empty);
				}
			}
			else if (tb.Tag is Type) {
				this.CreateAndAddInstance(tb.Tag as Type);
			}
		}

		/// <summary>
		/// Draws an owner-drawn entry with MenuHelper. Non-separator entries borrow the icon of the
		/// toolbar button at the same index, and get no icon (-1) if the index is past the
		/// toolbar's button count.
		/// </summary>
		private void menuItem_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e) {
			System.Windows.Forms.MenuItem menuItem = ( System.Windows.Forms.MenuItem ) sender;
			MenuHelper mh = new MenuHelper(menuItem, e.Graphics, imageList1);
			bool selected = ((e.State & DrawItemState.Selected) > 0);
			mh.DrawBackground(e.Bounds, selected);
			if (mh.IsSeperator()) {
				mh.DrawSeperator(e.Bounds);
			}
			else {
				int imageIndex = -1;
				if (menuItem.Index < this.topToolBar.Buttons.Count) {
					ToolBarButton tb = this.topToolBar.Buttons[menuItem.Index];
					imageIndex = tb.ImageIndex;
				}
				mh.DrawMenu(e.Bounds, selected, imageIndex);
			}
		}

		/// <summary>
		/// Reports the size that MenuHelper computes for the entry, so the drawing and the
		/// measuring use the same helper.
		/// </summary>
		private void menuItem_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e) {
			System.Windows.Forms.MenuItem menuItem = ( System.Windows.Forms.MenuItem ) sender;
			MenuHelper mh = new MenuHelper(menuItem, e.Graphics, this.imageList1);
			e.ItemHeight = mh.CalcHeight();
			e.ItemWidth = mh.CalcWidth();
		}

		/// <summary>
		/// Asks for confirmation and returns with nothing changed on No. Before removing the node,
		/// it records the previous sibling, the parent and the next visible node, then selects the
		/// first of these that exists so the tree keeps a selection after the delete.
		/// </summary>
		protected override void RemoveButtonClick(object sender, System.EventArgs e) {
			System.Windows.Forms.TreeNode parent = null;
			System.Windows.Forms.TreeNode nextSelectedNode = null;
			System.Windows.Forms.TreeNode prevSelectedNode = null;
			if (this.listBox.SelectedNode != null) {
				object parentItem = null;
				ListItem item = (ListItem)this.listBox.SelectedNode.Tag;
				if (MessageBox.Show("Would you like to delete the '" + this.GetDisplayShortText(item) + "' control?", "ObroVik .NET", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return;
				dirty = true;
				parent = this.listBox.SelectedNode.Parent;
				if (parent != null) {
					parentItem = ((ListItem)parent.Tag).Value;
				}
				prevSelectedNode = this.listBox.SelectedNode.PrevNode;
				nextSelectedNode = this.listBox.SelectedNode.NextVisibleNode;
				try {
					this.listBox.BeginUpdate();
					// Items this form created directly under the edited instance take a short
					// path: destroy the item, forget it and drop its node, with no removability
					// check.
					if (this.createdItems != null && this.createdItems.Contains(item.Value)) {
						//Remove the requested item
						this.DestroyInstance(item.Value);
						this.createdItems.Remove(item.Value);
						this.listBox.SelectedNode.Remove();
						this.listBox.SelectedNode = null;

						// Items is rebuilt from the root's direct children, so nested removals
						// leave the top level unchanged apart from reassigning it.
						object[] newItems = new object[this.listBox.Nodes[0].Nodes.Count];
						for (int i = 0; i < newItems.Length; i++) {
							newItems[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
						}
						this.Items = newItems;
					}
					else {
						try {
							// The thrown message is shown by the catch below through DisplayError,
							// and neither the tree nor Items is changed in that case.
							if (!this.CanRemoveInstance(item.Value)) {
								throw new Exception("The collection editor can't remove the '" + this.GetDisplayText(item) + "' item.");
							}
							//Remove the requested item
							this.DestroyInstance(item.Value);
							ADXIEMenuItemCollection cmd;
							ADXIEMenuItemCollection popup;
							// When the removed item sat under a command item or a popup, that
							// parent's Items is replaced with a copy through its property
							// descriptor, and the old collection is then emptied and disposed.
							// Items directly under the module skip this step.
							if (!(parentItem is IRemoteModule))
							{
								if (parentItem is ADXIECustomContextMenuCommandItem)
								{
									cmd = (parentItem as ADXIECustomContextMenuCommandItem).Items;
									TypeDescriptor.GetProperties(parentItem)["Items"].SetValue(parentItem, cmd.Copy());
									cmd.Clear();
									cmd.Dispose();
								}
								else if (parentItem is ADXIECustomMenuItem)
								{
									popup = (parentItem as ADXIECustomMenuItem).Items;
									TypeDescriptor.GetProperties(parentItem)["Items"].SetValue(parentItem, popup.Copy());
									popup.Clear();
									popup.Dispose();
								}
							}

							this.listBox.SelectedNode.Remove();
							this.listBox.SelectedNode = null;

							object[] newItems = new object[this.listBox.Nodes[0].Nodes.Count];
							for (int i = 0; i < newItems.Length; i++) {
								newItems[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
							}
							this.Items = newItems;
						}
						catch (Exception ex) {
							base.DisplayError(ex);
						}
					}
				}
				finally {
					this.listBox.EndUpdate();
				}
			}
			// Runs even when nothing was selected or the removal failed. In those cases all three
			// candidates are null, and the selection is left as it was.
			if (prevSelectedNode != null) {
				this.listBox.SelectedNode = prevSelectedNode;
			}
			else if (parent != null) {
				this.listBox.SelectedNode = parent;
			}
			else if (nextSelectedNode != null) {
				this.listBox.SelectedNode = nextSelectedNode;
			}
			//Update buttons
			base.RemoveButtonClick(sender, e);
		}

		/// <summary>
		/// Swaps the selected node with its previous sibling, both in the tree and in the parent's
		/// collection. For [A, B, C] with C selected, B's index 1 is read, C is removed to give [A,
		/// B], and C is inserted at 1 to give [A, C, B]. The tree gets a clone of C at B's node
		/// index. The parent node is read without a null check, so this expects a non-root
		/// selection.
		/// </summary>
		protected override void UpButtonClick(object sender, System.EventArgs e) {
			TreeNode parentNode = this.listBox.SelectedNode.Parent;
			ListItem item = (ListItem)parentNode.Tag;
			CollectionBase parentCollection = null;
			if (item.Value is IRemoteModule) {
				parentCollection = (item.Value as IRemoteModule).GetContextMenu();
			}
			else if (item.Value is ADXIECustomContextMenuCommandItem) {
				parentCollection = (item.Value as ADXIECustomContextMenuCommandItem).Items;
			}
			else if (item.Value is ADXIECustomMenuItem) {
				parentCollection = (item.Value as ADXIECustomMenuItem).Items;
			}
			if (parentCollection != null && this.listBox.SelectedNode.PrevNode != null) {
				TreeNode prevNode = this.listBox.SelectedNode.PrevNode;
				ListItem pitem = (ListItem)prevNode.Tag;
				int tempIndex = ((IList)parentCollection).IndexOf(pitem.Value);
				if (tempIndex > -1) {
					object tempItem = null;
					//the listBox contents has changed
					dirty = true;
					bool expanded = this.listBox.SelectedNode.IsExpanded;
					// A clone is inserted because the original node is removed first, and the
					// clone keeps the same ListItem Tag.
					TreeNode selNode = this.listBox.SelectedNode.Clone() as TreeNode;
					ListItem sitem = (ListItem)selNode.Tag;
					tempItem = sitem.Value;
					this.listBox.SelectedNode.Remove();
					this.listBox.SelectedNode = null;
					
					if (parentCollection is ADXIEContextMenuCommandCollection) {
						(parentCollection as ADXIEContextMenuCommandCollection).Remove(tempItem as ADXIECustomContextMenuCommandItem);
					}
					else if (parentCollection is ADXIEMenuItemCollection) {
						(parentCollection as ADXIEMenuItemCollection).Remove(tempItem as ADXIECustomMenuItem);
					}
					parentNode.Nodes.Insert(prevNode.Index, selNode);
					((IList)parentCollection).Insert(tempIndex, tempItem);
					// Context-menu collections that belong to the module are edited in place.
					// Nested Items collections are reassigned as a copy through the descriptor,
					// then emptied and disposed.
					if (item.Value is IRemoteModule) {
					}
					else {
						ADXIEMenuItemCollection r = parentCollection as ADXIEMenuItemCollection;
						TypeDescriptor.GetProperties(item.Value)["Items"].SetValue(item.Value, r.Copy());
						r.Clear();
						r.Dispose();
					}
					this.listBox.SelectedNode = selNode;
					// Restores the expanded look of the moved node, because a clone comes back
					// collapsed.
					if (expanded) {
						this.listBox.SelectedNode.ExpandAll();
					}
				}
			}
			//Update buttons
			base.UpButtonClick(sender, e);
		}

		/// <summary>
		/// Moves the selected node down by lifting its next sibling out and inserting it at the
		/// selected item's position. For [A, B, C] with A selected, A's index 0 is read, B is
		/// removed to give [A, C], and B is inserted at 0 to give [B, A, C]. The selection stays on
		/// A, which is held in nextNode.
		/// </summary>
		protected override void DownButtonClick(object sender, System.EventArgs e) {
			TreeNode parentNode = this.listBox.SelectedNode.Parent;
			ListItem item = (ListItem)parentNode.Tag;
			CollectionBase parentCollection = null;
			if (item.Value is IRemoteModule) {
				parentCollection = (item.Value as IRemoteModule).GetContextMenu();
			}
			else if (item.Value is ADXIECustomContextMenuCommandItem) {
				parentCollection = (item.Value as ADXIECustomContextMenuCommandItem).Items;
			}
			else if (item.Value is ADXIECustomMenuItem) {
				parentCollection = (item.Value as ADXIECustomMenuItem).Items;
			}
			if (parentCollection != null && this.listBox.SelectedNode.NextNode != null) {
				TreeNode nextNode = this.listBox.SelectedNode;
				ListItem pitem = (ListItem)nextNode.Tag;
				int tempIndex = ((IList)parentCollection).IndexOf(pitem.Value);
				if (tempIndex > -1) {
					object tempItem = null;
					//the listBox contents has changed
					dirty = true;
					// The expanded state and the clone are taken from the sibling being moved, not
					// from the selected node.
					bool expanded = this.listBox.SelectedNode.NextNode.IsExpanded;
					TreeNode selNode = this.listBox.SelectedNode.NextNode.Clone() as TreeNode;
					ListItem sitem = (ListItem)selNode.Tag;
					tempItem = sitem.Value;
					this.listBox.SelectedNode.NextNode.Remove();
					this.listBox.SelectedNode = null;

					if (parentCollection is ADXIEContextMenuCommandCollection) {
						(parentCollection as ADXIEContextMenuCommandCollection).Remove(tempItem as ADXIECustomContextMenuCommandItem);
					}
					else if (parentCollection is ADXIEMenuItemCollection) {
						(parentCollection as ADXIEMenuItemCollection).Remove(tempItem as ADXIECustomMenuItem);
					}
					parentNode.Nodes.Insert(nextNode.Index, selNode);
					((IList)parentCollection).Insert(tempIndex, tempItem);
					if (item.Value is IRemoteModule) {
					}
					else {
						ADXIEMenuItemCollection r = parentCollection as ADXIEMenuItemCollection;
						TypeDescriptor.GetProperties(item.Value)["Items"].SetValue(item.Value, r.Copy());
						r.Clear();
						r.Dispose();
					}
					this.listBox.SelectedNode = nextNode;
					if (expanded) {
						selNode.ExpandAll();
					}
				}
			}
			//Update buttons
			base.DownButtonClick(sender, e);
		}

		/// <summary>
		/// Sets dirty the first time a change touches any item that was loaded in
		/// OnEditValueChanged. Changes to Caption or Name then relabel the matching node with the
		/// same rules used when the tree was built.
		/// </summary>
		protected override void ComponentChanged(ComponentChangedEventArgs e) {
			if (!dirty) {
				foreach (object item in this.originalItems) {
					if (item == e.Component) {
						dirty = true;
						break;
					}
				}
			}
			// Changes that name no member, such as whole-component changes, only affect the dirty
			// flag.
			if (e.Member == null) { }
			else if (e.Component is ADXIECustomContextMenuCommandItem) {
				if (Globals.CompareOBDELIXStrings(e.Member.Name, "Caption") || Globals.CompareOBDELIXStrings(e.Member.Name, "Name")) {
					TreeNode node = this.FindNode(this.listBox.Nodes, e.Component);
					if (node != null) {
						ADXIECustomContextMenuCommandItem menu = ((ListItem)node.Tag).Value as ADXIECustomContextMenuCommandItem;
						if (((IMenuItem)menu).Text != string.Empty) {
							node.Text = ((IMenuItem)menu).Text.Replace("&", string.Empty);
						}
						else {
							node.Text = menu.Site.Name;
						}
					}
				}
			}
			else if (e.Component is ADXIECustomMenuItem) {
				if (Globals.CompareOBDELIXStrings(e.Member.Name, "Caption") || Globals.CompareOBDELIXStrings(e.Member.Name, "Name")) {
					TreeNode node = this.FindNode(this.listBox.Nodes, e.Component);
					if (node != null) {
						ADXIECustomMenuItem item = ((ListItem)node.Tag).Value as ADXIECustomMenuItem;
						// Separators always show their site name, whatever their caption is.
						if (item is ADXIESeparatorMenuItem) {
							node.Text = item.Site.Name;
						}
						else {
							if (item.Caption!= string.Empty) {
								node.Text = item.Caption.Replace("&", string.Empty);
							}
							else {
								node.Text = item.Site.Name;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a labelled node for a new component. The caption is used without ampersands, and the
		/// site name when the caption is empty.
		/// </summary>
		private TreeNode AddInstance(TreeNodeCollection nodes, IComponent control) {
			// Components that are neither command items nor menu items get a node with an icon but
			// no text.
			ListItem item = new ListItem(control);
			TreeNode node = new System.Windows.Forms.TreeNode();
			node.Tag = item;
			node.ImageIndex = this.SetImage(control);
			node.SelectedImageIndex = node.ImageIndex;
			if (control is ADXIECustomContextMenuCommandItem) {
				string caption = (control as IMenuItem).Text;
				if (caption != string.Empty) {
					node.Text = caption.Replace("&", string.Empty);
				}
				else {
					node.Text = control.Site.Name;
				}
			}
			else if (control is ADXIECustomMenuItem) {
				string caption = (control as ADXIECustomMenuItem).Caption;
				if (caption != string.Empty) {
					node.Text = caption.Replace("&", string.Empty);
				}
				else {
					node.Text = control.Site.Name;
				}
			}
			nodes.Add(node);
			return node;
		}

		/// <summary>
		/// Adds a new item of the given type as a child of the selected node. When the root module
		/// is selected, the general menu item types are swapped for the matching context-menu
		/// types. Any exception, including one from a node that was never created, is shown through
		/// DisplayError.
		/// </summary>
		private void CreateAndAddInstance(Type type) {
			TreeNode parent = null;
			TreeNode node = null;
			object instance = null;
			object parentItem = null;
			object item = null;
			try{
                if (this.listBox.SelectedNode != null){
					parent = this.listBox.SelectedNode.Parent;
					if (parent != null) {
						parentItem = ((ListItem)parent.Tag).Value;
					}
					item = ((ListItem)this.listBox.SelectedNode.Tag).Value;
				}
				if (item != null) {
					CollectionBase collection = null;
					if (item is IRemoteModule) {
						collection = (item as IRemoteModule).GetContextMenu();
						if (type.Equals(typeof(ADXIEMenuItem))) {
							type = typeof(ADXIEContextMenuCommandItem);
						}
						else if (type.Equals(typeof(ADXIESeparatorMenuItem))) {
							type = typeof(ADXIEContextMenuSeparatorItem);
						}
						else if (type.Equals(typeof(ADXIEPopupMenuItem))) {
							type = typeof(ADXIEContextMenuPopupItem);
						}
					}
					else if (item is ADXIECustomContextMenuCommandItem) {
						collection = (item as ADXIECustomContextMenuCommandItem).Items;
					}
					else if (item is ADXIECustomMenuItem) {
						collection = (item as ADXIECustomMenuItem).Items;
					}
					// The new instance is added to the selected item's collection, and only nested
					// collections are then reassigned as a copy and disposed. The command
					// collection is written back through the "ContextMenu" property and the menu
					// item collection through "Items".
					instance = this.CreateInstance(type);
					if (instance != null) {
                        this.dirty = true;
						if (this.createdItems == null) {
							this.createdItems = new ArrayList();
						}
						if (collection != null) {
							if (collection is ADXIEContextMenuCommandCollection) {
								ADXIEContextMenuCommandCollection cmd = collection as ADXIEContextMenuCommandCollection;
								cmd.Add(instance as ADXIECustomContextMenuCommandItem);
								if (parentItem != null) {
									TypeDescriptor.GetProperties(item)["ContextMenu"].SetValue(item, cmd.Copy());
									cmd.Clear();
									cmd.Dispose();
								}
							}
							else if (collection is ADXIEMenuItemCollection) {
								ADXIEMenuItemCollection popup = collection as ADXIEMenuItemCollection;
								popup.Add(instance as ADXIECustomMenuItem);
								if (parentItem != null) {
									TypeDescriptor.GetProperties(item)["Items"].SetValue(item, popup.Copy());
									popup.Clear();
									popup.Dispose();
								}
							}

							try {
								this.listBox.BeginUpdate();
								node = this.AddInstance(this.listBox.SelectedNode.Nodes, instance as IComponent);
								// Only items added directly under the edited instance are tracked
								// in createdItems, which lets RemoveButtonClick later skip the
								// removability check for them.
								if (this.Context.Instance.Equals(item)) {
									this.createdItems.Add(instance);
								}
							}
							finally {
								this.listBox.EndUpdate();
							}
						}
						// Expands and selects the parent rather than the new node, so that the
						// same add action stays available for a run of additions.
						node.Parent.Expand();
						this.listBox.SelectedNode = node.Parent;
						this.listBox.Invalidate();

						// Items is again rebuilt from the root's direct children, so it tracks the
						// tree's top-level order.
						object[] newItems = new object[this.listBox.Nodes[0].Nodes.Count];

						for (int i = 0; i < newItems.Length; i++) {
							newItems[i] = ((ListItem)this.listBox.Nodes[0].Nodes[i].Tag).Value;
						}
						this.Items = newItems;
						this.UpdateEnabled();
					}
				}
			}
			catch (Exception ex) {
				base.DisplayError(ex);
			}
		}

		/// <summary>
		/// Gives the base form the same image list that the toolbar and the tree use.
		/// </summary>
		protected override ImageList GetImages() {
			return imageList1;
		}

		/// <summary>
		/// Sets Move only for allowed drops and otherwise leaves e.Effect as it was. The root
		/// module can never be dragged. The module accepts only context-menu command items. A
		/// parent command item accepts menu items as children, and a non-parent command item that
		/// has a parent accepts command items as siblings. A menu item accepts menu items when it
		/// has an Items collection, or when it has a parent.
		/// </summary>
		protected override void DragOverCondition(TreeNode dropNode, DragEventArgs e) {
			object dragItem = ((ListItem)this.dragNode.Tag).Value;
			if (!(dragItem is IRemoteModule)) {
				object parentItem = ((ListItem)this.dragNode.Parent.Tag).Value;
				object dropItem = ((ListItem)dropNode.Tag).Value;
				object dropParentItem = null;
				if (dropNode.Parent != null) {
					dropParentItem = ((ListItem)dropNode.Parent.Tag).Value;
				}
				CollectionBase coll = null;
				if (dropItem is IRemoteModule) {
					coll = (dropItem as IRemoteModule).GetContextMenu();
					if (dragItem is ADXIECustomContextMenuCommandItem) {
						e.Effect = DragDropEffects.Move;
					}
				}
				else if (dropItem is ADXIECustomContextMenuCommandItem) {
					coll = (dropItem as ADXIECustomContextMenuCommandItem).Items;
					if (((IMenuItem)dropItem).IsParent) {
						if (dragItem is ADXIECustomMenuItem) {
							e.Effect = DragDropEffects.Move;
						}
					}
					else if (dropParentItem != null) {
						if (dragItem is ADXIECustomContextMenuCommandItem) {
							e.Effect = DragDropEffects.Move;
						}
					}
				}
				else if (dropItem is ADXIECustomMenuItem) {
					coll = (dropItem as ADXIECustomMenuItem).Items;
					if (coll != null) {
						if (dragItem is ADXIECustomMenuItem) {
							e.Effect = DragDropEffects.Move;
						}
					}
					else if (dropParentItem != null) {
						if (dragItem is ADXIECustomMenuItem) {
							e.Effect = DragDropEffects.Move;
						}
					}
				}
			}
		}

		/// <summary>
		/// Detaches the dragged node and item from the old parent's node and collection first, then
		/// attaches them according to the drop target. The module and parent items get the item
		/// appended. Non-parent targets get it inserted just before them among their siblings. For
		/// siblings [A, B, C], dropping C on A removes C, finds A at 0 and inserts C there, giving
		/// [C, A, B].
		/// </summary>
		protected override void DragDropCondition(TreeNode dropNode, DragEventArgs e) {
			dirty = true;

			object dragItem = ((ListItem)this.dragNode.Tag).Value;
			bool dragNodeExpanded = this.dragNode.IsExpanded;
			TreeNode dragParent = this.dragNode.Parent;
			object dragParentItem = ((ListItem)dragParent.Tag).Value;
			// Removing from the old collection happens in place, and only the receiving nested
			// collection is reassigned as a copy below.
			if (dragParentItem is IRemoteModule) {
				ADXIEContextMenuCommandCollection cmds = (dragParentItem as IRemoteModule).GetContextMenu();
				dragParent.Nodes.Remove(this.dragNode);
				cmds.Remove(dragItem as ADXIECustomContextMenuCommandItem);
			}
			else if (dragParentItem is ADXIECustomContextMenuCommandItem) {
				ADXIEMenuItemCollection cmds = (dragParentItem as ADXIECustomContextMenuCommandItem).Items;
				dragParent.Nodes.Remove(this.dragNode);
				cmds.Remove(dragItem as ADXIECustomMenuItem);
			}
			else if (dragParentItem is ADXIECustomMenuItem) {
				ADXIEMenuItemCollection popup = (dragParentItem as ADXIECustomMenuItem).Items;
				dragParent.Nodes.Remove(this.dragNode);
				popup.Remove(dragItem as ADXIECustomMenuItem);
			}
			object dropItem = ((ListItem)dropNode.Tag).Value;
			if (dropItem is IRemoteModule) {
				ADXIEContextMenuCommandCollection cmds = (dropItem as IRemoteModule).GetContextMenu();
				dropNode.Nodes.Add(this.dragNode);
				cmds.Add(dragItem as ADXIECustomContextMenuCommandItem);
			}
			else if (dropItem is ADXIECustomContextMenuCommandItem) {
				ADXIECustomContextMenuCommandItem cmd = dropItem as ADXIECustomContextMenuCommandItem;
				if ((cmd as IMenuItem).IsParent) {
					ADXIEMenuItemCollection popup = cmd.Items;
					dropNode.Nodes.Add(this.dragNode);
					popup.Add(dragItem as ADXIECustomMenuItem);
					TypeDescriptor.GetProperties(dropItem)["Items"].SetValue(dropItem, popup.Copy());
					popup.Clear();
					popup.Dispose();
				}
				else {
					// A non-parent command item's node is expected to sit under the module root,
					// whose context menu receives the dragged item. If the target is not found in
					// that list, the dragged node stays detached.
					TreeNode node = dropNode.Parent;
					IRemoteModule m = ((ListItem)node.Tag).Value as IRemoteModule;
					ADXIEContextMenuCommandCollection commands = m.GetContextMenu();
					int temp = commands.IndexOf(dropItem as ADXIECustomContextMenuCommandItem);
					if (temp > -1) {
						node.Nodes.Insert(dropNode.Index, this.dragNode);
						((IList)commands).Insert(temp, dragItem);
					}
				}
			}
			else if (dropItem is ADXIECustomMenuItem) {
				ADXIECustomMenuItem popup = dropItem as ADXIECustomMenuItem;
				if (popup.IsParent) {
					ADXIEMenuItemCollection popupM = popup.Items;
					dropNode.Nodes.Add(this.dragNode);
					popupM.Add(dragItem as ADXIECustomMenuItem);
					TypeDescriptor.GetProperties(dropItem)["Items"].SetValue(dropItem, popupM.Copy());
					popupM.Clear();
					popupM.Dispose();
				}
				else {
					// The dragged item is inserted before the drop target in the target's parent's
					// Items, and that parent's Items is then reassigned as a copy and the old
					// collection disposed.
					TreeNode node = dropNode.Parent;
					object dropParentItem = ((ListItem)node.Tag).Value;
					if (dropParentItem is ADXIECustomContextMenuCommandItem) {
						ADXIEMenuItemCollection popupsM = (dropParentItem as ADXIECustomContextMenuCommandItem).Items;
						int tempM = popupsM.IndexOf(dropItem as ADXIECustomMenuItem);
						if (tempM > -1) {
							node.Nodes.Insert(dropNode.Index, this.dragNode);
							((IList)popupsM).Insert(tempM, dragItem);
							TypeDescriptor.GetProperties(dropParentItem)["Items"].SetValue(dropParentItem, popupsM.Copy());
							popupsM.Clear();
							popupsM.Dispose();
						}
					}
					else if (dropParentItem is ADXIECustomMenuItem) {
						ADXIEMenuItemCollection popupsM = (dropParentItem as ADXIECustomMenuItem).Items;
						int tempM = popupsM.IndexOf(dropItem as ADXIECustomMenuItem);
						if (tempM > -1) {
							node.Nodes.Insert(dropNode.Index, this.dragNode);
							((IList)popupsM).Insert(tempM, dragItem);
							TypeDescriptor.GetProperties(dropParentItem)["Items"].SetValue(dropParentItem, popupsM.Copy());
							popupsM.Clear();
							popupsM.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles Type Tags by creating an instance of that type. Of the string Tags, it acts only
		/// on "remove" and "style". "style" advances currentStyle, for example from 3 back to 1,
		/// and passes the matching styleContextMenu entry to styleMenu_Click.
		/// </summary>
		private void topToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
			if (e.Button.Tag is string) {
				if (Globals.CompareOBDELIXStrings((string)e.Button.Tag, "remove")) {
					this.RemoveButtonClick(e.Button, System.EventArgs.Empty);
				}
				else if (Globals.CompareOBDELIXStrings((string)e.Button.Tag, "style")) {
					currentStyle ++;
					if (currentStyle > 3) {
						currentStyle = 1;
					}
					this.styleMenu_Click(styleContextMenu.MenuItems[currentStyle - 1], System.EventArgs.Empty);
				}
			}
			else if (e.Button.Tag is Type) {
				this.CreateAndAddInstance(e.Button.Tag as Type);
			}
		}

		/// <summary>
		/// Both the style menu entries and the toolbar's style cycling call this handler, and its
		/// body is empty.
		/// </summary>
		private void styleMenu_Click(object sender, System.EventArgs e) {
		}
	}
}
