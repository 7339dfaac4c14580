/*
 * Declares the enums that name the speech backend, the audio input path, and the codes that
 * identify audio event payloads.
 */
using Microsoft.Win32;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceSpeechService
{
    public enum SpeechServiceType
    {
        None,
        Microsoft,
        LCUI,
        /// <summary>
        /// Alias of LCUI: both names have one value, so they compare equal and select the same
        /// backend.
        /// </summary>
        EvritraCloud = LCUI,
    }

    public enum AudioInputMode
    {
        AUDIO_INPUT_NONE = 0,
        AUDIO_INPUT_WAVEIN,
        AUDIO_INPUT_SPEECHMODE,
        AUDIO_INPUT_BOTH,
        AUDIO_INPUT_INVALID,
    }

    public enum AudioEventType
    {
        AUDIO_EVENT_PCM = 0x01,
        AUDIO_EVENT_MP3 = 0x02,
        AUDIO_EVENT_HWWOV = 0x05,
        AUDIO_EVENT_HWKWD = 0x06,
        AUDIO_EVENT_HWCMD = 0x07,
    }
}
