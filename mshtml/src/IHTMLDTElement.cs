/*
 * Declares a COM interface with one read/write boolean property, noWrap. FDual lets it be called
 * through the vtable or through IDispatch, and ComImport has the runtime route calls to an
 * underlying COM object.
 */
namespace mshtml {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("3050F1F3-98B5-11CF-BB82-00AA00BDCE0B")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface IHTMLDTElement {
        /// <summary>
        /// The getter and setter share this DispId, so IDispatch callers reach both through one
        /// property ID.
        /// </summary>
        [DispId(-2147413107)]
        bool noWrap {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)]
            [DispId(-2147413107)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [TypeLibFunc(TypeLibFuncFlags.FBindable | TypeLibFuncFlags.FDisplayBind)]
            [DispId(-2147413107)]
            [param: In]
            set;
        }
    }
}
