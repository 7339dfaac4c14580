/*
 * Plain record of one mail item, holding its type, entry ID, subject, sender, importance, receive
 * and remind times and a conference link, with no change notification.
 */
using System;

namespace Evritra.Voice.VoiceViewModel.ViewModel.LyncMeeting
{
    public class MailData
    {
        public MailDataType Type { get; set; }
        public string EntryID { get; set; }
        public string Subject { get; set; }
        public string Sender { get; set; }
        public int Important { get; set; }
        public DateTime RecvTime { get; set; }
        public DateTime RemindTime { get; set; }
        public string ConferenceUrl { get; set; }
    }
}
