using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using ObroVik.Projects.Common;

namespace ObroVik.IE
{
	/// <summary>The commands of a module and the image lists their images come from.</summary>
	[OBDELIXToolBoxItem(typeof(ADXIECommands), new string[] { "ADXIECommands.bmp", "ADXIECommands-11.bmp" })]
	public class ADXIECommands : Component
	{
		private ADXIECommandCollection controls;

		public ADXIECommands()
		{
			// The collection is given this component as its owner. Commands in it reach
			// NormalImages and LargeImages through Collection.Owner.
			controls = new ADXIECommandCollection(this);
		}

		[DefaultValue(null)]
		public ImageList NormalImages { get; set; }

		[DefaultValue(null)]
		public ImageList LargeImages { get; set; }

		// Content serialization fills this same collection. The property has no setter, so the
		// instance never changes.
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("ObroVik.IE.Design.ADXIECommandsControlCollectionEditor, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIECommandsControlCollectionConverter, ObroVik.IE.Design")]
		public ADXIECommandCollection Controls
		{
			get { return controls; }
		}
	}

	/// <summary>
	/// Not offered in the toolbox, since a command lives inside a command collection.
	/// </summary>
	[ToolboxItem(false)]
	public abstract class ADXIECustomCommand : Component
	{
		/// <summary>
		/// DefaultValue must equal the initializer. The designer leaves a value equal to the
		/// attribute out of the generated code, so on a mismatch that value would reload as the
		/// initializer.
		/// </summary>
		[DefaultValue("")]
		public string Caption { get; set; } = string.Empty;

		/// <summary>
		/// -1 is the default, and with it the property is left out of the generated code.
		/// </summary>
		[DefaultValue(-1)]
		[Editor("ObroVik.IE.Design.ADXIENormalImageIndexEditor, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIENormalImageIndexConverter, ObroVik.IE.Design")]
		public int NormalImage { get; set; } = -1;

		[DefaultValue(-1)]
		[Editor("ObroVik.IE.Design.ADXIELargeImageIndexEditor, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIELargeImageIndexConverter, ObroVik.IE.Design")]
		public int LargeImage { get; set; } = -1;

		[DefaultValue(ADXIECommandStyle.csButton)]
		[Editor("ObroVik.IE.Design.ADXIECommandStyleEditor, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIECommandStyleConvertor, ObroVik.IE.Design")]
		public ADXIECommandStyle Style { get; set; } = ADXIECommandStyle.csButton;

		/// <summary>The collection the command is in; its Owner holds the image lists.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ADXIECommandCollection Collection { get; internal set; }
	}

	[ToolboxItem(false)]
	public class ADXIECommandButton : ADXIECustomCommand { }

	[ToolboxItem(false)]
	public class ADXIECommandDropDown : ADXIECustomCommand { }

	/// <summary>A command added to the Tools or Help menu of Internet Explorer.</summary>
	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIECommandItemDesigner, ObroVik.IE.Design")]
	public class ADXIECommandItem : Component
	{
		[DefaultValue("")]
		public string Caption { get; set; } = string.Empty;

		/// <summary>
		/// There is no initializer, so this default holds only while DontShow is the zero value of
		/// the enum.
		/// </summary>
		[DefaultValue(ADXIECommandMenuType.DontShow)]
		[TypeConverter("ObroVik.IE.Design.ADXIECommandMenuTypeConvertor, ObroVik.IE.Design")]
		public ADXIECommandMenuType MenuType { get; set; }
	}

	/// <summary>A command bar component, added to a module by name.</summary>
	[OBDELIXToolBoxItem(typeof(ADXIECommandBar), new string[] { "ADXIECommandBar.bmp", "ADXIECommandBar-11.bmp" })]
	public class ADXIECommandBar : Component { }

	/// <summary>Intercepts a keyboard shortcut.</summary>
	[Designer("ObroVik.IE.Design.IEShortcutsDesigner, ObroVik.IE.Design")]
	[OBDELIXToolBoxItem(typeof(ADXIEKeyboardShortcut), new string[] { "ADXIEKeyboardShortcut.bmp", "ADXIEKeyboardShortcut-11.bmp" })]
	public class ADXIEKeyboardShortcut : Component { }

	/// <summary>Intercepts the events of the HTML elements it is set to.</summary>
	[OBDELIXToolBoxItem(typeof(ADXIEHTMLDocEvents), new string[] { "ADXIEHTMLDocEvents.bmp", "ADXIEHTMLDocEvents-11.bmp" })]
	public class ADXIEHTMLDocEvents : Component
	{
		// Zero is the value of a new instance, so no initializer is needed.
		[DefaultValue((ADXIEHTMLSupportedEvents)0)]
		[Editor("ObroVik.IE.Design.ADXIESupportedEventsEditor, ObroVik.IE.Design", typeof(UITypeEditor))]
		[TypeConverter("ObroVik.IE.Design.ADXIEEventsSetConvertor, ObroVik.IE.Design")]
		public ADXIEHTMLSupportedEvents SupportedEvents { get; set; }
	}

	/// <summary>The advanced bars of a module.</summary>
	[Designer("ObroVik.IE.Design.ADXIEAdvancedBarsManagerComponentDesigner, ObroVik.IE.Design")]
	[OBDELIXToolBoxItem(typeof(ADXIEAdvancedBarsManager), new string[] { "ADXIEAdvancedBarsManager.bmp", "ADXIEAdvancedBarsManager-11.bmp" })]
	public class ADXIEAdvancedBarsManager : Component
	{
		// The manager creates its own collection, and Bars has no setter. Serialized bars are
		// added to this instance.
		private ADXIEAdvancedBarCollection bars = new ADXIEAdvancedBarCollection();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter("ObroVik.IE.Design.ADXIEAdvancedBarCollectionConverter, ObroVik.IE.Design")]
		public ADXIEAdvancedBarCollection Bars
		{
			get { return bars; }
		}
	}

	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIEBarItemDesigner, ObroVik.IE.Design")]
	public class ADXIEBarItem : Component
	{
		[DefaultValue("")]
		public string MenuText { get; set; } = string.Empty;
	}

	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIEToolBarItemDesigner, ObroVik.IE.Design")]
	public class ADXIEToolBarItem : Component
	{
		[DefaultValue("")]
		public string MenuText { get; set; } = string.Empty;

		/// <summary>
		/// There is no initializer, so this holds only while Default is the zero value of the enum.
		/// </summary>
		[DefaultValue(ADXIEToolBarPosition.Default)]
		[TypeConverter("ObroVik.IE.Design.ADXIEToolBarPositionConvertor, ObroVik.IE.Design")]
		public ADXIEToolBarPosition Position { get; set; }
	}

	[ToolboxItem(false)]
	[Designer("ObroVik.IE.Design.ADXIEAdvancedBarItemDesigner, ObroVik.IE.Design")]
	public class ADXIEAdvancedBarItem : Component
	{
		[DefaultValue("")]
		public string MenuText { get; set; } = string.Empty;
	}
}
