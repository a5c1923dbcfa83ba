using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;

namespace ObroVik.IE
{
	/// <summary>The add-on module (Browser Helper Object): the root component of its designer.</summary>
	[Designer("ObroVik.IE.Design.IEModuleDesigner, ObroVik.IE.Design", typeof(IRootDesigner))]
	public class ADXIEModule : Component, IRemoteModule
	{
		/// <summary>
		/// Each module owns these collections from construction.
		/// </summary>
		private ADXIEContextMenuCommandCollection contextMenu = new ADXIEContextMenuCommandCollection();
		private ADXIEBarCollection bars = new ADXIEBarCollection();
		private ADXIEToolBarCollection toolBars = new ADXIEToolBarCollection();
		/// <summary>
		/// The owner is null, unlike the collection of ADXIECommands, which passes itself. So Owner
		/// gives these commands no image lists.
		/// </summary>
		private ADXIECommandCollection commands = new ADXIECommandCollection(null);

		/// <summary>
		/// Only the context menu is settable. Bars, ToolBars and Commands have no setter and are
		/// filled in place.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.IE.Design.ADXIEContextMenuCollectionEditor, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIEContextMenuCommandCollectionConverter, ObroVik.IE.Design")]
		public ADXIEContextMenuCommandCollection ContextMenu
		{
			get { return contextMenu; }
			set { contextMenu = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter("ObroVik.IE.Design.ADXIEBarCollectionConverter, ObroVik.IE.Design")]
		public ADXIEBarCollection Bars
		{
			get { return bars; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter("ObroVik.IE.Design.ADXIEToolBarCollectionConverter, ObroVik.IE.Design")]
		public ADXIEToolBarCollection ToolBars
		{
			get { return toolBars; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.IE.Design.ADXIECommandsCollectionEditor2, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIECommandCollectionConverter, ObroVik.IE.Design")]
		public ADXIECommandCollection Commands
		{
			get { return commands; }
		}

		/// <summary>
		/// There is no initializer, so this holds only while Disconnected is the zero value of the
		/// enum.
		/// </summary>
		[DefaultValue(ADXIELoadBehavior.Disconnected)]
		[TypeConverter("ObroVik.IE.Design.ADXIELoadBehaviorConvertor, ObroVik.IE.Design")]
		public ADXIELoadBehavior LoadBehavior { get; set; }

		/// <summary>The broker application, "Project: GUID", picked from the solution's projects.</summary>
		[DefaultValue("")]
		[TypeConverter("ObroVik.IE.Design.BrokerAppsConverter, ObroVik.IE.Design")]
		public string BrokerApp { get; set; } = string.Empty;

		/// <summary>
		/// IRemoteModule gives designers the site and context menu of all three module kinds,
		/// whether Component or UserControl.
		/// </summary>
		ISite IRemoteModule.GetSite()
		{
			return Site;
		}

		ADXIEContextMenuCommandCollection IRemoteModule.GetContextMenu()
		{
			return contextMenu;
		}
	}

	/// <summary>The module of an explorer bar; a UserControl, so its context menu is IEContextMenu.</summary>
	[Designer("ObroVik.IE.Design.IEBarModuleDesigner, ObroVik.IE.Design", typeof(IRootDesigner))]
	public class ADXIEBarModule : UserControl, IRemoteModule
	{
		private ADXIEContextMenuCommandCollection contextMenu = new ADXIEContextMenuCommandCollection();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.IE.Design.ADXIEContextMenuCollectionEditor, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIEContextMenuCommandCollectionConverter, ObroVik.IE.Design")]
		public ADXIEContextMenuCommandCollection IEContextMenu
		{
			get { return contextMenu; }
			set { contextMenu = value; }
		}

		ISite IRemoteModule.GetSite()
		{
			return Site;
		}

		ADXIEContextMenuCommandCollection IRemoteModule.GetContextMenu()
		{
			return contextMenu;
		}
	}

	/// <summary>The module of a toolbar; a UserControl, so its context menu is IEContextMenu.</summary>
	[Designer("ObroVik.IE.Design.IEToolBarModuleDesigner, ObroVik.IE.Design", typeof(IRootDesigner))]
	public class ADXIEToolbarModule : UserControl, IRemoteModule
	{
		private ADXIEContextMenuCommandCollection contextMenu = new ADXIEContextMenuCommandCollection();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.IE.Design.ADXIEContextMenuCollectionEditor, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIEContextMenuCommandCollectionConverter, ObroVik.IE.Design")]
		public ADXIEContextMenuCommandCollection IEContextMenu
		{
			get { return contextMenu; }
			set { contextMenu = value; }
		}

		ISite IRemoteModule.GetSite()
		{
			return Site;
		}

		ADXIEContextMenuCommandCollection IRemoteModule.GetContextMenu()
		{
			return contextMenu;
		}
	}

	[Designer("ObroVik.IE.Design.IEBarDesigner, ObroVik.IE.Design", typeof(IRootDesigner))]
	public class ADXIEBar : UserControl { }

	[Designer("ObroVik.IE.Design.IEToolBarDesigner, ObroVik.IE.Design", typeof(IRootDesigner))]
	public class ADXIEToolbar : UserControl { }

	[Designer("ObroVik.IE.Design.IEAdvancedBarDesigner, ObroVik.IE.Design", typeof(IRootDesigner))]
	public class ADXIEAdvancedBar : UserControl { }
}
