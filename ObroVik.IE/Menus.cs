using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using ObroVik.Projects.Common;

namespace ObroVik.IE
{
	/// <summary>Items added to the main menu of Internet Explorer.</summary>
	[Designer("ObroVik.IE.Design.ADXIEMainMenuComponentDesigner, ObroVik.IE.Design")]
	[OBDELIXToolBoxItem(typeof(ADXIEMainMenu), new string[] { "ADXIEMainMenu.bmp", "ADXIEMainMenu-11.bmp" })]
	public class ADXIEMainMenu : Component
	{
		// Items has no setter here, unlike ADXIEMainMenuItem.Items. Content serialization adds to
		// this instance.
		private ADXIEMainMenuItemCollection items = new ADXIEMainMenuItemCollection();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.IE.Design.ADXIEMainMenuCollectionEditor, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIEMainMenuItemCollectionConverter, ObroVik.IE.Design")]
		public ADXIEMainMenuItemCollection Items
		{
			get { return items; }
		}
	}

	[Designer("ObroVik.IE.Design.ADXIEMainMenuItemComponentDesigner, ObroVik.IE.Design")]
	public class ADXIEMainMenuItem : Component
	{
		private ADXIEMenuItemCollection items = new ADXIEMenuItemCollection();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter("ObroVik.IE.Design.ADXIEMenuItemsCollectionConverter, ObroVik.IE.Design")]
		public ADXIEMenuItemCollection Items
		{
			get { return items; }
			// Settable, so a whole collection can replace the one created with the item.
			set { items = value; }
		}
	}

	/// <summary>An item of a popup menu (main menu or context menu).</summary>
	[ToolboxItem(false)]
	public abstract class ADXIECustomMenuItem : Component
	{
		private ADXIEMenuItemCollection items = new ADXIEMenuItemCollection();

		[DefaultValue("")]
		public string Caption { get; set; } = string.Empty;

		/// <summary>
		/// Among the items here, only ADXIEPopupMenuItem answers true.
		/// </summary>
		[Browsable(false)]
		public virtual bool IsParent
		{
			get { return false; }
		}

		/// <summary>
		/// Hidden and not serialized, so plain and separator items save no sub-items.
		/// ADXIEPopupMenuItem overrides this to show and write them.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[TypeConverter("ObroVik.IE.Design.ADXIEMenuItemsCollectionConverter, ObroVik.IE.Design")]
		public virtual ADXIEMenuItemCollection Items
		{
			get { return items; }
			set { items = value; }
		}
	}

	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIEMenuItemDesigner, ObroVik.IE.Design")]
	public class ADXIEMenuItem : ADXIECustomMenuItem { }

	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIEPopupMenuItemDesigner, ObroVik.IE.Design")]
	public class ADXIEPopupMenuItem : ADXIECustomMenuItem
	{
		public override bool IsParent
		{
			get { return true; }
		}

		/// <summary>
		/// The attributes of the override take the place of the base ones, so only popups show and
		/// serialize their sub-items.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter("ObroVik.IE.Design.ADXIEMenuItemsCollectionConverter, ObroVik.IE.Design")]
		public override ADXIEMenuItemCollection Items
		{
			get { return base.Items; }
			set { base.Items = value; }
		}
	}

	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIESeparatorMenuItemDesigner, ObroVik.IE.Design")]
	public class ADXIESeparatorMenuItem : ADXIECustomMenuItem { }

	/// <summary>An item of a module's context menu; its sub-items are menu items.</summary>
	[ToolboxItem(false)]
	public abstract class ADXIECustomContextMenuCommandItem : Component, IMenuItem
	{
		private ADXIEMenuItemCollection items = new ADXIEMenuItemCollection();

		[DefaultValue("")]
		public string Caption { get; set; } = string.Empty;

		[DefaultValue(null)]
		public ImageList ImageList { get; set; }

		[DefaultValue(-1)]
		[TypeConverter("ObroVik.IE.Design.AdvancedImageIndexConverter, ObroVik.IE.Design")]
		public int ImageIndex { get; set; } = -1;

		[DefaultValue((ADXIEMenuContexts)0)]
		[TypeConverter("ObroVik.IE.Design.ADXIEContextsConvertor, ObroVik.IE.Design")]
		public ADXIEMenuContexts Contexts { get; set; }

		/// <summary>
		/// Unlike ADXIECustomMenuItem.Items, this is serialized for every kind of context menu
		/// item, separators included.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter("ObroVik.IE.Design.ADXIEMenuItemsCollectionConverter, ObroVik.IE.Design")]
		public ADXIEMenuItemCollection Items
		{
			get { return items; }
			set { items = value; }
		}

		/// <summary>
		/// IMenuItem.IsParent is implemented explicitly and reads this, so a subclass overrides
		/// this member, not the interface one.
		/// </summary>
		protected virtual bool IsParent
		{
			get { return false; }
		}

		string IMenuItem.Text
		{
			// The text shown for the item is its Caption.
			get { return Caption; }
		}

		bool IMenuItem.IsParent
		{
			get { return IsParent; }
		}
	}

	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIEContextMenuCommandItemDesigner, ObroVik.IE.Design")]
	public class ADXIEContextMenuCommandItem : ADXIECustomContextMenuCommandItem { }

	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIEContextMenuPopupItemDesigner, ObroVik.IE.Design")]
	public class ADXIEContextMenuPopupItem : ADXIECustomContextMenuCommandItem
	{
		protected override bool IsParent
		{
			get { return true; }
		}
	}

	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIEContextMenuSeparatorItemDesigner, ObroVik.IE.Design")]
	public class ADXIEContextMenuSeparatorItem : ADXIECustomContextMenuCommandItem { }

	/// <summary>A context menu component, added to a module by name.</summary>
	[OBDELIXToolBoxItem(typeof(ADXIEContextMenu), new string[] { "ADXIEContextMenu.bmp", "ADXIEContextMenu-11.bmp" })]
	public class ADXIEContextMenu : Component { }
}
