/*
 * Creates Outlook appointments and meetings through Outlook interop, and then clicks a Skype
 * meeting ribbon button through UI Automation. Callers reach everything through a single lazily
 * built instance. IsAvaliable opens the Outlook application and its MAPI namespace and caches
 * them; CreateAppointmentRemind depends on that cache. When no start time is given, the create
 * methods pick the next half-hour slot. Times pass between steps as strings in the current
 * culture's "g" format. CreateFollowUpMeetingRemind opens its own Outlook application and then
 * calls DoClickElement, which walks the foreground window's automation tree using a static table
 * of class names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Windows.Automation;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceModuleClient.Module.AIMeeting
{
    internal class AIMeetingController
    {
        /// <summary>
        /// Class tag passed to every Logger call in this file.
        /// </summary>
        static string ClassName = typeof(AIMeetingController).Name;
        /// <summary>
        /// Guards creation of the single instance in Instance.
        /// </summary>
        static object _sLock = new object();
        /// <summary>
        /// Receives the subject of each reminder or meeting built by CreateAppointmentRemind.
        /// </summary>
        static string _CurrentMeetingSubject = null;
        /// <summary>
        /// Each key is a window class name and each value is the control type expected at that
        /// level. DoClickElement uses the entries as successive levels of the tree, from the
        /// Outlook window down to the ribbon button.
        /// </summary>
        static Dictionary<string, ControlType> dicAutomationElement = new Dictionary<string, ControlType>();
        private static AIMeetingController _sInstance;
        /// <summary>
        /// Stays null until IsAvaliable succeeds. If it is still null, CreateAppointmentRemind
        /// throws on CreateItem, catches the exception and returns false.
        /// </summary>
        private Outlook.Application _oApp;
        /// <summary>
        /// IsAvaliable uses this as its success marker: a non-null namespace means Outlook is
        /// ready.
        /// </summary>
        private Outlook.NameSpace _mapiNamespace;

        public static AIMeetingController Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // building an instance.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new AIMeetingController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// The constructor is private and is called only from Instance under the lock, so it runs
        /// once. That matters because Dictionary.Add throws on a duplicate key, and the table is
        /// static.
        /// </summary>
        private AIMeetingController()
        {
            dicAutomationElement.Add("rctrl_renwnd32", ControlType.Window);
            dicAutomationElement.Add("MsoCommandBarDock", ControlType.Pane);
            dicAutomationElement.Add("MsoCommandBar", ControlType.ToolBar);
            dicAutomationElement.Add("MsoWorkPane", ControlType.Pane);
            dicAutomationElement.Add("NUIPane", ControlType.Pane);
            dicAutomationElement.Add("NetUIHWNDElement", ControlType.Pane);
            dicAutomationElement.Add("NetUInetpane", ControlType.Pane);
            dicAutomationElement.Add("NetUIPanViewer", ControlType.Pane);
            dicAutomationElement.Add("NetUIOrderedGroup", ControlType.Group);
            dicAutomationElement.Add("NetUIChunk", ControlType.Group);
            dicAutomationElement.Add("NetUIRibbonButton", ControlType.Button);
        }

        public bool IsAvaliable
        {
            get
            {
                try
                {
                    // The Outlook application is opened only on the first call, or after an
                    // earlier call cleared it. Later calls reuse the cached objects.
                    if (_oApp == null)
                    {
                        _oApp = new Outlook.Application();
                        // An empty default profile name means Outlook has no usable mail profile.
                        // The object is dropped so that the next call tries again.
                        if (String.IsNullOrEmpty(_oApp.DefaultProfileName))
                        {
                            _oApp = null;
                            Logger.Instance.Info(ClassName, "IsAvaliable", "Outlook is not available.");
                            return false;
                        }
                        _mapiNamespace = _oApp.GetNamespace("MAPI");
                    }

                    if (_mapiNamespace != null)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "IsAvaliable", "Get outlook failed and exception is {0}.", ex.Message);
                }

                // A failure, or a missing namespace, clears both cached objects. The next call
                // then starts from scratch instead of reusing a half-initialised state.
                _mapiNamespace = null;
                _oApp = null;
                return false;
            }
        }

        /// <summary>
        /// strMeetingType is checked with Contains, not equality, so any text holding
        /// "CreateReminder" or "CreateMeeting" selects that branch. If it holds neither, the
        /// created item is never displayed, yet the method still logs success and returns true.
        /// </summary>
        public bool CreateAppointmentRemind(string strMeetingType, string strSubject = null, string startDT = null)
        {
            try
            {
                Outlook.AppointmentItem oAppt = (Outlook.AppointmentItem)_oApp.CreateItem(Outlook.OlItemType.olAppointmentItem);
                if (strMeetingType.Contains("CreateReminder"))
                {
                    oAppt.MeetingStatus = Outlook.OlMeetingStatus.olNonMeeting;
                    string endDT = null;
                    if (String.IsNullOrEmpty(startDT))//如果没有带起始时间则用当前时间
                    {

                        // Default slot when no start is given. Minutes 0–29 give this hour :30 to
                        // next hour :00; at 10:12 that is 10:30–11:00. Minutes 30–59 give next
                        // hour :00 to :30; at 10:45 that is 11:00–11:30.
                        if (DateTime.Now.Minute >= 0 && DateTime.Now.Minute < 30)
                        {
                            startDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0).ToString("g");
                            endDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0).AddHours(1).ToString("g");

                        }
                        else
                        {
                            if (DateTime.Now.Minute >= 30 && DateTime.Now.Minute <= 59)
                            {
                                startDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0).AddHours(1).ToString("g");
                                endDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0).AddHours(1).ToString("g");
                            }
                        }
                    }
                    else
                    {

                        // A given start is rebuilt without its seconds, and the end is 30 minutes
                        // later. A start of 14:05:40 gives an end of 14:35. The start itself is
                        // still parsed from the original string.
                        DateTime temp = Convert.ToDateTime(startDT);
                        string temp_year = temp.ToString("yyyy");
                        string temp_mouth = temp.ToString("MM");
                        string temp_day = temp.ToString("dd");
                        string temp_hour = temp.ToString("HH");
                        string temp_minute = temp.ToString("mm");

                        DateTime time =new DateTime(Convert.ToInt32(temp_year), Convert.ToInt32(temp_mouth), Convert.ToInt32(temp_day), Convert.ToInt32(temp_hour), Convert.ToInt32(temp_minute), 0);
                        // The end goes through the "g" string and back, so it must parse in the
                        // same culture that formatted it.
                        endDT = time.ToString("g");
                        endDT = Convert.ToDateTime(endDT).AddMinutes(30).ToString("g");
                    }

                    // The chained assignment also stores the subject in _CurrentMeetingSubject.
                    oAppt.Subject = _CurrentMeetingSubject = strSubject;//会议主题
                    oAppt.Start = Convert.ToDateTime(startDT); ;//会议开始时间
                    oAppt.End = Convert.ToDateTime(endDT);//会议结束时间
                    oAppt.ReminderSet = true;
                    // Zero minutes makes the reminder fire at the start time itself.
                    oAppt.ReminderMinutesBeforeStart = 0;//会议开始时提醒
                    oAppt.AllDayEvent = false;//不是全天会议
                    oAppt.Display();
                }
                else if (strMeetingType.Contains("CreateMeeting"))
                {
                    oAppt.MeetingStatus = Outlook.OlMeetingStatus.olMeeting;
                    string endDT = null;
                    if (String.IsNullOrEmpty(startDT))
                    {

                        // Same default half-hour slot as the reminder branch, with a 30-minute
                        // meeting length.
                        if (DateTime.Now.Minute >= 0 && DateTime.Now.Minute < 30)
                        {
                            startDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0).ToString("g");
                            endDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0).AddHours(1).ToString("g");
                        }
                        else
                        {
                            if (DateTime.Now.Minute >= 30 && DateTime.Now.Minute <= 59)
                            {
                                startDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0).AddHours(1).ToString("g");
                                endDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0).AddHours(1).ToString("g");
                            }
                        }
                    }
                    else
                    {
                        DateTime temp = Convert.ToDateTime(startDT);
                        string temp_year = temp.ToString("yyyy");
                        string temp_mouth = temp.ToString("MM");
                        string temp_day = temp.ToString("dd");
                        string temp_hour = temp.ToString("HH");
                        string temp_minute = temp.ToString("mm");
                        // With a given start, the end is the next hour or half-hour boundary plus
                        // an extra half hour. Minutes 0–29 end at the next hour: 14:10 ends at
                        // 15:00. Minutes 30–59 end at the next hour's :30: 14:40 ends at 15:30.
                        if (Convert.ToInt32(temp_minute) >= 0 && Convert.ToInt32(temp_minute) < 30)
                        {
                            endDT = new DateTime(Convert.ToInt32(temp_year), Convert.ToInt32(temp_mouth), Convert.ToInt32(temp_day), Convert.ToInt32(temp_hour), 0, 0).AddHours(1).ToString("g");
                        }
                        else if (Convert.ToInt32(temp_minute) >= 30 && Convert.ToInt32(temp_minute) <= 59)
                        {
                            endDT = new DateTime(Convert.ToInt32(temp_year), Convert.ToInt32(temp_mouth), Convert.ToInt32(temp_day), Convert.ToInt32(temp_hour), 30, 0).AddHours(1).ToString("g");
                        }
                    }
                    oAppt.Subject = _CurrentMeetingSubject = strSubject;//会议主题
                    oAppt.Start = Convert.ToDateTime(startDT); ;//会议开始时间
                    oAppt.End = Convert.ToDateTime(endDT);//会议结束时间
                    oAppt.ReminderSet = true;
                    oAppt.ReminderMinutesBeforeStart = 0;//会议开始时提醒
                    oAppt.AllDayEvent = false;//不是全天会议
                    oAppt.Display();
                }
                Logger.Instance.Info(ClassName, "NewCreateAppointmentRemind", "Call Outlook and Create Appointment were success.");
                return true;
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, "NewCreateAppointmentRemind", "Exception: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Splits a semicolon-separated attendee string, trims each part and removes duplicates.
        /// Null or empty input gives an empty list. Empty parts survive: "a; b;" yields "a", "b"
        /// and "".
        /// </summary>
        public List<string> DoTrimLRSpace(string strAttendees)
        {
            List<string> result = new List<string>();
            try
            {
                if (!String.IsNullOrEmpty(strAttendees))
                {
                    string[] array = strAttendees.Split(';');//会议被邀请者通过英文分号隔开
                    for (int i = 0; i < array.Length; i++)
                    {
                        string stringTrimmed = array[i].Trim();//去掉左右边的空格
                        result.Add(stringTrimmed);
                    }
                }
                // After deduplication, the order of the list follows the HashSet's enumeration
                // order. The success log below is reached only when the set is empty.
                HashSet<string> hs = new HashSet<string>(result);
                if (hs.Count > 0)//去重复的
                {
                    result.Clear();
                    result.AddRange(hs);
                    return result;
                }
                Logger.Instance.Info(ClassName, "DoTrimLRSpace", "Successed");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "DoTrimLRSpace", "Failed for {0}", ex.Message);
                // On any exception the caller gets an empty list, never a partial one.
                result.Clear();
            }
            return result;
        }

        /// <summary>
        /// The path depends on the Lync status. Unregistered builds a full meeting with attendees
        /// and a subject. OtherState builds a meeting with times only. Any other status creates no
        /// item and returns false, but DoClickElement still runs. A missing end is one hour after
        /// the start, given or defaulted.
        /// </summary>
        public bool CreateFollowUpMeetingRemind(string strAttendees = null, string strOrgnizer = null, string strSubject = null, string startDT = null, string endDT = null)
        {
            try
            {
                bool bIsLyncCreate = false;
                // The Lync status is read once, and that single value decides which branch runs.
                var lyncStatus = Module.Meeting.LyncController.Instance.GetLyncStatus();
                if (lyncStatus == Module.Meeting.LyncStatus.Unregistered)
                {
                    Outlook.Application app = new Outlook.Application();
                    Outlook.AppointmentItem oAppt = (Outlook.AppointmentItem)app.CreateItem(Outlook.OlItemType.olAppointmentItem);
                    oAppt.MeetingStatus = Outlook.OlMeetingStatus.olMeeting;
                    // Duplicates and surrounding spaces are removed before the recipients are
                    // added.
                    List<string> ListAttendees = DoTrimLRSpace(strAttendees);
                    // If exactly one attendee results, the organizer is added as the only
                    // recipient instead of that attendee. With no attendees at all, the loop adds
                    // nobody.
                    if (ListAttendees.Count == 1)
                        oAppt.Recipients.Add(strOrgnizer);
                    else
                        for (int i = 0; i < ListAttendees.Count; ++i)
                            oAppt.Recipients.Add(ListAttendees[i]);
                    oAppt.Subject = String.IsNullOrEmpty(strSubject) ? "后续会议" : strSubject;//会议主题
                    //后续会议主题不能为空
                    if (String.IsNullOrEmpty(strSubject))
                        strSubject = Localization.Skills.SpeechStrings.AIMeeting_FollowupSubject;
                    else
                        strSubject = String.Format("{0}+{1}", strSubject, Localization.Skills.SpeechStrings.AIMeeting_FollowupSubject);
                    // The final subject is the localized follow-up text on its own, or the given
                    // subject joined to that text with "+".
                    oAppt.Subject = strSubject;//会议主题
                    if (String.IsNullOrEmpty(startDT))
                    {

                        // Same rounding to the next half-hour slot as in CreateAppointmentRemind.
                        // At 9:20 the start becomes 9:30, and with no end given the meeting runs
                        // to 10:30.
                        if (DateTime.Now.Minute >= 0 && DateTime.Now.Minute < 30)
                            startDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0).ToString("g");
                        else
                        {
                            if (DateTime.Now.Minute >= 30 && DateTime.Now.Minute <= 59)
                                startDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0).AddHours(1).ToString("g");
                        }
                    }
                    oAppt.Start = Convert.ToDateTime(startDT);//会议开始时间
                    if (String.IsNullOrEmpty(endDT))
                        endDT = Convert.ToDateTime(startDT).AddHours(1).ToString("g");
                    oAppt.End = Convert.ToDateTime(endDT);//会议结束时间
                    oAppt.ReminderSet = true;
                    oAppt.ReminderMinutesBeforeStart = 0;//会议开始时提醒
                    oAppt.AllDayEvent = false;//不是全天会议

                    // Recipient names are resolved against the address book before the item window
                    // opens.
                    oAppt.Recipients.ResolveAll();
                    oAppt.Display();
                    bIsLyncCreate = true;
                }
                else if (lyncStatus == Module.Meeting.LyncStatus.OtherState)
                {
                    Outlook.Application app = new Outlook.Application();
                    // This branch uses the _AppointmentItem interface and sets no recipients or
                    // subject.
                    Outlook._AppointmentItem oAppt = (Outlook._AppointmentItem)app.CreateItem(Outlook.OlItemType.olAppointmentItem);
                    oAppt.MeetingStatus = Outlook.OlMeetingStatus.olMeeting;
                    if (String.IsNullOrEmpty(startDT))
                    {
                        if (DateTime.Now.Minute >= 0 && DateTime.Now.Minute < 30)
                            startDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0).ToString("g");
                        else
                        {
                            if (DateTime.Now.Minute >= 30 && DateTime.Now.Minute <= 59)
                                startDT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0).AddHours(1).ToString("g");
                        }
                    }
                    oAppt.Start = Convert.ToDateTime(startDT);//会议开始时间
                    if (String.IsNullOrEmpty(endDT))
                        endDT = Convert.ToDateTime(startDT).AddHours(1).ToString("g");
                    oAppt.End = Convert.ToDateTime(endDT);//会议结束时间
                    oAppt.ReminderSet = true;
                    oAppt.ReminderMinutesBeforeStart = 0;//会议开始时提醒
                    oAppt.AllDayEvent = false;//不是全天会议
                    oAppt.Display();
                    bIsLyncCreate = true;
                }
                // DoClickElement searches whatever window is in the foreground at this moment,
                // after the item has been displayed.
                DoClickElement();
                if (bIsLyncCreate == true)
                    return true;
                else
                    return false;
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, "CreateFollowUpMeetingRemind", "Exception: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts at the foreground window and takes one level per table entry. At each level it
        /// searches only the direct children of the current element that match that entry's class
        /// name and control type. A child named like a Skype meeting control is either invoked, if
        /// it is the ribbon button, or becomes the new current element. A child with any other name
        /// also becomes current, so the last match at that level wins. If a level has no matches,
        /// the current element is kept.
        /// </summary>
        private static void DoClickElement()
        {
            try
            {
                var oElement = AutomationElement.FromHandle(Evritra.Voice.ActionEngine.WindowManagement.WindowManager.Instance.GetReleventForegroundWindow().WindowHandle);
                foreach (KeyValuePair<string, ControlType> element in dicAutomationElement)
                {
                    var findElements = oElement.FindAll(
                           TreeScope.Children,
                           new AndCondition(new PropertyCondition(AutomationElement.ClassNameProperty, element.Key),
                               new PropertyCondition(AutomationElement.ControlTypeProperty, element.Value)));
                    foreach (AutomationElement find in findElements)
                    {
                        // Both the Chinese and English labels of the Skype meeting control are
                        // accepted.
                        if (find.Current.Name.CompareTo("Skype 会议") == 0 || find.Current.Name.CompareTo("Skype Meeting") == 0 || find.Current.Name.CompareTo("New Skype Meeting") == 0)
                        {
                            if (element.Key == "NetUIRibbonButton" && element.Value == ControlType.Button)
                            {
                                ((InvokePattern)find.GetCurrentPattern(InvokePattern.Pattern)).Invoke();
                                return;
                            }
                            else
                            {
                                oElement = find;
                                // A named match stops the scan of this level, so the next entry
                                // searches beneath this element.
                                break;
                            }
                        }
                        else
                        {
                            oElement = find;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any automation failure is only logged. The caller's result does not depend on
                // this method.
                Logger.Instance.Error(ClassName, "DoClickElement", "Exception: {0}", ex.Message);
            }
        }
    }
}
