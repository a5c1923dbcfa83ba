using System;
using System.Windows.Forms;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// What a dialog of the product tells about where it runs: the product, module and type that
	/// show it, and the window that owns it.
	/// </summary>
	public interface IApplicationContext
	{
		string ProductName { get; }
		string ModuleName { get; }
		string TypeName { get; }
		IWin32Window ParentWindowHandle { get; }
	}
}
