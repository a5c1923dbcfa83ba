using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.Design;
using ObroVik.IE;
using ObroVik.IE.Design;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The root designers, opened by the Visual Studio stand-in's design command on a
	/// DesignSurface, with their verbs run from the designer's menu as a user runs them.
	/// (The ADXIEModule designer derives from ComponentDocumentDesigner, which Mono does not implement.)
	/// </summary>
	[Collection("Open forms")]
	public class RootDesignerTests
	{
		public RootDesignerTests()
		{
			TestEnv.ForgetIdeServices();
		}

		[Fact]
		public void BarModuleVerbsAddComponentsRefuseASecondMainMenuAndEditTheContextMenu()
		{
			string sln = TestEnv.MakeSolution(TestEnv.NewTempDir(), "Demo");
			string[] added = null;
			string message = null;
			int mainMenus = 0;
			string editorTitle = null;
			new UiRobot()
				.OnTitle("ADXIEBarModule [Design]", window =>
				{
					Verb(window, "Add Main Menu");
					Verb(window, "Add Keyboard Shortcut");
					Verb(window, "Add HTML Events");
					added = Components(window).Select(c => c.GetType().Name + ":" + c.Site.Name).ToArray();
					Verb(window, "Add Main Menu");
				})
				.OnTitle("Microsoft Visual Studio", box =>
				{
					message = string.Join("|", UiRobot.All<Label>(box).Select(l => l.Text));
					UiRobot.Click(box, "OK");
				})
				.OnTitle("ADXIEBarModule [Design]", window =>
				{
					mainMenus = Components(window).OfType<ADXIEMainMenu>().Count();
					Verb(window, "Edit Context Menu Items");
				})
				.On<ADXIEContextMenuEditorForm>(editor =>
				{
					editorTitle = editor.Text;
					UiRobot.Click(editor, "Cancel");
				})
				.OnTitle("ADXIEBarModule [Design]", window => window.Close())
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "design", "ADXIEBarModule")));

			Assert.Equal(new[] { "ADXIEBarModule:adxieBarModule1", "ADXIEMainMenu:adxieMainMenu1",
				"ADXIEKeyboardShortcut:adxieKeyboardShortcut1", "ADXIEHTMLDocEvents:adxiehtmlDocEvents1" }, added);
			Assert.Equal("This components is already added.", message);
			Assert.Equal(1, mainMenus);
			Assert.Equal("ADXIEBarModule Context Menu Collection", editorTitle);
		}

		[Fact]
		public void ToolbarDesignerShowsTheToolbarAndItsAboutBox()
		{
			string sln = TestEnv.MakeSolution(TestEnv.NewTempDir(), "Demo");
			bool shown = false;
			string status = null;
			new UiRobot()
				.OnTitle("ADXIEToolbar [Design]", window =>
				{
					shown = UiRobot.All<ADXIEToolbar>(window).Count() == 1;
					Verb(window, "About...");
				})
				.On<About>(about =>
				{
					status = string.Join("|", UiRobot.All<Label>(about).Select(l => l.Text));
					UiRobot.Click(about, "OK");
				})
				.OnTitle("ADXIEToolbar [Design]", window => window.Close())
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("open", sln, "design", "ADXIEToolbar")));

			Assert.True(shown);
			Assert.Contains("Status: Registered", status);
		}

		/// <summary>
		/// The design window holds the visual designer, whose pane lists an added main menu; the
		/// Properties window shows the component picked in the tree with the converter and editor its
		/// attributes name.
		/// </summary>
		[Fact]
		public void DesignWindowShowsTheVisualDesignerItsPaneAndTheSelectedComponentsProperties()
		{
			bool surface = false;
			DesignerPaneManager pane = null;
			string parent = null;
			object shown = null;
			ADXIEMainMenu menu = null;
			GridItem items = null;
			new UiRobot()
				.OnTitle("ADXIEBarModule [Design]", window =>
				{
					surface = UiRobot.All<DesignerSurface>(window).Count() == 1;
					Verb(window, "Add Main Menu");
					pane = UiRobot.All<DesignerPaneManager>(window).Single();
					if (pane.CurrentState != DesignerPaneManager.DPState.Opened)
						pane.ToggleState();
				})
				.OnTitle("ADXIEBarModule [Design]", window =>
				{
					menu = Components(window).OfType<ADXIEMainMenu>().Single();
					var node = VisualDesignerTests.NodeOf(pane.Pane, menu.Site.Name);
					parent = node.Parent.TreeNode.Text;
					// The user picks the menu in the pane's tree; the Properties window follows.
					pane.Pane.Tree.SelectedNode = node;
					PropertyGrid grid = UiRobot.All<PropertyGrid>(window).Single();
					shown = grid.SelectedObject;
					GridItem item = grid.SelectedGridItem;
					while (item.Parent != null) item = item.Parent;
					items = Flatten(item).First(i => i.Label == "Items");
					window.Close();
				})
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("design", "ADXIEBarModule")));

			Assert.True(surface);
			Assert.Equal("adxieBarModule1", parent);
			Assert.Same(menu, shown);
			Assert.Equal("(Items)", items.PropertyDescriptor.Converter.ConvertToString(items.Value));
			Assert.IsType<ADXIEMainMenuCollectionEditor>(items.PropertyDescriptor.GetEditor(typeof(System.Drawing.Design.UITypeEditor)));
		}

		/// <summary>The help panel starts as its button says, the first Help Panel verb toggles it, and the layout saved on close shows it again.</summary>
		[Fact]
		public void HelpPanelStartsAsItsButtonSaysAndTheSavedLayoutBringsItBack()
		{
			Form first = null;
			bool startsAsButton = false;
			bool[] shown = new bool[3];
			new UiRobot()
				.OnTitle("ADXIEBar [Design]", window =>
				{
					first = window;
					Panel panel = UiRobot.All<BottomLayout>(window).Single().HelpPanel;
					startsAsButton = panel.Visible == UiRobot.All<DesignerSurface>(window).Single().IsHelpPanelVisible;
					shown[0] = panel.Visible;
					Verb(window, "Help Panel");
					shown[1] = panel.Visible;
					window.Close();
				})
				.On<Form>(window =>
				{
					shown[2] = UiRobot.All<BottomLayout>(window).Single().HelpPanel.Visible;
					window.Close();
				}, window => window != first && window.Text == "ADXIEBar [Design]")
				.Run(() =>
				{
					Assert.Equal(0, TestEnv.RunVisualStudio("design", "ADXIEBar"));
					Assert.Equal(0, TestEnv.RunVisualStudio("design", "ADXIEBar"));
				});

			Assert.True(startsAsButton);
			Assert.NotEqual(shown[0], shown[1]);
			Assert.Equal(shown[1], shown[2]);
		}

		/// <summary>
		/// A double click on the module in the pane binds its default event through the IDE's event
		/// binding service, which shows the handler; the designer's transaction is closed, so the window
		/// closes normally.
		/// </summary>
		[Fact]
		public void DoubleClickInThePaneBindsTheDefaultEventAndShowsItsHandler()
		{
			var output = new System.IO.StringWriter();
			var console = System.Console.Out;
			bool inTransaction = true;
			System.Console.SetOut(output);
			try
			{
				new UiRobot()
					.OnTitle("ADXIEBarModule [Design]", window =>
					{
						var pane = UiRobot.All<DesignerPaneManager>(window).Single().Pane;
						var node = VisualDesignerTests.NodeOf(pane, "adxieBarModule1");
						pane.Tree.SelectedNode = node;
						typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
							.Invoke(pane.Tree.InnerTree, new object[] { new TreeNodeMouseClickEventArgs(node.TreeNode, MouseButtons.Left, 2, 0, 0) });
					})
					.On<Form>(window =>
					{
						inTransaction = ((IDesignerHost)Components(window)[0].Site.GetService(typeof(IDesignerHost))).InTransaction;
						window.Close();
					}, window => window.Text == "ADXIEBarModule [Design]" && output.ToString().Contains("Show code"))
					.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("design", "ADXIEBarModule")));
			}
			finally
			{
				System.Console.SetOut(console);
			}

			Assert.Contains("Show code: adxieBarModule1_Load", output.ToString());
			Assert.False(inTransaction);
		}

		/// <summary>The Designer menu offers the selected component's verbs with the root's, as the IDE's menu command service does.</summary>
		[Fact]
		public void DesignerMenuOffersTheSelectedComponentsVerbsWithTheRoots()
		{
			string[] verbs = null;
			string editorTitle = null;
			new UiRobot()
				.OnTitle("ADXIEBarModule [Design]", window =>
				{
					// The new main menu is the selected component.
					Verb(window, "Add Main Menu");
					ToolStripMenuItem menu = (ToolStripMenuItem)window.MainMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Designer");
					menu.ShowDropDown();
					verbs = menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
					menu.HideDropDown();
					Verb(window, "Edit Items");
				})
				.On<ADXIECustomTreeViewCollectionEditor.ADXIECustomCollectionForm>(editor =>
				{
					editorTitle = editor.Text;
					UiRobot.Click(editor, "Cancel");
				})
				.OnTitle("ADXIEBarModule [Design]", window => window.Close())
				.Run(() => Assert.Equal(0, TestEnv.RunVisualStudio("design", "ADXIEBarModule")));

			Assert.Equal(new[] { "Edit Items", "Add Main Menu", "Add Keyboard Shortcut", "Add HTML Events", "Edit Context Menu Items", "Help Panel", "About..." }, verbs);
			Assert.Equal("ADXIEMainMenu Items Collection", editorTitle);
		}

		static System.Collections.Generic.IEnumerable<GridItem> Flatten(GridItem item)
		{
			return new[] { item }.Concat(item.GridItems.Cast<GridItem>().SelectMany(Flatten));
		}

		/// <summary>Runs a verb from the design window's Designer menu.</summary>
		static void Verb(Form window, string text)
		{
			ToolStripMenuItem menu = (ToolStripMenuItem)window.MainMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Designer");
			menu.ShowDropDown();
			ToolStripItem verb = menu.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == text);
			menu.HideDropDown();
			verb.PerformClick();
		}

		static IComponent[] Components(Form window)
		{
			Control root = UiRobot.All<Control>(window).First(c => c.Site != null);
			return root.Site.Container.Components.Cast<IComponent>().ToArray();
		}
	}
}
