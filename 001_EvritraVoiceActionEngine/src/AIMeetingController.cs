/*
 * Turns voice meeting requests into Outlook actions, then steers the Outlook window through UI
 * Automation. PopupAIMeetingResponse reads the action and its properties and dispatches to one
 * handler on the singleton. Each handler either drives Outlook interop directly (reminders,
 * meetings, follow-ups) or raises AIMeetingModuleEvent and reads the outcome a subscriber writes
 * back into the shared info object. Every handler leaves the text to speak in _prompt, which the
 * entry method returns. After a handled request it expands a hidden ribbon, selects the
 * Appointment or Meeting tab and invokes the localized button found by SelectRequestedTool.
 * CurrentCulture must be set before any localized condition or AutomationResource is used, and
 * IsAvaliable must run before CreateAppointmentRemind because it creates the Outlook application
 * object.
 */
using Evritra.Voice.ActionEngine.UIAutomation;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Localization.UIAutomation;
using Interop.UIAutomationClient;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using Exception = System.Exception;
using UIAutomationClient = Interop.UIAutomationClient;

namespace Evritra.Voice.ActionEngine
{
    /// <summary>
    /// Only one instance exists, reached through Instance, so _prompt, _oApp and _mapiNamespace are
    /// in effect shared by every request; Attendees, Organizer and the UI Automation conditions are
    /// static and shared outright.
    /// </summary>
    public class AIMeetingController
    {
        /// <summary>
        /// Used as the source tag in the log entries the handlers write.
        /// </summary>
        private static string ClassName = typeof(AIMeetingController).Name;
        /// <summary>
        /// Created lazily by Instance; _sLock guards only that first creation.
        /// </summary>
        private static AIMeetingController _sInstance;
        private static object _sLock = new object();
        /// <summary>
        /// Outlook application object, created by IsAvaliable on its first successful check and
        /// reset to null on any failure there.
        /// </summary>
        private Application _oApp;
        private NameSpace _mapiNamespace;
        /// <summary>
        /// The prompt of the last meeting handler, given as the response of the request.
        /// </summary>
        private string _prompt;
        /// <summary>
        /// Culture for every resource lookup; null until PopupAIMeetingResponse first assigns it.
        /// </summary>
        private static CultureInfo _currentCulture;
        /// <summary>
        /// Reads EditTool strings; built by InitializeUsingAppLanguage, so it is null before
        /// CurrentCulture is first set.
        /// </summary>
        private static ResourceManager AutomationResource;
        /// <summary>
        /// Holds the subject of the last reminder or meeting created by CreateAppointmentRemind.
        /// </summary>
        private static string _CurrentMeetingSubject = null;
        /// <summary>
        /// Set from the event result by OnJoinMeeting and OnCreateFollowUpMeeting; being static,
        /// each successful request overwrites the previous value, and Organizer below behaves the
        /// same way.
        /// </summary>
        private static string Attendees = null;
        private static string Organizer = null;

        /// <summary>
        /// Raised by the join, reject and follow-up handlers, with the request info object as both
        /// sender and Info. Subscribers must set ReturnVal, plus attendees, organizer and subject
        /// where relevant, before returning, because the controller reads them right after Invoke.
        /// With no subscriber the default FailedJoinMeetingDefault stays and the request fails.
        /// </summary>
        public event EventHandler<AIMeetingModuleEventArgs> AIMeetingModuleEvent;
        public static AIMeetingController Instance
        {
            get
            {//suggested by:https://stackoverflow.com/questions/32817585/implementing-singleton-property-with-both-static-public-and-instance-public-acce/32817751#32817751
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops a thread that waited on the lock from building a second
                // one.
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
        internal static CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
            set
            {
                // CultureInfo has no == overload, so this compares references. Assigning the same
                // object again skips the rebuild, while an equal culture held in a different
                // object rebuilds every condition.
                if (value == _currentCulture) { return; }
                _currentCulture = value;
                // Must come after the assignment, because the rebuilt conditions read
                // CurrentCulture.
                InitializeUsingAppLanguage();
            }
        }
        /// <summary>
        /// Rebuilds the name conditions from the EditTool resources in the current Office language,
        /// with case ignored, so they match the localized window text. Each GetString reads
        /// CurrentCulture, which is why this is called only from the setter after the new culture
        /// is stored.
        /// </summary>
        private static void InitializeUsingAppLanguage()
        {
            AutomationResource = new ResourceManager(typeof(EditTool));

            conditionNameDraw = UIAutomation.UIAHelper.Automation.CreatePropertyConditionEx(UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Draw", CurrentCulture), UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
            conditionNameLowerRibbon = UIAutomation.UIAHelper.Automation.CreatePropertyConditionEx(UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Lower_Ribbon", CurrentCulture), UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
            conditionNamePens = UIAutomation.UIAHelper.Automation.CreatePropertyConditionEx(UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Pens", CurrentCulture), UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
            conditionNamePen = UIAutomation.UIAHelper.Automation.CreatePropertyConditionEx(UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Pen", CurrentCulture), UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
            conditionNameShowTheRibbon = UIAutomation.UIAHelper.Automation.CreatePropertyConditionEx(UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Show_the_Ribbon", CurrentCulture), UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
            conditionNameEraser = UIAutomation.UIAHelper.Automation.CreatePropertyConditionEx(UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Eraser", CurrentCulture), UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
            conditionNameLassoSelect = UIAutomation.UIAHelper.Automation.CreatePropertyConditionEx(UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Lasso", CurrentCulture), UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
            conditionNameDrawWithTouch = UIAutomation.UIAHelper.Automation.CreatePropertyConditionEx(UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Draw_Touch", CurrentCulture), UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
            // The composites: conditionPensOrDrawMenuItem matches a menu item named Pens or Draw,
            // and conditionPenOrDrawButton matches a button named Pen, Draw or the draw-with-touch
            // text, each name localized.
            var t = UIAutomation.UIAHelper.Automation.CreateAndCondition(conditionNamePens, UIAutomation.UIAHelper.conditionMenuItem);
            var j = UIAutomation.UIAHelper.Automation.CreateAndCondition(conditionNameDraw, UIAutomation.UIAHelper.conditionMenuItem);
            conditionPensOrDrawMenuItem = UIAutomation.UIAHelper.Automation.CreateOrCondition(t, j);
            var k = UIAutomation.UIAHelper.Automation.CreateAndCondition(UIAutomation.UIAHelper.conditionButton, conditionNamePen);
            var l = UIAutomation.UIAHelper.Automation.CreateAndCondition(UIAutomation.UIAHelper.conditionButton, conditionNameDraw);
            var n = UIAutomation.UIAHelper.Automation.CreateAndCondition(UIAutomation.UIAHelper.conditionButton, conditionNameDrawWithTouch);
            conditionPenOrDrawButton = UIAutomation.UIAHelper.Automation.CreateOrCondition(UIAutomation.UIAHelper.Automation.CreateOrCondition(k, l), n);
        }
        /// <summary>
        /// Private, so Instance is the only way to get the controller; Outlook is not touched until
        /// IsAvaliable runs.
        /// </summary>
        private AIMeetingController()
        {
        }

        /// <summary>
        /// Connects to Outlook lazily and caches the connection. A missing default profile counts
        /// as unavailable, and on any failure both fields are cleared so the next call starts again
        /// from scratch.
        /// </summary>
        public bool IsAvaliable
        {
            get
            {
                try
                {
                    if (_oApp == null)
                    {
                        // Creating the Application object starts or attaches to Outlook through
                        // COM; a failure throws into the catch below.
                        _oApp = new Application();
                        // With no default profile there is nowhere to create items, so the object
                        // is dropped and false is returned with an info log rather than an error.
                        if (string.IsNullOrEmpty(_oApp.DefaultProfileName))
                        {
                            _oApp = null;
                            Logger.Instance.Info(nameof(AIMeetingController), nameof(IsAvaliable), "Outlook is not available.");
                            return false;
                        }
                        _mapiNamespace = _oApp.GetNamespace("MAPI");
                    }

                    // Once cached, later calls skip creation and answer from the stored namespace.
                    if (_mapiNamespace != null)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    //log
                    Logger.Instance.Error(nameof(AIMeetingController), nameof(IsAvaliable), "Get outlook failed and exception is {0}.", ex.Message);
                }
                // Reached after an exception or a null namespace; clearing both makes the next
                // call rebuild them.
                _mapiNamespace = null;
                _oApp = null;
                return false;
            }
        }

        #region New Setting

        /// <summary>
        /// Builds an Outlook appointment and opens it for the user; it is not saved here.
        /// strMeetingType is matched with case-sensitive Contains: "CreateReminder" gives a plain
        /// appointment and "CreateMeeting" a meeting request. Any other value creates an item that
        /// is never shown, yet the method still returns true. It needs _oApp from IsAvaliable; if
        /// that is null the call throws and the catch returns false.
        /// </summary>
        public bool CreateAppointmentRemind(string strMeetingType, string strSubject = null, string startDT = null)
        {
            try
            {
                // CreateItem returns object; the cast holds because olAppointmentItem was
                // requested.
                var newMtg = (AppointmentItem)_oApp.CreateItem(OlItemType.olAppointmentItem);
                if (strMeetingType.Contains("CreateReminder"))
                {
                    newMtg.MeetingStatus = OlMeetingStatus.olNonMeeting;
                    string endDT = null; ;
                    //check input para of startDT and endDT
                    if ((string.IsNullOrEmpty(startDT) || string.IsNullOrWhiteSpace(startDT)))
                    {
                        // With no start, the slot snaps to the next half hour and lasts 30
                        // minutes: at 10:12 the reminder runs 10:30 to 11:00, at 10:45 it runs
                        // 11:00 to 11:30. At 23:45, DateTime.Today.AddHours(24) rolls the start to
                        // midnight of the next day.
                        if (DateTime.Now.Minute >= 0 && DateTime.Now.Minute < 30)
                        {
                            startDT = (new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0)).ToString("g");
                            endDT = DateTime.Today.AddHours(DateTime.Now.Hour + 1).ToString("g");
                        }
                        else if (DateTime.Now.Minute >= 30 && DateTime.Now.Minute <= 59)
                        {
                            startDT = DateTime.Today.AddHours(DateTime.Now.Hour + 1).ToString("g");
                            endDT = DateTime.Today.AddHours(DateTime.Now.Hour + 1).AddMinutes(30).ToString("g");

                        }
                    }
                    else
                    {
                        // An explicit start is parsed with the current culture and rebuilt from
                        // its year-to-minute parts, so seconds drop away; 30 minutes are then
                        // added, so a start of 14:20:45 ends at 14:50.
                        DateTime dtAtExactTime = Convert.ToDateTime(startDT);
                        string dtYear = dtAtExactTime.ToString("yyyy");
                        string dtMonth = dtAtExactTime.ToString("MM");
                        string dtDay = dtAtExactTime.ToString("dd");
                        string dtHour = dtAtExactTime.ToString("HH");
                        string dtMinute = dtAtExactTime.ToString("mm");
                        endDT = (new DateTime(Convert.ToInt32(dtYear), Convert.ToInt32(dtMonth), Convert.ToInt32(dtDay), Convert.ToInt32(dtHour), Convert.ToInt32(dtMinute), 0)).ToString("g");
                        endDT = Convert.ToDateTime(endDT).AddMinutes(30).ToString("g");
                    }


                    // The chained assignment also records the subject in the static
                    // _CurrentMeetingSubject; a null subject is passed through as is.
                    newMtg.Subject = _CurrentMeetingSubject = strSubject;
                    // Start and end were kept as "g" strings, the current culture's short date and
                    // time, so this parse uses the same culture that formatted them.
                    newMtg.Start = Convert.ToDateTime(startDT);
                    newMtg.End = Convert.ToDateTime(endDT);
                    newMtg.ReminderSet = true;
                    newMtg.ReminderMinutesBeforeStart = 0;//reminder at exact time
                    newMtg.AllDayEvent = false;

                    // Type.Missing leaves the Modal argument at its default, so the window opens
                    // and the method returns without waiting for the user.
                    newMtg.Display(Type.Missing);
                }
                else if (strMeetingType.Contains("CreateMeeting"))
                {
                    // Marks the item as a meeting request so the user can invite recipients from
                    // the opened window.
                    newMtg.MeetingStatus = OlMeetingStatus.olMeeting;
                    string endDT = null;
                    //check input para of startDT and endDT
                    if ((string.IsNullOrEmpty(startDT) || string.IsNullOrWhiteSpace(startDT)))
                    {
                        // The default slot matches the reminder branch: 10:12 gives 10:30 to
                        // 11:00, and 10:45 gives 11:00 to 11:30.
                        if (DateTime.Now.Minute >= 0 && DateTime.Now.Minute < 30)
                        {
                            startDT = (new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0)).ToString("g");
                            endDT = DateTime.Today.AddHours(DateTime.Now.Hour + 1).ToString("g");
                        }
                        else if (DateTime.Now.Minute >= 30 && DateTime.Now.Minute <= 59)
                        {
                            startDT = DateTime.Today.AddHours(DateTime.Now.Hour + 1).ToString("g");
                            endDT = DateTime.Today.AddHours(DateTime.Now.Hour + 1).AddMinutes(30).ToString("g");

                        }
                    }
                    else
                    {
                        DateTime dtAtExactTime = Convert.ToDateTime(startDT);
                        string dtYear = dtAtExactTime.ToString("yyyy");
                        string dtMonth = dtAtExactTime.ToString("MM");
                        string dtDay = dtAtExactTime.ToString("dd");
                        string dtHour = dtAtExactTime.ToString("HH");
                        string dtMinute = dtAtExactTime.ToString("mm");
                        // With an explicit start, the end snaps to a half-hour mark 31 to 60
                        // minutes later: 14:20 ends at 15:00 (top of the hour plus one hour), and
                        // 14:40 ends at 15:30 (top of the hour plus 90 minutes).
                        if (Convert.ToInt32(dtMinute) >= 0 && Convert.ToInt32(dtMinute) < 30)
                        {
                            endDT = (new DateTime(Convert.ToInt32(dtYear), Convert.ToInt32(dtMonth), Convert.ToInt32(dtDay), Convert.ToInt32(dtHour), 0, 0)).AddHours(1).ToString("g");
                        }
                        else if (Convert.ToInt32(dtMinute) >= 30 && Convert.ToInt32(dtMinute) <= 59)
                        {
                            endDT = (new DateTime(Convert.ToInt32(dtYear), Convert.ToInt32(dtMonth), Convert.ToInt32(dtDay), Convert.ToInt32(dtHour), 0, 0)).AddMinutes(90).ToString("g");
                        }
                    }

                    newMtg.Subject = _CurrentMeetingSubject = strSubject;
                    newMtg.Start = Convert.ToDateTime(startDT);
                    newMtg.End = Convert.ToDateTime(endDT);
                    newMtg.ReminderSet = true;
                    newMtg.ReminderMinutesBeforeStart = 0;//reminder at exact time
                    newMtg.AllDayEvent = false;

                    newMtg.Display(Type.Missing); // Display Outlook Mtg frame
                }
                Logger.Instance.Info(nameof(AIMeetingController), "NewCreateAppointmentRemind", "Call Outlook and Create Appointment were success.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(AIMeetingController), "NewCreateAppointmentRemind", "Exception: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Splits a semicolon-separated name list, trims each entry and removes exact duplicates,
        /// so "a; b ;a" gives a and b. Null or empty input gives an empty list. Empty pieces, such
        /// as the one after a trailing semicolon, are kept as empty strings.
        /// </summary>
        public List<string> DoTrimLRSpace(string strAttendees)
        {
            List<string> lstTmp=new List<string>();
            try
            {
                // Because of the OR, only null and empty strings are skipped; a whitespace-only
                // string is split and comes back as one empty entry.
                if (!string.IsNullOrEmpty(strAttendees) || !string.IsNullOrWhiteSpace(strAttendees))
                {
                    var tmparry = strAttendees.Split(';'); //防止;号两端有空格
                    foreach (var strSubName in tmparry)
                    {
                        var strTmpSubName = strSubName.Trim();
                        lstTmp.Add(strTmpSubName);
                    }
                }
                //排除重名
                var hashSetTmp= new HashSet<string>(lstTmp);
                // HashSet uses the default ordinal, case-sensitive string equality, so "Ann" and
                // "ann" both stay. The list is refilled from the set, whose enumeration order need
                // not match the input.
                if (hashSetTmp.Count > 0)
                {
                    lstTmp.Clear();
                    lstTmp.AddRange(hashSetTmp);
                    return lstTmp;
                }              
                // Reached only when the list is empty, since a non-empty set returns above.
                Logger.Instance.Info(nameof(AIMeetingController), nameof(DoTrimLRSpace), "Successed");
                return lstTmp;
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(nameof(AIMeetingController), nameof(DoTrimLRSpace), "Failed for {0}", ex.Message);
                lstTmp.Clear();//针对通过switch来调用，一定要Clear
                return lstTmp;
            }            
        }

        /// <summary>
        /// Creates a follow-up meeting in a fresh Outlook Application object rather than the cached
        /// _oApp. The Lync status picks the form: NotRunning fills in recipients and subject,
        /// OtherState opens a meeting with only times and reminder, and any other status creates
        /// nothing and returns false.
        /// </summary>
        public bool CreateFollowUpMeetingRemind(string strAttendees = null, string strOrgnizer = null, string strSubject = null, string startDT = null, string endDT = null)
        {
            try
            {
                bool bRet = false;
                // The status is read once, and that single value decides the whole branch.
                var lyncStatus = LyncController.Instance.GetLyncStatus();
                if (lyncStatus == LyncStatus.NotRunning)//not run
                {
                    Application appOL = new Application();
                    var followUpMeeting = (AppointmentItem)appOL.CreateItem(OlItemType.olAppointmentItem);
                    followUpMeeting.MeetingStatus = OlMeetingStatus.olMeeting;

                    List<string> lstTmpAttendees = DoTrimLRSpace(strAttendees);
                    // No attendees, as from a null list, adds no recipients; a one-name list is
                    // replaced by the organizer; two or more are added in the set's order.
                    if (lstTmpAttendees.Count == 1)
                    {
                        followUpMeeting.Recipients.Add(strOrgnizer); // Cortana, the organizer of the meeting, must be an attendee, which means Cortana used in an online meeting where there is only one name in the attendees name list
                    }
                    else
                    {
                        for (var i = 0; i < lstTmpAttendees.Count; i++)
                        {
                            followUpMeeting.Recipients.Add(lstTmpAttendees[i]);
                        }
                    }
                    followUpMeeting.Subject = string.IsNullOrEmpty(strSubject) ? "后续会议" : strSubject;

                    // The final subject is the localized follow-up text alone, or the spoken
                    // subject joined to it with a plus sign, so "Budget" becomes "Budget+"
                    // followed by AIMeeting_FollowupSubject.
                    if (string.IsNullOrEmpty(strSubject) || string.IsNullOrWhiteSpace(strSubject))
                    {
                        strSubject = SpeechStrings.AIMeeting_FollowupSubject;
                    }
                    else
                    {
                        strSubject = string.Format("{0}+{1}", strSubject, SpeechStrings.AIMeeting_FollowupSubject);
                    }
                    followUpMeeting.Subject = strSubject; ;

                    //check input para of datatime and Cortana
                    if (string.IsNullOrEmpty(startDT) || string.IsNullOrWhiteSpace(startDT))
                    {
                        // Same default start as the appointment path: 10:12 starts at 10:30, and
                        // 10:45 starts at 11:00.
                        if (DateTime.Now.Minute >= 0 && DateTime.Now.Minute < 30)
                        {
                            startDT = (new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0)).ToString("g");
                        }
                        else if (DateTime.Now.Minute >= 30 && DateTime.Now.Minute <= 59)
                        {
                            startDT = DateTime.Today.AddHours(DateTime.Now.Hour + 1).ToString("g");
                        }
                    }
                    // Parsed with the current culture; a startDT that is not a date throws, and
                    // the catch returns false.
                    followUpMeeting.Start = Convert.ToDateTime(startDT);

                    // The default end is one hour after the default start: 10:12 gives an end of
                    // 11:30, and 10:45 gives 12:00. With an explicit start, the default end is
                    // one hour after that start.
                    if (string.IsNullOrEmpty(endDT) || string.IsNullOrWhiteSpace(endDT))
                    {
                        // An explicit end is used as given; only a missing one is derived from the
                        // start.
                        endDT = Convert.ToDateTime(startDT).AddHours(1).ToString("g");
                    }
                    followUpMeeting.End = Convert.ToDateTime(endDT);

                    followUpMeeting.ReminderSet = true;
                    followUpMeeting.ReminderMinutesBeforeStart = 0;//reminder at exact time
                    followUpMeeting.AllDayEvent = false;
                    // Resolves each recipient against the address book before the window opens;
                    // its bool result is not checked, so the window still opens with any
                    // unresolved names for the user to correct.
                    followUpMeeting.Recipients.ResolveAll();
                    followUpMeeting.Display(Type.Missing); //Display Outlook Mtg frame

                    bRet = true;
                }
                else if (lyncStatus == LyncStatus.OtherState)//run on
                {
                    // In this state the meeting gets no recipients and no subject; only start, end
                    // and reminder are set, using the same defaults as above.
                    Application appOL = new Application();
                    var followUpMeeting = (AppointmentItem)appOL.CreateItem(OlItemType.olAppointmentItem);

                    followUpMeeting.MeetingStatus = OlMeetingStatus.olMeeting;

                    //check input para of datatime and Cortana
                    if (string.IsNullOrEmpty(startDT) || string.IsNullOrWhiteSpace(startDT))
                    {
                        if (DateTime.Now.Minute >= 0 && DateTime.Now.Minute < 30)
                        {
                            startDT = (new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 30, 0)).ToString("g");
                        }
                        else if (DateTime.Now.Minute >= 30 && DateTime.Now.Minute <= 59)
                        {
                            startDT = DateTime.Today.AddHours(DateTime.Now.Hour + 1).ToString("g");
                        }
                    }
                    followUpMeeting.Start = Convert.ToDateTime(startDT);

                    if (string.IsNullOrEmpty(endDT) || string.IsNullOrWhiteSpace(endDT))
                    {
                        endDT = Convert.ToDateTime(startDT).AddHours(1).ToString("g");
                    }
                    followUpMeeting.End = Convert.ToDateTime(endDT);

                    followUpMeeting.ReminderSet = true;
                    followUpMeeting.ReminderMinutesBeforeStart = 0;//reminder at exact time
                    followUpMeeting.AllDayEvent = false;

                    followUpMeeting.Display(Type.Missing); // Display Outlook Mtg frame

                    bRet = true;
                }

                // bRet stays false only when the status matched neither branch.
                if (bRet)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(AIMeetingController), nameof(CreateFollowUpMeetingRemind), "Exception: {0}", ex.Message);
                return false;
            }
        }
        #endregion

        #region Action implement of AC
        private static void DoClickElement()
        {
        }
        /// <summary>
        /// Returns true when the reminder or meeting was created. The log entries are written
        /// under the follow-up handler's name.
        /// </summary>
        private bool OnCreateMeeting(string action, string subject, string datetime)
        {
            // IsAvaliable also creates _oApp, which CreateAppointmentRemind relies on, so this
            // check must come first.
            if (!Instance.IsAvaliable)//why outlook doens't opened?
            {//~ can't create meeting in outlook: Couldn't set up the meeting. Please try again in a moment...
                Logger.Instance.Error(ClassName, nameof(OnCreateFollowUpMeeting), "Failed");
                _prompt = SpeechStrings.AIMeeting_CreateAppointment_Failed;
                return false;
            }

            bool bProcessResult = false;
            // action is "CreateMeeting" or "CreateReminder" here; subject and datetime come
            // straight from the request and may be null or a lone space.
            bProcessResult = Instance.CreateAppointmentRemind(action, subject, datetime);

            if (bProcessResult)
            {//~ got it. i will pass Reminder to your outlook and tell you when the meeting is coming
                Logger.Instance.Info(ClassName, nameof(OnCreateFollowUpMeeting), "Successed.");
                // The success prompt depends on an exact, case-insensitive match with
                // "CreateReminder"; any other action gets the meeting prompt.
                _prompt = action.Equals("CreateReminder", StringComparison.OrdinalIgnoreCase) ? SpeechStrings.AIMeeting_CreateAppointment : SpeechStrings.AIMeeting_CreateMeeting;
                return true;
            }
            _prompt = SpeechStrings.AIMeeting_CreateAppointment_Failed;
            return false;
        }

        /// <summary>
        /// Asks the event subscriber for the current online meeting's attendees, organizer and
        /// subject, then builds the follow-up from them; the subject argument is replaced by the
        /// one the subscriber returns.
        /// </summary>
        private bool OnCreateFollowUpMeeting(string action, string subject = null, string datetime = null)
        {
            // Checked even though CreateFollowUpMeetingRemind opens its own Application, so
            // Outlook without a default profile fails early with the follow-up prompt.
            if (!Instance.IsAvaliable)//why outlook doens't opened?
            {//~ can't create meeting in outlook: Couldn't set up the meeting. Please try again in a moment...
                Logger.Instance.Error(ClassName, nameof(OnCreateFollowUpMeeting), "Failed");
                _prompt = SpeechStrings.AIMeeting_Followup_Failed;
                return false;
            }
            // ReturnVal starts as a failure value, so having no subscriber, or one that leaves it
            // untouched, ends in the failure branch.
            AIMeetingMessageInfo _info = new AIMeetingMessageInfo
            {
                MeetingAction = "FollowUpMeeting",
                GetAttendees = null,
                GetOrganizer = null,
                ReturnVal = AIMeetingReVal.FailedJoinMeetingDefault
            };
            AIMeetingModuleEvent?.Invoke(_info, new AIMeetingModuleEventArgs { Info = _info, SerialNum = 0 });//通知有msg

            // SucceedJoinMeeting is the success code for every module action, this follow-up
            // lookup included.
            if (_info.ReturnVal == AIMeetingReVal.SucceedJoinMeeting)
            {
                Attendees = _info.GetAttendees;
                Organizer = _info.GetOrganizer;
                subject = _info.GetSubject;
                // datetime becomes the start; the end is left null, so the follow-up lasts one
                // hour from that start.
                bool bProcessResult = Instance.CreateFollowUpMeetingRemind(Attendees, Organizer, subject, datetime, null);
                if (bProcessResult)
                {//~ i am setting up follow up meeting in outlook for you
                    _prompt = SpeechStrings.AIMeeting_Followup;
                    return true;
                }
                else
                {
                    _prompt = SpeechStrings.AIMeeting_Followup_Failed;
                    return false;
                }
            }
            else if (_info.ReturnVal == AIMeetingReVal.NoOnlineMeeting)
            {
                _prompt = SpeechStrings.AIMeeting_NoOnlineMeeting;////~ There is currently no online meeting.
                return false;
            }
            else//other reason
            {
                _prompt = SpeechStrings.AIMeeting_Followup_Failed;
                return false;
            }
        }

        /// <summary>
        /// Forwards a join request with the chosen ordinal to the subscriber and maps its ReturnVal
        /// to a prompt; on success the returned attendees and organizer are kept in the static
        /// fields.
        /// </summary>
        private bool OnJoinMeeting(string action, int nSelectFewMeeting)
        {
            try
            {
                AIMeetingMessageInfo _info = new AIMeetingMessageInfo
                {
                    MeetingAction = action,
                    SelectFewMeeting = nSelectFewMeeting,
                    ReturnVal = AIMeetingReVal.FailedJoinMeetingDefault
                };
                AIMeetingModuleEvent?.Invoke(_info, new AIMeetingModuleEventArgs { Info = _info, SerialNum = 0 });//通知有msg

                if (_info.ReturnVal == AIMeetingReVal.SucceedJoinMeeting)
                {
                    Attendees = _info.GetAttendees;
                    Organizer = _info.GetOrganizer;
                    _prompt = SpeechStrings.AIMeeting_Join;
                    return true;
                }
                else if (_info.ReturnVal == AIMeetingReVal.PossibleSeveralMeetingAndNoMatchOne)
                {
                    _prompt = SpeechStrings.AIMeeting_IncorrectMeeting;
                    return false;
                }
                else if (_info.ReturnVal == AIMeetingReVal.NoOnlineMeeting)
                {
                    _prompt = SpeechStrings.AIMeeting_NoOnlineMeeting;
                    return false;
                }
                else//other reason
                {
                    _prompt = SpeechStrings.AIMeeting_Join_Failed;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception leaves _prompt as it was before the call, which, coming from
                // PopupAIMeetingResponse, is the generic error response.
                Logger.Instance.Error(ClassName, nameof(OnJoinMeeting), "Failed for {0}", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Same round trip as OnJoinMeeting, but nothing is stored; success is also signalled by
        /// SucceedJoinMeeting.
        /// </summary>
        private bool OnRejectMeeting(string action, int nSelectFewMeeting = 0)
        {
            try
            {
                AIMeetingMessageInfo _info = new AIMeetingMessageInfo
                {
                    MeetingAction = action,
                    SelectFewMeeting = nSelectFewMeeting,
                    ReturnVal = AIMeetingReVal.FailedJoinMeetingDefault
                };
                AIMeetingModuleEvent?.Invoke(_info, new AIMeetingModuleEventArgs { Info = _info, SerialNum = 0 });//通知有msg

                if (_info.ReturnVal == AIMeetingReVal.SucceedJoinMeeting)
                {
                    _prompt = SpeechStrings.AIMeeting_Reject;
                    return true;
                }
                else if (_info.ReturnVal == AIMeetingReVal.NoOnlineMeeting)
                {
                    _prompt = SpeechStrings.AIMeeting_NoOnlineMeeting;
                    return false;
                }
                else//other reason
                {
                    _prompt = SpeechStrings.AIMeeting_Reject_Failed;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(OnRejectMeeting), "Failed for {0}", ex.Message);
            }
            return false;
        }
        #endregion
        //UIAutomation
        private static readonly UIAutomationClient.IUIAutomationCondition conditionNameMsoDockTop = UIAHelper.Automation.CreatePropertyConditionEx(UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, "MsoDockTop", UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
        /// <summary>
        /// Localized name conditions, rebuilt by InitializeUsingAppLanguage whenever CurrentCulture
        /// changes, and null until then.
        /// </summary>
        private static UIAutomationClient.IUIAutomationCondition conditionNameDraw;
        private static UIAutomationClient.IUIAutomationCondition conditionNameDrawWithTouch;
        private static UIAutomationClient.IUIAutomationCondition conditionNameEraser;
        private static UIAutomationClient.IUIAutomationCondition conditionNameLassoSelect;
        private static UIAutomationClient.IUIAutomationCondition conditionNameLowerRibbon;
        private static UIAutomationClient.IUIAutomationCondition conditionNamePen;
        private static UIAutomationClient.IUIAutomationCondition conditionNamePens;
        private static UIAutomationClient.IUIAutomationCondition conditionNameShowTheRibbon;
        /// <summary>
        /// Composite conditions, built from the name conditions in the same rebuild.
        /// </summary>
        private static UIAutomationClient.IUIAutomationCondition conditionPensOrDrawMenuItem;
        private static UIAutomationClient.IUIAutomationCondition conditionPenOrDrawButton;
        #region AI Meeting for CN，保证出错，程序不Crash
        /// <summary>
        /// The whole flow runs inside one try block, so any failure, such as a bad ordinal or a
        /// missing window element, turns into an Error result instead of an exception. A meeting
        /// handler that fails ends the request with its own prompt; the ribbon steps run only after
        /// it succeeds, and Success gives the handler's prompt.
        /// </summary>
        public static async Task<Tuple<ProcessResult, string>> PopupAIMeetingResponse(WindowWrapper w, DCCSResponseData dccsData)
        {
            try
            {
                Logger.Instance.Info("process", "DccsService", "start function PopupAIMeetingResponse.");

                var action = dccsData.Action;
                // A blank action ends with Error and the reject prompt, before any property or
                // culture work.
                if (string.IsNullOrWhiteSpace(action))
                {
                    return new Tuple<ProcessResult, string>(ProcessResult.Error, SpeechStrings.AIMeeting_Reject);
                }
                //initialise resource of Localization
                CurrentCulture = GetAppLang.GetOffice16Language();
                // Each property is the first value under the first key that matches
                // case-insensitively, or null when the key is absent; a key present with an empty
                // value list throws here.
                var date = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(PropertyNames.Date, StringComparison.OrdinalIgnoreCase))?.Values?[0];
                var time = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(PropertyNames.Time, StringComparison.OrdinalIgnoreCase))?.Values?[0];
                var timeslot = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(PropertyNames.TimeSlot, StringComparison.OrdinalIgnoreCase))?.Values?[0];
                var topic = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(PropertyNames.Topic, StringComparison.OrdinalIgnoreCase))?.Values?[0];
                var ord = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(PropertyNames.Ordinal, StringComparison.OrdinalIgnoreCase))?.Values?[0];
                //DO BUSINESS of AIMeeting
                // A handler that ends without a prompt of its own leaves the error response.
                Instance._prompt = SpeechStrings.ErrorResponse;
                // Starts true, so an action matching no case skips the failure return, goes on to
                // the ribbon steps and ends in Success with the error response still in _prompt.
                bool bHandled = true;
                switch (action)
                {
                    case "CreateMeeting"://CreateAppointment
                    case "CreateReminder":
                        // Date and time are joined with a space; when both are missing the string
                        // is a single space, which the create methods treat as no start and
                        // replace with the next half hour.
                        bHandled = Instance.OnCreateMeeting(action, topic, date + " " + time);
                        break;
                    case "CreateFollowUpMeeting":
                        bHandled = Instance.OnCreateFollowUpMeeting(action, topic, date + " " + time);
                        break;
                    case "JoinMeeting":
                        // The ordinal is passed on as nSelectFewMeeting; the event subscriber
                        // decides which meeting it selects.
                        bHandled = Instance.OnJoinMeeting(action, int.Parse(ord));
                        break;
                    case "RejectMeeting":
                        bHandled = Instance.OnRejectMeeting(action, int.Parse(ord));
                        break;
                    default:
                        break;
                }
                // A handler that returns false has already set its own prompt, so the result is
                // Failure rather than Error, and the window is left untouched.
                if (!bHandled)
                {
                    return new Tuple<ProcessResult, string>(ProcessResult.Failure, Instance._prompt);
                }

                // Final Delay
                await Task.Delay(100);

                IUIAutomationElement elementWindow = null;
                // The window handle comes from the caller's WindowWrapper; this element is the
                // root of every search below.
                elementWindow = UIAHelper.Automation.ElementFromHandle(w.WindowHandle);

                // The raw view walker visits children and siblings that the control and content
                // views would hide.
                IUIAutomationTreeWalker walker = UIAHelper.Automation.RawViewWalker;

                // Looks only at the window and its direct children for the docked command bar
                // area; its absence is taken to mean the ribbon is collapsed.
                var ribbons = elementWindow.FindFirst(UIAutomationClient.TreeScope.TreeScope_Element | UIAutomationClient.TreeScope.TreeScope_Children, conditionNameMsoDockTop);
                if (ribbons == null)//NOt show the ribbon
                {
                    IUIAutomationElement eleShowTheRibbonTab = null;
                    // Walks each top-level child and searches its descendants until a Show the
                    // Ribbon element turns up. If none is found, or it lacks the expand/collapse
                    // pattern, the flow goes on without expanding.
                    IUIAutomationElement elementTmp = walker.GetFirstChildElement(elementWindow);
                    while (eleShowTheRibbonTab == null && elementTmp != null)
                    {
                        eleShowTheRibbonTab = elementTmp.FindFirst(UIAutomationClient.TreeScope.TreeScope_Descendants, conditionNameShowTheRibbon);
                        elementTmp = walker.GetNextSiblingElement(elementTmp);
                    }
                    if (eleShowTheRibbonTab != null)
                    {
                        var eleShowTheRibbon1 = (UIAutomationClient.IUIAutomationExpandCollapsePattern)eleShowTheRibbonTab.GetCurrentPattern(UIAutomationClient.UIA_PatternIds.UIA_ExpandCollapsePatternId);
                        if (eleShowTheRibbon1 != null)
                        {
                            eleShowTheRibbon1.Expand();
                        }
                    }
                }
                else
                {
                    // Follows only first children down from the dock area, so a single branch is
                    // examined; the loop ends at the first match or at an element with no
                    // children.
                    while (ribbons != null)
                    {
                        // An exact, case-sensitive name comparison, unlike the case-insensitive
                        // condition used in the other branch.
                        if (ribbons.CurrentName == Evritra.Voice.Localization.UIAutomation.EditTool.Show_the_Ribbon)
                        {
                            var eleShowTheRibbon = (UIAutomationClient.IUIAutomationExpandCollapsePattern)ribbons.GetCurrentPattern(UIAutomationClient.UIA_PatternIds.UIA_ExpandCollapsePatternId);
                            if (eleShowTheRibbon != null)
                            {
                                eleShowTheRibbon.Expand();
                            }
                            break;
                        }
                        ribbons = walker.GetFirstChildElement(ribbons);
                    }
                }

                //added select tab
                var tabs = elementWindow.FindFirst(UIAutomationClient.TreeScope.TreeScope_Subtree, UIAHelper.conditionTabItem);
                // Only the first tab item is searched for, and the rest are reached as its
                // siblings, so the list holds the tabs sharing that first tab's parent.
                if (tabs == null)
                {
                    var prompt = SpeechStrings.AIMeeting_ButtonNotAvailable;
                    return new Tuple<ProcessResult, string>(ProcessResult.Error, prompt);
                }
                List<IUIAutomationElement> lstElements = new List<IUIAutomationElement>();
                while (tabs != null)
                {
                    lstElements.Add(tabs);
                    tabs = walker.GetNextSiblingElement(tabs);
                }

                // mTarEle is the Appointment or Meeting tab and mCurElePattern the tab already
                // selected; comparing the two avoids a redundant Select.
                IUIAutomationElement mTarEle = null;//find tab of appointment or metting
                UIAutomationClient.IUIAutomationSelectionItemPattern mTarElePattern = null;
                UIAutomationClient.IUIAutomationElement mCurElePattern = null;//用于最后审核是否被点击过了
                foreach (var item in lstElements)
                {
                    if (item == null) { continue; }
                    //tab的pattern是SelectionItem
                    var pattern = (UIAutomationClient.IUIAutomationSelectionItemPattern)item.GetCurrentPattern(UIAutomationClient.UIA_PatternIds.UIA_SelectionItemPatternId);
                    if (pattern == null) { continue; }

                    // CurrentIsSelected is a COM BOOL, so any non-zero value means selected.
                    if (pattern.CurrentIsSelected != 0)
                    {
                        mCurElePattern = item;
                    }
                    // The localized titles are read on every pass. CompareTo is culture-sensitive
                    // and case-sensitive, and if several tabs match, the last one wins.
                    var strTitleOfApplicastion1 = AutomationResource.GetString("AIMeeting_Title_Appointment", CurrentCulture);//"Appointment"
                    var strTitleOfApplicastion2 = AutomationResource.GetString("AIMeeting_Title_Meeting", CurrentCulture);//"Meeting"
                    if ((item.CurrentName.CompareTo(strTitleOfApplicastion1) == 0) || (item.CurrentName.CompareTo(strTitleOfApplicastion2) == 0))
                    {
                        mTarElePattern = pattern;
                        mTarEle = item;
                    }
                }
                // With neither an Appointment nor a Meeting tab there is no item window to work
                // in, so Error is returned with the button-not-available prompt.
                if (mTarEle == null)//tab of appointment or meeting
                {
                    var prompt = SpeechStrings.AIMeeting_ButtonNotAvailable;
                    return new Tuple<ProcessResult, string>(ProcessResult.Error, prompt);
                }

                // Selects only when the target tab is not already selected; the 100 ms wait gives
                // the ribbon time to redraw before its buttons are searched.
                if (!((mCurElePattern != null) && (mCurElePattern == mTarEle)))
                {
                    mTarElePattern.Select();

                    //final delay
                    await Task.Delay(100);
                }

                //check result of user requested Tool state
                var eleLowerRibbon = elementWindow.FindFirst(UIAutomationClient.TreeScope.TreeScope_Subtree, conditionNameLowerRibbon);
                // Task.Run with a task-returning lambda yields the inner result, so this awaits
                // the tool result itself while the search runs off the caller's thread. The
                // response is Success with the handler's prompt whatever that result is.
                var resultSelectRequestedTool = await Task.Run(() => SelectRequestedTool(elementWindow, eleLowerRibbon));

                //finished transaction
                elementWindow = null;
                var dataResult = new Tuple<ProcessResult, string>(ProcessResult.Success, Instance._prompt);

                return dataResult;
            }
            catch (Exception ex)
            {
                // Every exception, from property parsing through the UI Automation calls, ends
                // here with the configuration-changed prompt, and nothing is logged.
                var prompt = SpeechStrings.Error_InternalConfigurationChanged;
                return new Tuple<ProcessResult, string>(ProcessResult.Error, prompt);
            }
        }

        /// <summary>
        /// Invokes the first button, split button or list item whose name equals the localized
        /// AIMeeting_Button text. The search covers the lower ribbon when it was found, otherwise
        /// the whole window.
        /// </summary>
        private static async Task<SetEditToolResult> SelectRequestedTool(UIAutomationClient.IUIAutomationElement elementWindow, UIAutomationClient.IUIAutomationElement lowerRibbon)
        {
            UIAutomationClient.IUIAutomationElementArray element_listAll = null;
            if (lowerRibbon == null)
            {
                element_listAll = elementWindow.FindAll(UIAutomationClient.TreeScope.TreeScope_Descendants, UIAHelper.conditionButtonOrSplitButtonOrControlListItem);
            }
            else
            {
                element_listAll = lowerRibbon.FindAll(UIAutomationClient.TreeScope.TreeScope_Descendants, UIAHelper.conditionButtonOrSplitButtonOrControlListItem);
            }
            // The only result reported as a failure; no match, or a match without an invoke
            // pattern, both fall through to DesiredToolSelected.
            if (element_listAll == null)
            {
                return SetEditToolResult.CouldNotGetListElements;
            }

            for (int i = 0; i < element_listAll.Length; i++)
            {
                var t = element_listAll.GetElement(i);
                var strname = t?.CurrentName;
                // Read on every iteration, but the value depends only on CurrentCulture, which
                // stays fixed during the loop.
                var kID = AutomationResource.GetString("AIMeeting_Button", CurrentCulture);
                // A null element or name makes this call throw; the exception travels through the
                // awaited task into the caller's catch.
                if (strname.CompareTo(kID) == 0)
                {
                    var item = (UIAutomationClient.IUIAutomationInvokePattern)t.GetCurrentPattern(UIAutomationClient.UIA_PatternIds.UIA_InvokePatternId);

                    if (item != null)
                    {
                        // Invoke presses the button, and the 50 ms pause gives Outlook time to
                        // react before the result is reported.
                        item.Invoke();
                        await Task.Delay(50);
                        return SetEditToolResult.DesiredToolSelected;
                    }
                    else
                    {
                        // A matching element without the invoke pattern is logged, and the search
                        // goes on with later elements.
                        Logger.Instance.Debug(ClassName, nameof(SelectRequestedTool), "\tMatched tool has none of the expected patterns available...");
                    }
                }
            }
            return SetEditToolResult.DesiredToolSelected;
        }

        #endregion

        /// <summary>
        /// Results of tool selection, with explicit numbers so each value stays fixed;
        /// SelectRequestedTool returns only CouldNotGetListElements and DesiredToolSelected.
        /// </summary>
        public enum SetEditToolResult
        {
            ApplicationHasNoTabElements = 0,
            CouldNotFindAnyPenColors = 1,
            CouldNotGetListElements = 2,
            CouldNotSelectPenColor = 3,
            DesiredColorNotFound = 4,
            DesiredSizeSelected = 5,
            DesiredToolAlreadySelected = 6,
            DesiredToolSelected = 7,
            DrawTabNotEnabled = 8,
            ShowRibbonPatternNotAvailable = 9,
            ShowRibbonTabNotAvailable = 10,
            ShowRibbonTabNull = 11,
            ToolNotAvailable = 12,
            UnableToSelectRequestedTool = 13,
            CouldNotFindDrawButton = 14,
            CouldNotFindEraserButton = 15,
            CouldNotFindAnyEraserTypes = 16
        };
    }
}
