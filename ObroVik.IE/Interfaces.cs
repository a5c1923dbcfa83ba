using System.ComponentModel;
using System.Windows.Forms;

namespace ObroVik.IE
{
	/// <summary>A module that owns a context menu: the root node of the context menu editor.</summary>
	public interface IRemoteModule
	{
		ISite GetSite();
		ADXIEContextMenuCommandCollection GetContextMenu();
	}

	/// <summary>What the designers read from a context menu item.</summary>
	public interface IMenuItem
	{
		string Text { get; }
		bool IsParent { get; }
		ImageList ImageList { get; }
	}
}
