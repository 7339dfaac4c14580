/*
 * Event payload made of an AppointmentViewModelEventType tag and an untyped Args object that
 * receivers must cast themselves.
 */
using System;

namespace Evritra.Voice.VoiceViewModel.Model
{
    public class AppointmentViewModelEventArgs: EventArgs
    {
        public AppointmentViewModelEventType Type { get; set; }
        public object Args { get; set; }
    }
}
