/*
 * Carries the meeting snapshot built on each monitoring tick to subscribers.
 */
using Evritra.Voice.Common;
using System;

namespace Evritra.Voice.VoiceViewModel.ViewModel.LyncMeeting
{
    public class LyncMeetingEventArgs : EventArgs
    {
        public LyncMeetingInfos Info { get; set; }
    }
}
