using System.Runtime.InteropServices;

namespace ObroVik.Design
{
	/// <summary>
	/// The IDE's OLE service provider (IServiceProvider of OLE), under the name the designers ask
	/// the designer host for it; ObroVik.IE.Wizard.ServiceProvider wraps it.
	/// </summary>
	[ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IOleServiceProvider : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
	{
	}
}
