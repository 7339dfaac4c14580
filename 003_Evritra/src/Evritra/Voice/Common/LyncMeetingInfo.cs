/*
 * Plain data types for meeting messages: an event-args wrapper that carries one
 * AIMeetingMessageInfo and a serial number, the message fields themselves, a single meeting
 * record, and a titled collection of records with a count.
 */
using Evritra.Voice.DataModels;
using System;
using System.Collections.ObjectModel;

namespace Evritra.Voice.Common
{
    public class AIMeetingModuleEventArgs : EventArgs
    {
        public AIMeetingMessageInfo Info { get; set; }
        public ushort SerialNum { get; set; }
    }

    public class AIMeetingMessageInfo
    {
        public string MeetingAction { get; set; }
        public int SelectFewMeeting { get; set; }//Lync会议信息
        public string GetAttendees { get; set; }
        public string GetOrganizer { get; set; }
        public string GetSubject { get; set; }
        public AIMeetingReVal ReturnVal { get; set; }
        

    }
    public class LyncMeetingInfo
    {
        /// <summary>
        /// Subject, Location and OnlineMeetingUrl start as empty strings; the other string
        /// properties stay null until set.
        /// </summary>
        public LyncMeetingInfo()
        {
            Subject = string.Empty;
            Location = string.Empty;
            OnlineMeetingUrl = string.Empty;
        }

        public string MeetingId { get; set; }
        public string Organizer { get; set; }
        public string Attendees { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public string OnlineMeetingUrl { get; set; }

        public bool IsLyncMetting { get; set; }

        public int No { get; set; }
    }

    public class LyncMeetingInfos
    {
        /// <summary>
        /// Count is a separate settable value, and this class does not tie it to the collection's
        /// size.
        /// </summary>
        public ObservableCollection<LyncMeetingInfo> MeetingInfos { get; set; }
        public string Title { get; set; }

        public int Count { get; set; }
    }



}
