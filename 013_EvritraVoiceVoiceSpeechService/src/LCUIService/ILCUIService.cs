/*
 * Declares handlers for three kinds of service message (translation, subtitle and voice input),
 * each taking the message plus a 16-bit serial number.
 */
using System;

namespace Evritra.Voice.VoiceSpeechService.LCUIService
{
    using Evritra.Voice.Common;

    interface ILCUIService
    {
        void ProcessTranslationMessage(ServiceMessage message, UInt16 serialnum);
        void ProcessSubtitleMessage(ServiceMessage message, UInt16 serialnum);
        void ProcessVoiceinputMessage(ServiceMessage message, UInt16 serialnum);
    }
}
