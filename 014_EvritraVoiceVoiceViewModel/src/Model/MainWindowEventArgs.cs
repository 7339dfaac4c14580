/*
 * Event payload made of a MainWindowEventType tag and an untyped Args object.
 */
using System;

namespace Evritra.Voice.VoiceViewModel.Model
{
    public class MainWindowEventArgs : EventArgs
    {
        public MainWindowEventType Type { get; set; }
        public object Args { get; set; }
    }
}
