using System;
using System.Runtime.InteropServices;

namespace ObroVik.Design {
    /// <summary>
    /// The host's OLE service provider (IServiceProvider of OLE), which the IDE hands the root
    /// designers: services are asked for by the GUID of their type.
    /// </summary>
    [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleServiceProvider {
        [PreserveSig]
        int QueryService([In] ref Guid guidService, [In] ref Guid riid, out IntPtr ppvObject);
    }

    /// <summary>
    /// Asks the host's <see cref="IOleServiceProvider"/> for a service by its type. A host that is
    /// itself a managed service provider (one running in this process) is asked directly.
    /// </summary>
    internal class ServiceProvider : IDisposable {
        private static Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private IOleServiceProvider provider;

        public ServiceProvider(IOleServiceProvider provider) {
            this.provider = provider;
        }

        public object GetService(Type serviceType) {
            if (provider == null) {
                return null;
            }
            System.IServiceProvider managed = provider as System.IServiceProvider;
            if (managed != null) {
                return managed.GetService(serviceType);
            }
            Guid service = serviceType.GUID;
            Guid iid = IID_IUnknown;
            IntPtr unknown;
            if (provider.QueryService(ref service, ref iid, out unknown) != 0 || unknown == IntPtr.Zero) {
                return null;
            }
            try {
                return Marshal.GetObjectForIUnknown(unknown);
            } finally {
                Marshal.Release(unknown);
            }
        }

        public void Dispose() {
            provider = null;
        }
    }
}
