using System;
using System.Runtime.InteropServices;

namespace ObroVik.IE.Wizard
{
	/// <summary>
	/// Wraps the host's OLE service provider: GetService asks it for a service by its GUID and
	/// returns the service's object, or null when the host has none.
	/// </summary>
	internal class ServiceProvider : IDisposable
	{
		private static Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
		private Microsoft.VisualStudio.OLE.Interop.IServiceProvider provider;

		public ServiceProvider(Microsoft.VisualStudio.OLE.Interop.IServiceProvider provider)
		{
			this.provider = provider;
		}

		public object GetService(Guid serviceGuid)
		{
			if (provider == null)
				return null;
			IntPtr unknown;
			Guid service = serviceGuid;
			Guid iid = IID_IUnknown;
			if (provider.QueryService(ref service, ref iid, out unknown) != 0 || unknown == IntPtr.Zero)
				return null;
			try
			{
				return Marshal.GetObjectForIUnknown(unknown);
			}
			finally
			{
				Marshal.Release(unknown);
			}
		}

		public void Dispose()
		{
			provider = null;
		}
	}
}
