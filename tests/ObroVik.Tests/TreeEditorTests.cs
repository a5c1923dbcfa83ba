using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ObroVik.IE;
using ObroVik.IE.Design;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>
	/// The tree collection editors, opened as the designer host opens them (the property grid's
	/// "..." and the designers' Edit verbs) on components on a DesignSurface, and driven as a user
	/// clicks: tree nodes selected, context menu entries, message box and dialog buttons clicked.
	/// </summary>
	[Collection("Open forms")]
	public class TreeEditorTests
	{
		[Fact]
		public void ContextMenuEditorAddsNestsMovesAndDeletesItemsOfTheModule()
		{
			Sta(() =>
			{
				using (var design = new DesignHost())
				{
					var module = design.Create<ADXIEModule>();
					var open = (ADXIEContextMenuCommandItem)design.Drop(typeof(ADXIEContextMenuCommandItem));
					module.ContextMenu.Add(open);
					var grid = new GridContext(module, "ContextMenu", design.Surface) { ShowDialogs = true };
					var user = new User();
					user.Steps.Add(form =>
					{
						Assert.Equal("ADXIEModule Context Menu Collection", form.Text);
						Assert.Equal(new[] { module.Site.Name, open.Site.Name }, Nodes(form).Select(n => n.Text));
						user.Click(form, "Menu Item");
						user.Click(form, "Popup Menu");
						user.Click(form, "Menu Separator");
						user.Select(form, "adxieContextMenuPopupItem1");
						user.Click(form, "Menu Item");
						user.Select(form, "adxieContextMenuSeparatorItem1");
						user.Click(form, "Move Up");
						user.Select(form, open.Site.Name);
						Assert.Same(open, UiRobot.All<PropertyGrid>(form).First().SelectedObject);
						user.Answer = "Yes";
						user.Click(form, "Delete");
						// A caption set elsewhere relabels that item's node, not the selected one.
						user.Select(form, module.Site.Name);
						var popup = module.ContextMenu.Cast<object>().OfType<ADXIEContextMenuPopupItem>().Single();
						TypeDescriptor.GetProperties(popup)["Caption"].SetValue(popup, "&Tools");
						Assert.Equal(new[] { module.Site.Name, "adxieContextMenuCommandItem2", "adxieContextMenuSeparatorItem1", "Tools", "adxieMenuItem1" }, Nodes(form).Select(n => n.Text));
						UiRobot.Click(form, "OK");
					});
					user.Start();
					Assert.Same(module.ContextMenu, grid.Edit());
					user.Check();

					Assert.Equal(new[] { "Would you like to delete the '" + "adxieContextMenuCommandItem1" + "' control?" }, user.Messages);
					Assert.Equal(new[] { typeof(ADXIEContextMenuCommandItem), typeof(ADXIEContextMenuSeparatorItem), typeof(ADXIEContextMenuPopupItem) },
						module.ContextMenu.Cast<object>().Select(i => i.GetType()));
					var items = module.ContextMenu.Cast<ADXIECustomContextMenuCommandItem>().ToArray();
					Assert.Equal("adxieMenuItem1", items[2].Items.Cast<ADXIECustomMenuItem>().Single().Caption);
					Assert.Null(open.Site);
					Assert.All(items, i => Assert.NotNull(i.Site));
				}
			});
		}

		[Fact]
		public void ContextMenuItemsAreDraggedOnlyWhereTheyFit()
		{
			Sta(() =>
			{
				using (var design = new DesignHost())
				{
					var module = design.Create<ADXIEModule>();
					var first = (ADXIEContextMenuCommandItem)design.Drop(typeof(ADXIEContextMenuCommandItem));
					var second = (ADXIEContextMenuCommandItem)design.Drop(typeof(ADXIEContextMenuCommandItem));
					var popup = (ADXIEContextMenuPopupItem)design.Drop(typeof(ADXIEContextMenuPopupItem));
					var inner = (ADXIEMenuItem)design.Drop(typeof(ADXIEMenuItem));
					popup.Items.Add(inner);
					foreach (var item in new ADXIECustomContextMenuCommandItem[] { first, second, popup }) module.ContextMenu.Add(item);
					var grid = new GridContext(module, "ContextMenu", design.Surface) { ShowDialogs = true };
					var user = new User();
					user.Steps.Add(form =>
					{
						// A menu item goes into a popup but not among the module's commands; a command goes
						// before another, not into a popup.
						Assert.Equal(DragDropEffects.None, user.Drag(form, inner.Caption, first.Caption));
						Assert.Equal(DragDropEffects.None, user.Drag(form, first.Caption, popup.Caption));
						Assert.Equal(DragDropEffects.Move, user.Drag(form, second.Caption, first.Caption));
						Assert.Equal(DragDropEffects.Move, user.Drag(form, inner.Caption, popup.Caption));
						UiRobot.Click(form, "OK");
					});
					user.Start();
					grid.Edit();
					user.Check();
					Assert.Equal(new ADXIECustomContextMenuCommandItem[] { second, first, popup }, module.ContextMenu.Cast<object>());
					Assert.Equal(new object[] { inner }, popup.Items.Cast<object>());
				}
			});
		}

		[Fact]
		public void MainMenuEditVerbKeepsChangesOnOkAndCancelPutsBackTheItems()
		{
			Sta(() =>
			{
				using (var design = new DesignHost())
				{
					var menu = design.Create<ADXIEMainMenu>();
					var file = design.Create<ADXIEMainMenuItem>();
					var popup = (ADXIEPopupMenuItem)design.Drop(typeof(ADXIEPopupMenuItem));
					var inner = (ADXIEMenuItem)design.Drop(typeof(ADXIEMenuItem));
					popup.Items.Add(inner);
					file.Items.Add(popup);
					menu.Items.Add(file);
					design.ShowDialogs = true;
					DesignerVerb edit = ((ComponentDesigner)design.Host.GetDesigner(menu)).Verbs.Cast<DesignerVerb>().Single();
					var changed = new List<object>();
					((IComponentChangeService)design.Host.GetService(typeof(IComponentChangeService))).ComponentChanged += (s, e) => changed.Add(e.Component);

					// Add a menu, nest an item in it and move it before the existing one; OK keeps it and
					// tells the host that the menu's items changed, so the designer's pane follows.
					var user = new User();
					user.Steps.Add(form =>
					{
						user.Click(form, "Menu Item");
						user.Click(form, "Menu Item");
						user.Select(form, "adxieMainMenuItem2");
						user.Click(form, "Move Up");
						changed.Clear();
						UiRobot.Click(form, "OK");
					});
					user.Start();
					edit.Invoke();
					user.Check();
					Assert.Contains(menu, changed);
					var added = menu.Items[0];
					Assert.Equal(new[] { added, file }, menu.Items.Cast<object>());
					Assert.Equal(new[] { "adxieMenuItem2" }, added.Items.Cast<ADXIECustomMenuItem>().Select(i => i.Caption));
					int components = design.Host.Container.Components.Count;

					// Delete a nested item, add and move others, then Cancel: all of it is undone.
					user = new User();
					user.Steps.Add(form =>
					{
						user.Select(form, inner.Caption);
						user.Answer = "Yes";
						user.Click(form, "Delete");
						user.Select(form, popup.Caption);
						user.Click(form, "Popup Menu");
						user.Select(form, file.Site.Name);
						user.Click(form, "Move Up");
						user.Click(form, "Menu Separator");
						Assert.Equal(new[] { menu.Site.Name, file.Site.Name, popup.Caption, "adxiePopupMenuItem2", "adxieSeparatorMenuItem1", "adxieMainMenuItem2", "adxieMenuItem2" }, Nodes(form).Select(n => n.Text));
						UiRobot.Click(form, "Cancel");
					});
					user.Start();
					edit.Invoke();
					user.Check();
					Assert.Single(user.Messages);
					Assert.Equal(new[] { added, file }, menu.Items.Cast<object>());
					Assert.Equal(new object[] { popup }, file.Items.Cast<object>());
					Assert.Equal(new object[] { inner }, popup.Items.Cast<object>());
					Assert.NotNull(inner.Site);
					Assert.Equal(components, design.Host.Container.Components.Count);
				}
			});
		}

		[Fact]
		public void CommandsEditorAddsAndMovesModuleCommands()
		{
			Sta(() =>
			{
				using (var design = new DesignHost())
				{
					var module = design.Create<ADXIEModule>();
					var grid = new GridContext(module, "Commands", design.Surface) { ShowDialogs = true };
					var user = new User();
					user.Steps.Add(form =>
					{
						user.Click(form, "Command");
						user.Select(form, module.Site.Name);
						user.Click(form, "Command");
						Assert.False(Item(form, "Command").Enabled);
						user.Click(form, "Move Up");
						UiRobot.Click(form, "OK");
					});
					user.Start();
					Assert.Same(module.Commands, grid.Edit());
					user.Check();
					Assert.Equal(new[] { "adxieCommandButton2", "adxieCommandButton1" }, module.Commands.Cast<ADXIECustomCommand>().Select(c => c.Site.Name));
					Assert.All(module.Commands.Cast<ADXIECustomCommand>(), c => Assert.Same(module.Commands, c.Collection));
				}
			});
		}

		/// <summary>Plays the user on the editor form from a timer on the UI thread, one step per tick.</summary>
		class User
		{
			public readonly List<Action<Form>> Steps = new List<Action<Form>>();
			public readonly List<string> Messages = new List<string>();
			/// <summary>The button to click on the next message box.</summary>
			public string Answer;
			// A timer does not tick again while its handler runs: a second one answers the message
			// boxes that a step waits in.
			private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			private System.Windows.Forms.Timer boxTimer = new System.Windows.Forms.Timer { Interval = 50 };
			private Exception failure;

			public void Start()
			{
				timer.Tick += Tick;
				boxTimer.Tick += BoxTick;
				timer.Start();
				boxTimer.Start();
			}

			public void Check()
			{
				timer.Dispose();
				boxTimer.Dispose();
				if (failure != null) throw new Exception("UI step failed", failure);
				Assert.Empty(Steps);
			}

			void Tick(object sender, EventArgs e)
			{
				Form editor = OpenForms().FirstOrDefault(f => f.Visible && f is ADXIECustomTreeViewCollectionEditor.ADXIECustomCollectionForm);
				if (editor == null || Steps.Count == 0) return;
				Action<Form> step = Steps[0];
				Steps.RemoveAt(0);
				try { step(editor); }
				catch (Exception ex) { failure = ex; Steps.Clear(); editor.Close(); }
			}

			/// <summary>Reads the message box a step waits in and clicks the Answer button.</summary>
			void BoxTick(object sender, EventArgs e)
			{
				if (Answer == null) return;
				try { Answer = AnswerBox(Answer); }
				catch (Exception ex) { failure = ex; }
			}

			string AnswerBox(string answer)
			{
				Form box = OpenForms().FirstOrDefault(f => f.Visible && f is not ADXIECustomTreeViewCollectionEditor.ADXIECustomCollectionForm);
				Button button = (box != null) ? UiRobot.All<Button>(box).FirstOrDefault(c => c.Text.Replace("&", "") == answer) : null;
				if (button == null) return answer;
				Messages.Add(UiRobot.MessageText(box));
				button.PerformClick();
				return null;
			}

			/// <summary>The open forms; another thread may be opening one meanwhile, then it is the next tick's turn.</summary>
			static Form[] OpenForms()
			{
				try { return Application.OpenForms.Cast<Form>().Where(f => f != null).ToArray(); }
				catch (InvalidOperationException) { return new Form[0]; }
			}

			public void Select(Form form, string text)
			{
				TreeNode node = Nodes(form).First(n => n.Text == text);
				node.TreeView.SelectedNode = node;
			}

			/// <summary>Clicks an entry of the tree's context menu, which must be enabled.</summary>
			public void Click(Form form, string text)
			{
				MenuItem item = Item(form, text);
				Assert.True(item.Enabled, text + " is disabled");
				item.PerformClick();
			}

			/// <summary>
			/// Drags a node onto another: the form takes the node up as on ItemDrag, then the tree gets
			/// the drag events at the target's place on the screen, and the drop when it is allowed.
			/// </summary>
			public DragDropEffects Drag(Form form, string text, string onto)
			{
				TreeNode node = Nodes(form).First(n => n.Text == text), target = Nodes(form).First(n => n.Text == onto);
				TreeView tree = node.TreeView;
				typeof(ADXIECustomTreeViewCollectionEditor.ADXIECustomCollectionForm).GetField("dragNode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, node);
				Point at = tree.PointToScreen(new Point(target.Bounds.X + 2, target.Bounds.Y + 2));
				var e = new DragEventArgs(new DataObject(node), 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.None);
				typeof(Control).GetMethod("OnDragOver", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { e });
				if (e.Effect == DragDropEffects.Move)
					typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { e });
				return e.Effect;
			}

		}

		static MenuItem Item(Form form, string text)
		{
			return UiRobot.All<TreeView>(form).First().ContextMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == text);
		}

		/// <summary>The tree's nodes, depth first.</summary>
		static IEnumerable<TreeNode> Nodes(Form form)
		{
			var stack = new Stack<TreeNode>(UiRobot.All<TreeView>(form).First().Nodes.Cast<TreeNode>().Reverse());
			while (stack.Count > 0)
			{
				TreeNode node = stack.Pop();
				yield return node;
				foreach (TreeNode child in node.Nodes.Cast<TreeNode>().Reverse()) stack.Push(child);
			}
		}

		/// <summary>Runs a test body on an STA thread, as the designer host's UI thread is.</summary>
		static void Sta(Action body)
		{
			Exception failure = null;
			var thread = new Thread(() => { try { body(); } catch (Exception e) { failure = e; } });
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(30000), "the editor was not closed");
			if (failure != null) throw new Exception("test failed", failure);
		}
	}
}
