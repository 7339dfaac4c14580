using System.Runtime.InteropServices;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public partial class CameraPrivacy
    {
        private partial class NativeHelper
        {
            /// <summary>
            /// The Media Foundation media source the camera is activated as; only its identity is
            /// used, to ask it for IAMCameraControl.
            /// </summary>
            [ComImport]
            [Guid("279a808d-aec7-40c8-9c6b-a6b492c78a66")]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            private interface IMFMediaSource
            {
            }
        }
    }
}
