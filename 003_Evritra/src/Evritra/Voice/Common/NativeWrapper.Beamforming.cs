using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Microphone beamforming: the raw mode value of the built-in microphone array, kept by the
    /// machine's native audio component (NativeWrapper.dll). Where that component is missing, the
    /// machine has no beamforming: the mode reads as null and cannot be set.
    /// </summary>
    public static partial class NativeWrapper
    {
        private const string NativeAudioDll = "NativeWrapper.dll";

        [DllImport(NativeAudioDll, EntryPoint = "GetMicBeamforming")]
        private static extern int NativeGetMicBeamforming(out uint mode);

        [DllImport(NativeAudioDll, EntryPoint = "SetMicBeamforming")]
        private static extern int NativeSetMicBeamforming(uint mode);

        /// <summary>
        /// The raw beamforming mode, or null when the machine does not report one.
        /// </summary>
        public static uint? GetMicBeamforming()
        {
            try
            {
                return NativeGetMicBeamforming(out uint mode) == 0 ? mode : (uint?)null;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                Logger.Instance.Info("NativeWrapper", nameof(GetMicBeamforming), "No beamforming component: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// True once the raw mode is set.
        /// </summary>
        public static bool SetMicBeamforming(uint mode)
        {
            try
            {
                return NativeSetMicBeamforming(mode) == 0;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                Logger.Instance.Info("NativeWrapper", nameof(SetMicBeamforming), "No beamforming component: " + e.Message);
                return false;
            }
        }
    }
}
