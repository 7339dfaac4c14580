// Stand-in for Microsoft.Office.Interop.Outlook, the COM interop of Outlook: only the members the
// code calls. No Outlook is installed here, so starting the application fails with "class not
// registered", as on a machine without Office; items are only ever made by a running application.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7,
        olMobileItemSMS = 11,
        olMobileItemMMS = 12,
    }

    public enum OlMeetingStatus
    {
        olNonMeeting = 0,
        olMeeting = 1,
        olMeetingReceived = 3,
        olMeetingCanceled = 5,
        olMeetingReceivedAndCanceled = 7,
    }

    public class Application
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public Application()
        {
            throw new COMException("Outlook is not installed: class not registered", REGDB_E_CLASSNOTREG);
        }

        public string DefaultProfileName { get; }
        public NameSpace GetNamespace(string Type) => null;
        public object CreateItem(OlItemType ItemType) => null;
    }

    public interface NameSpace
    {
    }

    public interface Recipient
    {
    }

    public interface Recipients
    {
        Recipient Add(string Name);
        bool ResolveAll();
    }

    public interface AppointmentItem
    {
        OlMeetingStatus MeetingStatus { get; set; }
        string Subject { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        bool AllDayEvent { get; set; }
        bool ReminderSet { get; set; }
        int ReminderMinutesBeforeStart { get; set; }
        Recipients Recipients { get; }
        void Display(object Modal);
    }
}
