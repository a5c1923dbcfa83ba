using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using ObroVik.IE;
using Xunit;

namespace ObroVik.Tests
{
	/// <summary>The component and item designers, found by the host through [Designer] on the ObroVik.IE components.</summary>
	[Collection("Open forms")]
	public class ComponentDesignerTests
	{
		[Fact]
		public void DroppedItemsAreNamedAfterTheirSite()
		{
			using (var design = new DesignHost())
			{
				foreach (Type type in new[] { typeof(ADXIECommandItem), typeof(ADXIEContextMenuCommandItem), typeof(ADXIEContextMenuPopupItem), typeof(ADXIEMenuItem), typeof(ADXIEPopupMenuItem) })
				{
					IComponent item = design.Drop(type);
					Assert.StartsWith("adxie", item.Site.Name);
					// Items with a Caption take the site name as their caption. The bars and
					// toolbars below use MenuText instead.
					Assert.Equal(item.Site.Name, TypeDescriptor.GetProperties(item)["Caption"].GetValue(item));
				}
				foreach (Type type in new[] { typeof(ADXIEToolBarItem), typeof(ADXIEBarItem), typeof(ADXIEAdvancedBarItem) })
				{
					IComponent item = design.Drop(type);
					Assert.StartsWith("adxie", item.Site.Name);
					Assert.Equal(item.Site.Name, TypeDescriptor.GetProperties(item)["MenuText"].GetValue(item));
				}
				var separator = (ADXIESeparatorMenuItem)design.Drop(typeof(ADXIESeparatorMenuItem));
				// A separator is named by its site but keeps an empty caption.
				Assert.Equal("", separator.Caption);
				Assert.Equal("ADXIESeparatorMenuItemDesigner", design.Host.GetDesigner(separator).GetType().Name);
				Assert.Equal("ADXIEContextMenuSeparatorItemDesigner", design.Host.GetDesigner(design.Drop(typeof(ADXIEContextMenuSeparatorItem))).GetType().Name);
			}
		}

		[Fact]
		public void MainMenuAndBarsManagerEditTheirItemsAndTakeThemAlong()
		{
			using (var design = new DesignHost())
			{
				var menu = design.Create<ADXIEMainMenu>();
				var menuItem = design.Create<ADXIEMainMenuItem>();
				var popup = design.Create<ADXIEPopupMenuItem>();
				var inner = design.Create<ADXIEMenuItem>();
				var last = design.Create<ADXIESeparatorMenuItem>();
				popup.Items.Add(inner);
				menuItem.Items.Add(popup);
				menuItem.Items.Add(last);
				menu.Items.Add(menuItem);

				var menuDesigner = (ComponentDesigner)design.Host.GetDesigner(menu);
				// The menu's designer lists only its direct items. An item's designer lists its
				// whole subtree depth first: popup, its child inner, then last.
				Assert.Equal(new object[] { menuItem }, menuDesigner.AssociatedComponents.Cast<object>());
				var itemDesigner = (ComponentDesigner)design.Host.GetDesigner(menuItem);
				Assert.Equal(new object[] { popup, inner, last }, itemDesigner.AssociatedComponents.Cast<object>());

				DesignerVerb edit = menuDesigner.Verbs.Cast<DesignerVerb>().Single();
				Assert.Equal("Edit Items", edit.Text);
				edit.Invoke();
				// Dialogs counts the dialogs the host showed, so each verb invocation must open
				// exactly one.
				Assert.Single(design.Dialogs);

				var manager = design.Create<ADXIEAdvancedBarsManager>();
				var bar = design.Create<ADXIEAdvancedBarItem>();
				manager.Bars.Add(bar);
				var managerDesigner = (ComponentDesigner)design.Host.GetDesigner(manager);
				Assert.Equal(new object[] { bar }, managerDesigner.AssociatedComponents.Cast<object>());
				edit = managerDesigner.Verbs.Cast<DesignerVerb>().Single();
				Assert.Equal("Edit Bar Items", edit.Text);
				edit.Invoke();
				Assert.Equal(2, design.Dialogs.Count);

				Assert.Equal("IEShortcutsDesigner", design.Host.GetDesigner(design.Create<ADXIEKeyboardShortcut>()).GetType().Name);
			}
		}
	}
}
