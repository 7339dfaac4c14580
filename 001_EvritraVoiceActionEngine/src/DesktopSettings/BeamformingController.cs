/*
 * Translates between the BeamformingMode enum and the raw values NativeWrapper reads and writes
 * for microphone beamforming. Reads map native 1, 3 and 13 to Normal, OnlyMyVoice and Multiple.
 * Any other value, a null reading or an exception collapses to Unknown. Writes go the other way
 * and report failure as false instead of throwing.
 */
using System;
using Evritra.Voice.Common;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public static class BeamformingController
    {
        private static readonly string ClassName = "BeamformingController";

        /// <summary>
        /// Raw native values. They differ from the enum's numbers, so OnlyMyVoice is 3 natively but
        /// 2 in the enum, and Multiple is 13 natively but 3 in the enum.
        /// </summary>
        private const uint NormalValue = 1;
        private const uint OnlyMyVoiceValue = 3;
        private const uint MultipleValue = 13;
        private const BeamformingMode UnknownMode = BeamformingMode.Unknown;

        /// <summary>
        /// Unavailable is an alias of Unknown with the same value 0, so after a read the two cannot
        /// be told apart.
        /// </summary>
        public enum BeamformingMode
        {
            Unknown = 0,
            Unavailable = Unknown,
            Normal = 1,
            OnlyMyVoice = 2,
            Multiple = 3,
        }

        /// <summary>
        /// Capability is inferred from a read. Any mapped mode counts as supported, while Unknown,
        /// from an error, a null or an unexpected value, counts as not supported.
        /// </summary>
        public static bool GetMicBeamformingCapability()
        {
            var mode = GetMicBeamforming();
            return UnknownMode != mode;
        }

        public static BeamformingMode GetMicBeamforming()
        {
            try
            {
                var mode = NativeWrapper.GetMicBeamforming();
                if (mode != null)
                {
                    switch (mode)
                    {
                        case NormalValue:
                            return BeamformingMode.Normal;
                        case OnlyMyVoiceValue:
                            return BeamformingMode.OnlyMyVoice;
                        case MultipleValue:
                            return BeamformingMode.Multiple;
                        default:
                            Common.Logger.Instance.Warn(ClassName, nameof(GetMicBeamforming), $"Unexpected beamforming value: {mode}");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Common.Logger.Instance.Error(ClassName, nameof(GetMicBeamforming), "Exception: " + e.Message);
            }

            return UnknownMode;
        }

        /// <summary>
        /// Unknown, and so Unavailable, matches no case, so it returns false without calling
        /// NativeWrapper. Exceptions are logged and also give false.
        /// </summary>
        public static bool TrySetMicBeamforming(BeamformingMode targetMode)
        {
            try
            {
                var ret = false;
                switch (targetMode)
                {
                    case BeamformingMode.Normal:
                        ret = NativeWrapper.SetMicBeamforming(NormalValue);
                        break;
                    case BeamformingMode.OnlyMyVoice:
                        ret = NativeWrapper.SetMicBeamforming(OnlyMyVoiceValue);
                        break;
                    case BeamformingMode.Multiple:
                        ret = NativeWrapper.SetMicBeamforming(MultipleValue);
                        break;
                }

                return ret;
            }
            catch (Exception e)
            {
                Common.Logger.Instance.Error(ClassName, nameof(TrySetMicBeamforming), "Exception: " + e.Message);
                return false;
            }
        }
    }
}
