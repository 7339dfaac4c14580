/*
 * Reads appointments from the default Outlook calendar through COM and turns each into an
 * AppointmentData, covering a span from a given start time up to midnight ending today. The four
 * public list methods differ only in that start (midnight or now) and in whether appointments
 * without a conference link are dropped. GetBeingOnAppoint adds a reminder-time check and records
 * what it returns in _reminded, so each occurrence is reported once for the life of the process.
 * Errors while reading are logged, and the appointments collected before the error are still
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Evritra.Voice.ActionEngine;
using Evritra.Voice.Common;
using Microsoft.Office.Interop.Outlook;

namespace Evritra.Voice.VoiceViewModel.ViewModel.LyncMeeting
{
    /// <summary>
    /// Reads today's appointments from the default Outlook calendar; an appointment with an online
    /// meeting link is a Lync meeting, joined through the Lync client. Without Outlook every list
    /// is empty.
    /// </summary>
    internal class OutlookController
    {
        private static readonly string ClassName = nameof(OutlookController);
        private static readonly object _sLock = new object();
        private static OutlookController _instance;
        /// <summary>
        /// Passed to GetDefaultFolder to select the calendar folder.
        /// </summary>
        private const int OlFolderCalendar = 9;
        /// <summary>
        /// User property names tried in this order; the first one with a non-blank value gives the
        /// conference url.
        /// </summary>
        private static readonly string[] ConferenceLinkProperties = { "OnlineMeetingExternalLink", "OnlineMeetingConfLink" };

        /// <summary>
        /// Meetings already announced by GetBeingOnAppoint, by id and start.
        /// </summary>
        private readonly HashSet<string> _reminded = new HashSet<string>();

        public static OutlookController Instance
        {
            get
            {
                lock (_sLock)
                {
                    return _instance ?? (_instance = new OutlookController());
                }
            }
        }

        private OutlookController()
        {
        }

        /// <summary>
        /// Joins the online meeting at the url; false when there is no url or the call fails.
        /// </summary>
        public bool JoinMeeting(string meetingUrl)
        {
            if (string.IsNullOrWhiteSpace(meetingUrl))
            {
                return false;
            }
            return LyncController.Instance.DialConference(meetingUrl);
        }

        /// <summary>
        /// DateTime.Today is midnight, so these all-day variants include appointments that already
        /// started, while the FromNow variants below leave them out.
        /// </summary>
        public List<AppointmentData> GetAllDayAppointments()
        {
            return GetAppointments(DateTime.Today, false);
        }

        public List<AppointmentData> GetAppointmentsFromNowOfDay()
        {
            return GetAppointments(DateTime.Now, false);
        }

        public List<AppointmentData> GetAllDayLyncMeetings()
        {
            return GetAppointments(DateTime.Today, true);
        }

        public List<AppointmentData> GetLyncMettingsFromNowOfDay()
        {
            return GetAppointments(DateTime.Now, true);
        }

        /// <summary>
        /// The appointments of the rest of today whose reminder time has come and that were not
        /// announced before; null when there are none.
        /// </summary>
        public List<AppointmentData> GetBeingOnAppoint()
        {
            DateTime now = DateTime.Now;
            List<AppointmentData> result = new List<AppointmentData>();
            // The lock makes the check-and-add on _reminded atomic, so two concurrent callers
            // cannot both report the same occurrence.
            lock (_reminded)
            {
                foreach (AppointmentData data in GetAppointments(now, false))
                {
                    // Example: a 10:00 start with 15 reminder minutes qualifies from 09:45 on. The
                    // key joins MeetingId with the start ticks, so each occurrence of a recurring
                    // series counts separately, and HashSet.Add returns false for one already
                    // reported.
                    if (data.IsReminder && data.Start.AddMinutes(-data.ReminderMinutesBeforeStart) <= now
                        && _reminded.Add(data.MeetingId + "|" + data.Start.Ticks))
                    {
                        result.Add(data);
                    }
                }
            }
            // Callers get null rather than an empty list when nothing is due.
            return result.Count > 0 ? result : null;
        }

        private List<AppointmentData> GetAppointments(DateTime from, bool lyncOnly)
        {
            List<AppointmentData> result = new List<AppointmentData>();
            try
            {
                Items items = GetCalendarItems();
                if (items == null)
                {
                    return result;
                }
                // Outlook expands recurring appointments into occurrences only when the collection
                // is sorted by Start and IncludeRecurrences is set before Restrict is called.
                items.Sort("[Start]");
                items.IncludeRecurrences = true;
                // Example: from 14:30 today selects appointments starting from 14:30 up to, but
                // not including, tomorrow at 00:00. Both bounds are written in the current
                // culture's short date and time format.
                string filter = string.Format("[Start] >= '{0}' AND [Start] < '{1}'", from.ToString("g"), DateTime.Today.AddDays(1).ToString("g"));
                foreach (object item in items.Restrict(filter))
                {
                    // Entries that are not appointments are skipped.
                    _AppointmentItem appointment = item as _AppointmentItem;
                    if (appointment == null)
                    {
                        continue;
                    }
                    AppointmentData data = new AppointmentData
                    {
                        MeetingId = appointment.ConversationID,
                        Organizer = appointment.Organizer,
                        Attendees = appointment.RequiredAttendees,
                        Start = appointment.Start,
                        End = appointment.End,
                        Subject = appointment.Subject,
                        Location = appointment.Location,
                        ConferenceUrl = GetConferenceUrl(appointment),
                        IsReminder = appointment.ReminderSet,
                        ReminderMinutesBeforeStart = appointment.ReminderMinutesBeforeStart
                    };
                    // With lyncOnly set, an appointment is kept only when a conference url was
                    // found.
                    if (!lyncOnly || !string.IsNullOrWhiteSpace(data.ConferenceUrl))
                    {
                        result.Add(data);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(GetAppointments), "Failed for {0}", ex.Message);
            }
            return result;
        }

        private static string GetConferenceUrl(_AppointmentItem appointment)
        {
            foreach (string name in ConferenceLinkProperties)
            {
                // Find yields null for a missing property, and the null-conditional chain turns
                // that into a null url, so the loop moves on to the next name.
                string url = appointment.UserProperties?.Find(name, Type.Missing)?.Value?.ToString();
                if (!string.IsNullOrWhiteSpace(url))
                {
                    return url;
                }
            }
            // Returns an empty string rather than null, so a missing link is blank.
            return string.Empty;
        }

        /// <summary>
        /// The items of the default calendar of a running or started Outlook; null without
        /// Outlook.
        /// </summary>
        private static Items GetCalendarItems()
        {
            // Null when no Outlook.Application class is registered on the machine.
            Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
            if (outlookType == null)
            {
                Logger.Instance.Info(ClassName, nameof(GetCalendarItems), "Outlook is not installed.");
                return null;
            }
            object application = Activator.CreateInstance(outlookType);
            // The application and namespace are reached through late-bound InvokeMember calls;
            // only the calendar folder is cast to the interop type.
            object mapi = application.GetType().InvokeMember("GetNamespace", BindingFlags.InvokeMethod, null, application, new object[] { "MAPI" });
            MAPIFolder calendar = (MAPIFolder)mapi.GetType().InvokeMember("GetDefaultFolder", BindingFlags.InvokeMethod, null, mapi, new object[] { OlFolderCalendar });
            return calendar.Items;
        }
    }
}
