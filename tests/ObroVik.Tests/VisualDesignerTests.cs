using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ObroVik.Design;
using ObroVik.Design.Controls;
using ObroVik.IE;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The embedded visual designer on a DesignSurface, as a root designer builds it from the OLE
	/// service provider the IDE hands it: the toolbar, the bottom pane's tree and the saved layout.
	/// </summary>
	public class VisualDesignerTests : IDisposable
	{
		const string SettingsKey = @"SOFTWARE\ObroVik\User Settings\ObroVik for Internet Explorer and .NET\";
		DesignSurface surface;
		Form form;

		public VisualDesignerTests()
		{
			TestEnv.ForgetIdeServices();
			ClearLayout();
		}

		public void Dispose()
		{
			Close();
			ClearLayout();
		}

		static void ClearLayout()
		{
			using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SettingsKey))
			{
				key.DeleteValue("TestModule", false);
				key.DeleteValue("TestModulePane", false);
			}
		}

		/// <summary>
		/// Loads a module root whose designer builds the visual designer in a designer host as the IDE
		/// gives one, with the OLE service provider; the view in a shown window.
		/// </summary>
		VisualDesigner Open()
		{
			var services = new ServiceContainer();
			services.AddService(typeof(INameCreationService), new DesignHost.NameCreationService());
			services.AddService(typeof(IOleServiceProvider), new OleHost());
			services.AddService(typeof(ITypeResolutionService), new Types());
			surface = new DesignSurface(services);
			surface.BeginLoad(typeof(TestModule));
			Assert.Empty(surface.LoadErrors);
			// The IDE's window is up before the designer's view goes into it.
			form = new Form { Size = new Size(800, 600) };
			form.Show();
			var view = (Control)surface.View;
			view.Dock = DockStyle.Fill;
			form.Controls.Add(view);
			Pump(() => false, 200);
			return ((TestModuleDesigner)Host.GetDesigner(Host.RootComponent)).VisualDesigner;
		}

		void Close()
		{
			if (surface == null) return;
			surface.Dispose();
			if (form != null) form.Dispose();
			form = null;
			surface = null;
		}

		IDesignerHost Host
		{
			get { return (IDesignerHost)surface.GetService(typeof(IDesignerHost)); }
		}

		static void Pump(Func<bool> until, int ms = 3000)
		{
			var end = DateTime.Now.AddMilliseconds(ms);
			while (!until() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		internal static TreeViewNode NodeOf(DesignerPaneBase pane, string text)
		{
			foreach (ControlInfo info in pane.DesignerPane.ControlList.Values)
				if (info.Node.Text == text) return pane.Tree.FindNode(pane.TreeModel.GetPath(info.Node));
			return null;
		}

		static string ParentText(TreeViewNode node)
		{
			return node.Parent == null ? null : node.Parent.TreeNode.Text;
		}

		[Fact]
		public void ToolbarCommandReachesTheRootDesignerAndThePaneShowsTheNewComponent()
		{
			var designer = Open();
			var designerSurface = (DesignerSurface)designer.View;
			var toolbar = designerSurface.Controls.OfType<ToolStrip>().First(s => !(s is MenuStrip));
			// A click on the first button (add main menu), as the strip reports it.
			typeof(ToolStrip).GetMethod("OnItemClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(toolbar, new object[] { new ToolStripItemClickedEventArgs(toolbar.Items[0]) });

			Assert.Equal(new[] { "ADXIEMainMenu" }, ((TestModuleDesigner)designer.RootDesigner).Commands.ToArray());
			var menu = Host.Container.Components.OfType<ADXIEMainMenu>().Single();
			var node = NodeOf(designer.PaneManager.Pane, menu.Site.Name);
			Assert.NotNull(node);
			Assert.Equal("testModule1", ParentText(node));
		}

		[Fact]
		public void ThePaneTreeFollowsAddedAndDeletedComponentsAndDeletesItsSelection()
		{
			var designer = Open();
			var pane = designer.PaneManager.Pane;
			var first = (IComponent)Host.CreateComponent(typeof(ADXIEKeyboardShortcut));
			var second = (IComponent)Host.CreateComponent(typeof(ADXIEKeyboardShortcut));
			Assert.NotNull(NodeOf(pane, first.Site.Name));
			Assert.NotNull(NodeOf(pane, "adxieKeyboardShortcut2"));

			Host.DestroyComponent(first);
			Assert.Null(NodeOf(pane, "adxieKeyboardShortcut1"));

			// Delete in the opened pane: the selected node's component leaves the document.
			designer.PaneManager.ToggleState();
			Pump(() => pane.Tree.Visible && pane.Tree.IsHandleCreated);
			pane.Tree.SelectedNode = NodeOf(pane, "adxieKeyboardShortcut2");
			Assert.Same(second, ((ISelectionService)surface.GetService(typeof(ISelectionService))).PrimarySelection);
			pane.ProcessToolClick("Delete");
			Pump(() => Host.Container.Components.Count == 1);
			Assert.Null(second.Site);
			Assert.Null(NodeOf(pane, "adxieKeyboardShortcut2"));
		}

		[Fact]
		public void MovingAnItemRightPutsItIntoThePopupAboveItAndAddPutsANewOneThere()
		{
			var designer = Open();
			var pane = designer.PaneManager.Pane;
			var changes = (IComponentChangeService)surface.GetService(typeof(IComponentChangeService));
			var menu = (ADXIEMainMenu)Host.CreateComponent(typeof(ADXIEMainMenu));
			var item = (ADXIEMainMenuItem)Host.CreateComponent(typeof(ADXIEMainMenuItem));
			var popup = (ADXIEPopupMenuItem)Host.CreateComponent(typeof(ADXIEPopupMenuItem));
			var leaf = (ADXIEMenuItem)Host.CreateComponent(typeof(ADXIEMenuItem));
			menu.Items.Add(item);
			changes.OnComponentChanged(menu, TypeDescriptor.GetProperties(menu)["Items"], null, null);
			item.Items.Add(popup);
			item.Items.Add(leaf);
			changes.OnComponentChanged(item, TypeDescriptor.GetProperties(item)["Items"], null, null);
			Assert.Equal(item.Site.Name, ParentText(NodeOf(pane, leaf.Site.Name)));

			pane.Tree.SelectedNode = NodeOf(pane, leaf.Site.Name);
			pane.ProcessToolClick("Move Right");
			Pump(() => popup.Items.Count == 1);

			Assert.Same(leaf, popup.Items[0]);
			Assert.Equal(1, item.Items.Count);
			Assert.Equal(popup.Site.Name, ParentText(NodeOf(pane, leaf.Site.Name)));

			// Add on the popup offers the menu item types and puts the new item into it; its designer
			// names it after its site.
			pane.Tree.SelectedNode = NodeOf(pane, popup.Site.Name);
			var addable = ((ComponentTreePane)pane).GetAddableTypes();
			Assert.Equal(new[] { "ADXIEMenuItem", "ADXIEPopupMenuItem", "ADXIESeparatorMenuItem" }, addable.ToArray());
			pane.ProcessToolClick("ADXIEMenuItem");
			Pump(() => popup.Items.Count == 2);
			var added = Assert.IsType<ADXIEMenuItem>(popup.Items[1]);
			Assert.Equal(popup.Site.Name, ParentText(NodeOf(pane, added.Site.Name)));
			Assert.Same(NodeOf(pane, added.Site.Name), pane.Tree.SelectedNode);
			Assert.Equal(added.Site.Name, added.Caption);
		}

		[Fact]
		public void KeysAndRightClickActOnTheItemTheyReach()
		{
			var designer = Open();
			var pane = designer.PaneManager.Pane;
			var selection = (ISelectionService)surface.GetService(typeof(ISelectionService));
			var menu = (ADXIEMainMenu)Host.CreateComponent(typeof(ADXIEMainMenu));
			var first = (ADXIEMainMenuItem)Host.CreateComponent(typeof(ADXIEMainMenuItem));
			var second = (ADXIEMainMenuItem)Host.CreateComponent(typeof(ADXIEMainMenuItem));
			menu.Items.Add(first);
			menu.Items.Add(second);
			((IComponentChangeService)surface.GetService(typeof(IComponentChangeService))).OnComponentChanged(menu, TypeDescriptor.GetProperties(menu)["Items"], null, null);

			// A key reaches the opened pane's tree as Mono's TreeView gets it: the preview, then the
			// tree's own handling. Down selects the next item, Ctrl+Up moves the selected one up.
			designer.PaneManager.ToggleState();
			Pump(() => pane.Tree.Visible && pane.Tree.IsHandleCreated);
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			Action<Keys> press = keys =>
			{
				typeof(Control).GetMethod("OnPreviewKeyDown", flags).Invoke(pane.Tree.InnerTree, new object[] { new PreviewKeyDownEventArgs(keys) });
				typeof(TreeView).GetMethod("OnKeyDown", flags).Invoke(pane.Tree.InnerTree, new object[] { new KeyEventArgs(keys) });
			};
			pane.Tree.SelectedNode = NodeOf(pane, menu.Site.Name);
			press(Keys.Down);
			Assert.Same(first, selection.PrimarySelection);
			press(Keys.Down);
			press(Keys.Control | Keys.Up);
			Pump(() => menu.Items[0] == second);
			Assert.Equal(new[] { second, first }, menu.Items.Cast<object>());
			Assert.Same(second, selection.PrimarySelection);

			// A right click selects the item under the mouse before the context menu asks what it can add.
			Rectangle bounds = NodeOf(pane, menu.Site.Name).TreeNode.Bounds;
			typeof(Control).GetMethod("OnMouseDown", flags).Invoke(pane.Tree.InnerTree, new object[] { new MouseEventArgs(MouseButtons.Right, 1, bounds.X + 2, bounds.Y + bounds.Height / 2, 0) });
			Assert.Same(menu, selection.PrimarySelection);
		}

		[Fact]
		public void TheSavedLayoutIsRestoredOnTheNextOpen()
		{
			var designer = Open();
			Assert.Equal(DesignerPaneManager.DPState.Closed, designer.PaneManager.CurrentState);
			// The header opens the pane; the surface sizes the bottom area and saves the layout.
			designer.PaneManager.ToggleState();
			Pump(() => ((string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SettingsKey).GetValue("TestModule", "")).Split(',')[4] == "0");
			designer.IsHelpPanelVisible = true;
			Close();
			var saved = (string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SettingsKey).GetValue("TestModule");
			Assert.EndsWith(",0,0,1", saved);

			designer = Open();
			Assert.True(designer.IsHelpPanelVisible);
			Assert.Equal(DesignerPaneManager.DPState.Opened, designer.PaneManager.CurrentState);
			Assert.True(designer.PaneManager.Height > designer.PaneManager.HeaderPanel.Height);
		}

		/// <summary>
		/// A module root as the IDE loads one: its root designer builds the visual designer around its
		/// own view (a plain panel here) as the module designers do, and executes the toolbar's
		/// commands (VerbCommandExecute, reached by reflection) by adding the named component.
		/// </summary>
		[Designer(typeof(TestModuleDesigner), typeof(IRootDesigner))]
		public class TestModule : Component { }

		public class TestModuleDesigner : ComponentDesigner, IRootDesigner
		{
			public VisualDesigner VisualDesigner;
			public readonly System.Collections.Generic.List<string> Commands = new System.Collections.Generic.List<string>();
			readonly Panel view = new Panel();

			public override void Initialize(IComponent component)
			{
				base.Initialize(component);
				VisualDesigner = new VisualDesigner((IOleServiceProvider)GetService(typeof(IOleServiceProvider)));
				VisualDesigner.Initialize(this, view, (IDesignerHost)GetService(typeof(IDesignerHost)), "TestModule", false, true);
			}

			public void VerbCommandExecute(string command)
			{
				Commands.Add(command);
				var host = (IDesignerHost)GetService(typeof(IDesignerHost));
				host.CreateComponent(host.GetType("ObroVik.IE." + command));
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && VisualDesigner != null) VisualDesigner.Dispose();
				base.Dispose(disposing);
			}

			ViewTechnology[] IRootDesigner.SupportedTechnologies { get { return new[] { ViewTechnology.Default }; } }
			object IRootDesigner.GetView(ViewTechnology technology) { return VisualDesigner.View; }
		}

		/// <summary>The IDE's OLE service provider, answering IUIService with the styles the surface reads.</summary>
		class OleHost : IOleServiceProvider, IServiceProvider
		{
			readonly UIService ui = new UIService();
			public object GetService(Type serviceType) { return serviceType == typeof(IUIService) ? ui : null; }
			public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject) { ppvObject = IntPtr.Zero; return unchecked((int)0x80004002); }
		}

		class UIService : IUIService
		{
			readonly Hashtable styles = new Hashtable
			{
				{ "VsColorToolWindowBorder", SystemColors.ControlDark },
				{ "VsToolWindowRenderer", new ToolStripProfessionalRenderer() },
				{ "VsColorPanelHyperLink", SystemColors.HotTrack },
				{ "VsColorPanelHyperLinkPressed", SystemColors.Highlight },
			};
			public IDictionary Styles { get { return styles; } }
			public DialogResult ShowDialog(Form form) { return DialogResult.Cancel; }
			public bool CanShowComponentEditor(object component) { return false; }
			public IWin32Window GetDialogOwnerWindow() { return null; }
			public void SetUIDirty() { }
			public bool ShowComponentEditor(object component, IWin32Window parent) { return false; }
			public void ShowError(string message) { }
			public void ShowError(Exception ex) { }
			public void ShowError(Exception ex, string message) { }
			public void ShowMessage(string message) { }
			public void ShowMessage(string message, string caption) { }
			public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons) { return DialogResult.Cancel; }
			public bool ShowToolWindow(Guid toolWindow) { return false; }
		}

		/// <summary>Resolves type names in the assemblies the IDE has loaded.</summary>
		class Types : ITypeResolutionService
		{
			public Type GetType(string name) { return GetType(name, false, false); }
			public Type GetType(string name, bool throwOnError) { return GetType(name, throwOnError, false); }
			public Type GetType(string name, bool throwOnError, bool ignoreCase)
			{
				return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, ignoreCase)).FirstOrDefault(t => t != null);
			}
			public System.Reflection.Assembly GetAssembly(System.Reflection.AssemblyName name) { return null; }
			public System.Reflection.Assembly GetAssembly(System.Reflection.AssemblyName name, bool throwOnError) { return null; }
			public string GetPathOfAssembly(System.Reflection.AssemblyName name) { return null; }
			public void ReferenceAssembly(System.Reflection.AssemblyName name) { }
		}
	}
}
