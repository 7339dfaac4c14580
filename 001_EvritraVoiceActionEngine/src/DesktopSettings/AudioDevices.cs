/*
 * Maps on/off wording for playback and microphone devices onto CoreAudioWrapper's mute flags and
 * 0–100 volume.
 */
using System;
using Evritra.Voice.Common;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public static class AudioDevices
    {
        public static int GetPlaybackDeviceVolume()
        {
            return CoreAudioWrapper.GetVolume();
        }

        /// <summary>
        /// Inverts the request into a mute flag, so microphoneOn true unmutes.
        /// </summary>
        public static void MicrophoneToggle(bool microphoneOn)
        {
            CoreAudioWrapper.SetMicMute(!microphoneOn);
        }

        /// <summary>
        /// Reports on only when a microphone is available and not muted, so an absent device reads
        /// as off.
        /// </summary>
        public static bool GetMicrophoneOn()
        {
            if (CoreAudioWrapper.IsMicAvailable() && !CoreAudioWrapper.GetMicMute())
            {
                return true;
            }

            return false;
        }

        public static void SetPlaybackDeviceMute(bool toMute)
        { 
           CoreAudioWrapper.SetMute(toMute);
        }

        /// <summary>
        /// Same rule as the microphone: no available speaker counts as off.
        /// </summary>
        public static bool GetPlaybackDeviceOn()
        {
            if (CoreAudioWrapper.IsSpeakerAvailable() && !CoreAudioWrapper.GetMute())
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Out-of-range values throw before any state changes. For example, 0 mutes and then sets
        /// volume 0, while 40 unmutes and then sets volume 40, so any nonzero volume also clears an
        /// earlier mute.
        /// </summary>
        public static void SetPlaybackDeviceVolume(int value)
        {
            // Validate range 0-100
            if (value > 100 || value < 0)
            {
                throw new ArgumentException($"volume {value} must be between 0 and 100");
            }

            // Turn audio off before setting volume to off, useful for manually
            // fixing even when volume was set to zero before
            if (value == 0)
            {
                CoreAudioWrapper.SetMute(true);
            }
            else
            {
                CoreAudioWrapper.SetMute(false);
            }

            // Call set volume
            CoreAudioWrapper.SetVolume(value);
        }
    }
}
