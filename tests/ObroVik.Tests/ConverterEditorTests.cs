using System;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using ObroVik.IE;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>The converters and drop-down editors the property grid finds on the ObroVik.IE components.</summary>
	[Collection("Open forms")]
	public class ConverterEditorTests
	{
		[Fact]
		public void EventsSetRoundTripsThroughTheGridAndTheCheckList()
		{
			using (var design = new DesignHost())
			{
				var events = design.Create<ADXIEHTMLDocEvents>();
				var grid = new GridContext(events, "SupportedEvents", design.Surface);
				// An empty event set shows as "Unknown".
				Assert.Equal("Unknown", grid.Text);

				grid.OnDropDown = control =>
				{
					var list = (CheckedListBox)control;
					list.SetItemChecked(list.Items.IndexOf("Body"), true);
					list.SetItemChecked(list.Items.IndexOf("InputButton"), true);
				};
				grid.Edit();
				Assert.Equal(ADXIEHTMLSupportedEvents.Body | ADXIEHTMLSupportedEvents.InputButton, events.SupportedEvents);
				// Checked names are joined by ";" without spaces.
				Assert.Equal("Body;InputButton", grid.Text);

				grid.SetText("TableCell;IFrame;UList");
				// Text names drop the "he" prefix that the enum members carry.
				Assert.Equal(ADXIEHTMLSupportedEvents.heTableCell | ADXIEHTMLSupportedEvents.heIFrame | ADXIEHTMLSupportedEvents.heUList, events.SupportedEvents);
				// Parsing ignores case and the spaces around each name.
				grid.SetText("body; inputbutton");
				Assert.Equal("Body;InputButton", grid.Text);
			}
		}

		[Fact]
		public void ImageIndexesListClampAndPaintFromTheOwnersImages()
		{
			using (var design = new DesignHost())
			{
				var commands = design.Create<ADXIECommands>();
				commands.NormalImages = ImagesOf(Color.Red, Color.Green, Color.Blue);
				var command = design.Create<ADXIECommandButton>();
				commands.Controls.Add(command);
				var grid = new GridContext(command, "NormalImage", design.Surface);

				Assert.True(grid.Converter.GetStandardValuesSupported(grid));
				// The standard values are the owner's image indexes followed by -1 for none. With
				// 3 images that gives 0, 1, 2, -1.
				Assert.Equal(new object[] { 0, 1, 2, -1 }, grid.Converter.GetStandardValues(grid).Cast<object>());
				Assert.Equal("(none)", grid.Text);
				grid.SetText("7");
				// An index past the end clamps to the last image: 7 with 3 images gives 2.
				Assert.Equal(2, command.NormalImage);
				grid.SetText("-5");
				// Any negative index becomes -1, shown as "(none)".
				Assert.Equal(-1, command.NormalImage);
				grid.SetText("1");
				Assert.Equal("1", grid.Text);

				Assert.True(grid.Editor.GetPaintValueSupported(grid));
				// The swatch is painted from the owner's ImageList, so index 1 paints the green
				// image. With -1 the middle is painted black rather than left white.
				Assert.Equal(Color.Green.ToArgb(), Paint(grid, 1).GetPixel(5, 10).ToArgb());
				Assert.Equal(Color.Black.ToArgb(), Paint(grid, -1).GetPixel(10, 10).ToArgb());

				var item = design.Create<ADXIEContextMenuCommandItem>();
				item.ImageList = ImagesOf(Color.Red, Color.Green, Color.Blue);
				var itemGrid = new GridContext(item, "ImageIndex", design.Surface);
				Assert.Equal(new object[] { 0, 1, 2, -1 }, itemGrid.Converter.GetStandardValues(itemGrid).Cast<object>());
				itemGrid.SetText("3");
				// Context menu items clamp through their own ImageList the same way: 3 with 3
				// images gives 2.
				Assert.Equal(2, item.ImageIndex);
				itemGrid.SetText("(none)");
				Assert.Equal("(none)", itemGrid.Text);
			}
		}

		[Fact]
		public void CommandStyleIsNamedListedAndPickedInTheCheckList()
		{
			using (var design = new DesignHost())
			{
				var command = design.Create<ADXIECommandDropDown>();
				var grid = new GridContext(command, "Style", design.Surface);
				Assert.Equal(new[] { "Button", "ToggleButton", "DropDown", "WholeDropDown" },
					grid.Converter.GetStandardValues(grid).Cast<object>().Select(v => grid.Converter.ConvertToString(grid, v)));
				grid.SetText("WholeDropDown");
				Assert.Equal(ADXIECommandStyle.csWholeDropDown, command.Style);
				grid.SetText("anything");
				// Text that names no style falls back to Button.
				Assert.Equal("Button", grid.Text);

				Assert.Equal(UITypeEditorEditStyle.DropDown, grid.Editor.GetEditStyle(grid));
				grid.SetText("DropDown");
				// With no drop-down handler set, Edit leaves the value unchanged.
				grid.Edit();
				Assert.Equal("DropDown", grid.Text);

				grid.SetText("Button");
				// Entry 1 of the check list is ToggleButton, matching the order of the standard
				// values.
				grid.OnDropDown = control => ((CheckedListBox)control).SetItemChecked(1, true);
				grid.Edit();
				Assert.Equal("ToggleButton", grid.Text);
			}
		}

		[Fact]
		public void MenuTypeLoadBehaviorPositionAndContextsShowAndReadTheirNames()
		{
			using (var design = new DesignHost())
			{
				var item = design.Create<ADXIECommandItem>();
				var menuType = new GridContext(item, "MenuType", design.Surface);
				// The default menu type is shown as "Don't Show", and names are read in any case.
				Assert.Equal("Don't Show", menuType.Text);
				Assert.Equal(new[] { "Don't Show", "Help", "Tools" }, menuType.Converter.GetStandardValues(menuType).Cast<object>().Select(v => menuType.Converter.ConvertToString(menuType, v)));
				menuType.SetText("tools");
				Assert.Equal(ADXIECommandMenuType.Tools, item.MenuType);

				var module = new ADXIEModule();
				var load = new GridContext(module, "LoadBehavior", design.Surface);
				Assert.Equal("Disconnected", load.Text);
				load.SetText("LoadOnDemand");
				Assert.Equal(ADXIELoadBehavior.LoadOnDemand, module.LoadBehavior);
				Assert.Equal("LoadOnDemand", load.Text);

				var toolBar = design.Create<ADXIEToolBarItem>();
				var position = new GridContext(toolBar, "Position", design.Surface);
				position.SetText("NewRow");
				Assert.Equal(ADXIEToolBarPosition.NewRow, toolBar.Position);
				position.SetText("elsewhere");
				// An unknown position falls back to Default.
				Assert.Equal("Default", position.Text);

				var menuItem = design.Create<ADXIEContextMenuPopupItem>();
				var contexts = new GridContext(menuItem, "Contexts", design.Surface);
				Assert.Equal("All Contexts", contexts.Text);
				// Unknown names such as Bogus are dropped. The text comes back in a fixed order,
				// not the order typed.
				contexts.SetText("Images; Anchor;Bogus");
				Assert.Equal(ADXIEMenuContexts.Images | ADXIEMenuContexts.Anchor, menuItem.Contexts);
				Assert.Equal("Anchor;Images", contexts.Text);
			}
		}

		[Fact]
		public void CollectionsShowTheirLabelAndCommandsOpenTheControlsEditor()
		{
			using (var design = new DesignHost())
			{
				var module = new ADXIEModule();
				var commands = design.Create<ADXIECommands>();
				var menuItem = design.Create<ADXIEMainMenuItem>();
				// Collection properties show a fixed label in parentheses, whatever they hold.
				Assert.Equal("(Items)", new GridContext(module, "ContextMenu", design.Surface).Text);
				Assert.Equal("(Bars)", new GridContext(module, "Bars", design.Surface).Text);
				Assert.Equal("(ToolBars)", new GridContext(module, "ToolBars", design.Surface).Text);
				Assert.Equal("(Commands)", new GridContext(module, "Commands", design.Surface).Text);
				Assert.Equal("(Items)", new GridContext(design.Create<ADXIEMainMenu>(), "Items", design.Surface).Text);
				Assert.Equal("(Items)", new GridContext(menuItem, "Items", design.Surface).Text);
				Assert.Equal("(Bars)", new GridContext(design.Create<ADXIEAdvancedBarsManager>(), "Bars", design.Surface).Text);

				var controls = new GridContext(commands, "Controls", design.Surface);
				Assert.Equal("(Controls)", controls.Text);
				Form shown = null;
				controls.OnDialog = form => shown = form;
				controls.Edit();
				Assert.Equal("ADXIECommands Collection Editor", shown.Text);
			}
		}

		[Fact]
		public void BrokerAppsListTheSolutionsWindowsAppsWithABrokerGuid()
		{
			string dir = TestEnv.NewTempDir();
			string guid = "{5F1E1D2C-3B4A-4C5D-8E6F-7A8B9C0D1E2F}";
			// Only Broker qualifies. NoGuid's BROKER_GUID is not a guid, and Library's output type
			// 2 is a class library. Broker's config sits in a folder, so the search has to descend
			// into folders.
			EnvDTE.Project broker = Project(dir, "Broker", 0, "Properties", "app.config", guid);
			EnvDTE.Project noGuid = Project(dir, "NoGuid", 0, null, "App.Config", "not-a-guid");
			EnvDTE.Project library = Project(dir, "Library", 2, null, "app.config", guid);
			var projects = new[] { noGuid, library, broker };
			// FakeDte.Of answers by member name and arguments. Item is 1-based, as in EnvDTE.
			var solution = FakeDte.Of<EnvDTE.Solution>((m, a) => m == "get_Projects" ? FakeDte.Of<EnvDTE.Projects>((n, b) =>
				n == "get_Count" ? (object)projects.Length : n == "Item" ? projects[(int)b[0] - 1] : null) : null);
			var dte = FakeDte.Of<EnvDTE.DTE>((m, a) => m == "get_Solution" ? solution : null);

			using (var design = new DesignHost())
			{
				// The converter reaches the DTE through the ProjectItem service of the design
				// host.
				design.Services.AddService(typeof(EnvDTE.ProjectItem), FakeDte.Of<EnvDTE.ProjectItem>((m, a) => m == "get_DTE" ? dte : null));
				var module = design.Create<ADXIEModule>();
				var grid = new GridContext(module, "BrokerApp", design.Surface);
				Assert.True(grid.Converter.GetStandardValuesSupported(grid));
				// Each entry reads "project name: broker guid".
				Assert.Equal(new object[] { "Broker: " + guid }, grid.Converter.GetStandardValues(grid).Cast<object>());
				grid.SetText("Broker: " + guid);
				Assert.Equal("Broker: " + guid, module.BrokerApp);
			}
		}

		/// <summary>A C# project of the given output type with an app.config (in a folder, if one is named) holding BROKER_GUID.</summary>
		static EnvDTE.Project Project(string dir, string name, int outputType, string folder, string configName, string brokerGuid)
		{
			string config = System.IO.Path.Combine(dir, name + ".config");
			// The guid is padded with spaces, so the converter must trim it before checking it.
			System.IO.File.WriteAllText(config, "<configuration><appSettings><add key=\"OTHER\" value=\"1\"/><add key=\"BROKER_GUID\" value=\" " + brokerGuid + " \"/></appSettings></configuration>");
			EnvDTE.Project project = null;
			// The closure reads project when it is called, so ContainingProject gives the project
			// assigned below.
			var item = FakeDte.Of<EnvDTE.ProjectItem>((m, a) => m == "get_Name" ? configName : m == "get_FileNames" ? config : m == "get_ContainingProject" ? (object)project : null);
			var inner = Items(item);
			var items = folder == null ? inner : Items(FakeDte.Of<EnvDTE.ProjectItem>((m, a) => m == "get_Name" ? folder : m == "get_ProjectItems" ? (object)inner : null));
			var property = FakeDte.Of<EnvDTE.Property>((m, a) => m == "get_Value" ? (object)outputType : null);
			var properties = FakeDte.Of<EnvDTE.Properties>((m, a) => m == "Item" && (string)a[0] == "OutputType" ? property : null);
			project = FakeDte.Of<EnvDTE.Project>((m, a) =>
				m == "get_Name" ? name : m == "get_Kind" ? "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" : m == "get_Object" ? new object() :
				m == "get_Properties" ? properties : m == "get_ProjectItems" ? (object)items : null);
			return project;
		}

		static EnvDTE.ProjectItems Items(params EnvDTE.ProjectItem[] items)
		{
			return FakeDte.Of<EnvDTE.ProjectItems>((m, a) => m == "get_Count" ? (object)items.Length : m == "Item" ? items[(int)a[0] - 1] : null);
		}

		static ImageList ImagesOf(params Color[] colors)
		{
			var images = new ImageList();
			foreach (Color color in colors)
			{
				// Each image is a solid 16x16 square of one colour.
				var bitmap = new Bitmap(16, 16);
				using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(color);
				images.Images.Add(bitmap);
			}
			return images;
		}

		static Bitmap Paint(GridContext grid, int index)
		{
			// A white 20x20 canvas, so any unpainted area stays white.
			var bitmap = new Bitmap(20, 20);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
				grid.Editor.PaintValue(new PaintValueEventArgs(grid, index, g, new Rectangle(0, 0, 20, 20)));
			}
			return bitmap;
		}
	}
}
