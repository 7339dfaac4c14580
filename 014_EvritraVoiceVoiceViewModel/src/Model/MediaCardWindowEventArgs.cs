/*
 * Event payload made of a MediaCardWindowEventType tag and an untyped Data object.
 */
using System;

namespace Evritra.Voice.VoiceViewModel.Model
{
    public class MediaCardWindowEventArgs : EventArgs
    {
        public MediaCardWindowEventType Type { get; set; }
        public object Data { get; set; }
    }
}
