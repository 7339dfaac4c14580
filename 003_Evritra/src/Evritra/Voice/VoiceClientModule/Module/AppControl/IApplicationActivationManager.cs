/*
 * Declares the COM interop types for the Windows shell's application activation manager: a COM
 * interface, a coclass whose Guid is the class identifier the runtime uses to create it, and an
 * enum of activation options. Creating ApplicationActivationManager with new makes the runtime
 * instantiate that COM class. Calls through IApplicationActivationManager then dispatch to the
 * object's native vtable.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Evritra.Voice.VoiceClientModule.Module.AppControl
{
    /// <summary>
    /// With InterfaceIsIUnknown, the methods map to vtable slots in declaration order, so these
    /// three members must keep this order.
    /// </summary>
    [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IApplicationActivationManager
    {
        IntPtr ActivateApplication([In] string appUserModelId, [In] string arguments, [In] ActivateOptions options, out UInt32 processId);
        IntPtr ActivateForFile([In] string appUserModelId, [In] IntPtr itemArray, [In] string verb, out UInt32 processId);
        IntPtr ActivateForProtocol([In] string appUserModelId, [In] IntPtr itemArray, out UInt32 processId);
    }

    [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
    public class ApplicationActivationManager : IApplicationActivationManager
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern IntPtr ActivateApplication([In] string appUserModelId, [In] string arguments, [In] ActivateOptions options, out UInt32 processId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern IntPtr ActivateForFile([In] string appUserModelId, [In] IntPtr itemArray, [In] string verb, out UInt32 processId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern IntPtr ActivateForProtocol([In] string appUserModelId, [In] IntPtr itemArray, out UInt32 processId);
    }

    /// <summary>
    /// The values are distinct powers of two, so they can be combined bitwise; for example,
    /// NoErrorUI | NoSplashScreen gives 6.
    /// </summary>
    public enum ActivateOptions
    {
        None = 0,
        DesignMode = 1,
        NoErrorUI = 2,
        NoSplashScreen = 4
    }
}
