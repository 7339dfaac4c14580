/*
 * Polls the calendar every ten seconds for meetings in progress, publishes them to subscribers and
 * announces them by speech, and also relays Lync conversation removals. One lazily created
 * controller owns a timer: Initial builds it and subscribes to LyncController, StartMonitor and
 * StopMonitor switch it on and off, and Uninitial tears both down. Each tick first makes sure the
 * Lync client is running, starting and minimizing it if it is installed. It then turns
 * OutlookController appointments into LyncMeetingInfo objects, raises OnLyncMeetingUpcoming and
 * speaks a summary whose completion can wake voice input. The other public methods wrap
 * OutlookController or LyncController calls, map their data into LyncMeetingInfo values, and log
 * and absorb exceptions.
 */
using Evritra.Voice.ActionEngine;
using Evritra.Voice.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Automation;
using Timer = System.Timers.Timer;
using Microsoft.Win32;
using Microsoft.Lync.Model.Conversation;
using System.Text;

namespace Evritra.Voice.VoiceViewModel.ViewModel.LyncMeeting
{
    using Localization = Evritra.Voice.Localization.PresenterDisplay.StringResources;
    /// <summary>
    /// Reached only through Instance. The timer members are usable only between Initial and
    /// Uninitial.
    /// </summary>
    internal class LyncMeetingController
    {
        /// <summary>
        /// Type name, passed as the source tag to every Logger call in this class.
        /// </summary>
        private static string ClassName = typeof(LyncMeetingController).Name;
        /// <summary>
        /// Binds the Windows INI reader from kernel32 and resolves the DLL only from the System32
        /// directory.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetPrivateProfileString(
              string section, //最上面的[Setting]
              string key,   //value前面的key
              string def,    //如果getPrivateProfileString失败的话，会返回这个
              StringBuilder retval, //读出来会放到这里面，这是一个ref，必须要有初始值
              int size,       //max value
              string filePath);  //ini文件的路径
        /// <summary>
        /// Raised on the timer's thread-pool thread once per tick whenever the appointment query
        /// returns a list, even an empty one. Each event carries a freshly built snapshot.
        /// </summary>
        public event EventHandler<LyncMeetingEventArgs> OnLyncMeetingUpcoming;
        /// <summary>
        /// Re-raised from LyncController's conversation-removed event, with this controller as
        /// sender and the original arguments passed through.
        /// </summary>
        public event EventHandler<ConversationManagerEventArgs> OnLyncMeetingRemoved;

        /// <summary>
        /// Instance uses double-checked locking on _sLock, so concurrent first calls still create
        /// only one controller.
        /// </summary>
        private static LyncMeetingController _sInstance;
        private static object _sLock = new object();
        /// <summary>
        /// Null until Initial runs. StartMonitor and StopMonitor skip it while it is null.
        /// </summary>
        private Timer LyncMeetingMonitorTimer;
        /// <summary>
        /// Replaced rather than changed on each successful tick, so an Info object already handed
        /// to subscribers keeps its contents.
        /// </summary>
        private LyncMeetingInfos CurrentMeetingInfo;
        public static LyncMeetingController Instance
        {
            get
            {
                // The outer check avoids taking the lock once the instance exists. The inner check
                // stops a thread that was waiting on the lock from creating a second instance.
                if (null == _sInstance)
                {
                    lock (_sLock)
                    {
                        if (null == _sInstance)
                        {
                            _sInstance = new LyncMeetingController();
                        }
                    }
                }

                return _sInstance;
            }
        }

        private LyncMeetingController()
        {
            // Starts with an empty snapshot, so the field is not null before the first tick.
            CurrentMeetingInfo = new LyncMeetingInfos();
        }

        /// <summary>
        /// Must run before StartMonitor. Calling it again builds a new timer and adds another
        /// LyncController subscription, so removals would then be forwarded twice.
        /// </summary>
        public void Initial()
        {
            LyncMeetingMonitorTimer = new Timer();
            // Interval is in milliseconds, so the timer ticks every 10 seconds, and AutoReset
            // keeps it repeating until it is stopped. Ticking begins only at StartMonitor.
            LyncMeetingMonitorTimer.Interval = 10000;
            LyncMeetingMonitorTimer.AutoReset = true;
            LyncMeetingMonitorTimer.Elapsed += LyncMeetingMonitor;

            LyncController.Instance.OnLyncConversationRemoved += LyncMeetingRemoved;
        }

        /// <summary>
        /// Detaches the tick handler before stopping and disposing the timer, then removes the
        /// LyncController subscription that Initial added.
        /// </summary>
        public void Uninitial()
        {
            if (null != LyncMeetingMonitorTimer)
            {
                LyncMeetingMonitorTimer.Elapsed -= LyncMeetingMonitor;
                LyncMeetingMonitorTimer.Stop();
                LyncMeetingMonitorTimer.Dispose();
            }
            LyncController.Instance.OnLyncConversationRemoved -= LyncMeetingRemoved;
        }

        public bool StartMonitor()
        {
            bool result = true;
            try
            {
                // The Enabled check makes repeated calls harmless. If Initial has not run, nothing
                // starts, but the method still logs a start and returns true.
                if (null != LyncMeetingMonitorTimer && !LyncMeetingMonitorTimer.Enabled)
                {
                    LyncMeetingMonitorTimer.Start();
                }
                Logger.Instance.Info(ClassName, "StartMonitor()", "Lync meeting reminder start.");
            }
            catch (Exception ex)
            {
                result = false;
                Logger.Instance.Error(ClassName, "StartMonitor()", "Lync meeting reminder start failed " +
                    "and exception is" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Pauses ticking without disposing the timer, so StartMonitor can resume it. Returns false
        /// only if Stop throws.
        /// </summary>
        public bool StopMonitor()
        {
            bool result = true;
            try
            {
                if (null != LyncMeetingMonitorTimer)
                {
                    if (LyncMeetingMonitorTimer.Enabled)
                    {
                        LyncMeetingMonitorTimer.Stop();
                    }
                }
                Logger.Instance.Info(ClassName, "StopMonitor()", "Lync meeting reminder stop.");
            }
            catch (Exception ex)
            {
                result = false;
                Logger.Instance.Error(ClassName, "StopMonitor()", "Lync meeting reminder stop failed " +
                    "and the exception is " + ex.Message);
            }
            return result;
        }

        public LyncStatus GetCurrentLyncStatus()
        {
            // Starts as NotAvailable and falls back to it on any exception, so callers always get
            // a status value.
            LyncStatus status = LyncStatus.NotAvailable;
            try
            {
                status = LyncController.Instance.GetLyncStatus();
                Logger.Instance.Info(ClassName, "GetCurrentLyncStaus()", "Current lync status is {0}.",
                    status.ToString());
            }
            catch (Exception ex)
            {
                status = LyncStatus.NotAvailable;
                Logger.Instance.Error(ClassName, "GetCurrentLyncStaus()", "Exception message is {0}.",
                    ex.Message);
            }
            return status;
        }

        /// <summary>
        /// Join the specific meeting by the given meeting url.
        /// </summary>
        /// <param name="meetingUrl">The meeting url requested</param>
        /// <returns>True or false</returns>
        public bool JoinLyncMeeting(string meetingUrl)
        {
            bool result = true;
            try
            {
                // OutlookController decides whether the URL can be joined as a Lync meeting.
                result = OutlookController.Instance.JoinMeeting(meetingUrl);
                if (!result)
                {
                    // On false, the user hears a spoken prompt saying the selection is not a Lync
                    // meeting and asking them to choose again. An exception returns false without
                    // any speech.
                    string message = string.Format("您选择的不是Lync会议，请重新选择！");
                    ViewModelManager.Instance.TextSpeechStart(message);
                }
                else
                {
                    Logger.Instance.Info(ClassName, "JoinLyncMeeting", "JoinLyncMeeting result is {0}.",
                        result.ToString());
                }
            }
            catch (Exception ex)
            {
                result = false;
                Logger.Instance.Error(ClassName, "JoinLyncMeeting(string meetingUrl)",
                    "Exception message is {0}.", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Get current lync meeting information.
        /// </summary>
        /// <returns>The information of current lync meeting.</returns>
        public LyncMeetingInfo GetCurrentLyncMeeting(bool getDetails = false)
        {
            try
            {
                Logger.Instance.Info(ClassName, "GetCurrentLyncMeeting()", "GetCurrentLyncMeeting begin.");
                // A null or empty URL means there is no active Lync meeting, and the method
                // returns null.
                string lyncMeetingUrl = LyncController.Instance.GetCurrentLyncMeetingUrl();
                if (!string.IsNullOrEmpty(lyncMeetingUrl))
                {
                    Logger.Instance.Info(ClassName, "GetCurrentLyncMeeting()",
                        "Current lync meeting url is {0}.", lyncMeetingUrl);
                    // With details, the active URL is matched case-insensitively as a substring of
                    // each of today's Lync meeting URLs, and the first hit is returned. For
                    // example, an active "Meet/ABC" matches a stored "meet/abc/extra". If nothing
                    // matches, the method falls through to null. Without details, only the URL is
                    // filled in.
                    if (getDetails)
                    {
                        List<LyncMeetingInfo> meetingInfoList = GetAllDayLyncMeetings();
                        foreach (LyncMeetingInfo info in meetingInfoList)
                        {
                            if (info.OnlineMeetingUrl.ToLower().Contains(lyncMeetingUrl.ToLower()))
                            {
                                return info;
                            }
                        }
                    }
                    else
                    {
                        return new LyncMeetingInfo() { OnlineMeetingUrl = lyncMeetingUrl };
                    }
                }
                    
                return null;

            }
            catch (Exception ex)
            {
                // A failure is logged and reported as null, which is the same result as having no
                // meeting.
                Logger.Instance.Error(ClassName, "GetCurrentLyncMeeting()",
                    "GetCurrentLyncMeeting failed and the exception is {0}.", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Each of today's Lync appointments becomes a LyncMeetingInfo with attendees, organizer,
        /// subject, location, times and URL. If an exception occurs, the entries added before it
        /// are still returned.
        /// </summary>
        public List<LyncMeetingInfo> GetAllDayLyncMeetings()
        {
            List<LyncMeetingInfo> result = new List<LyncMeetingInfo>();
            try
            {
                Logger.Instance.Info(ClassName, "GetUpcomingMeetingInfo()", "GetAllDayLyncMeetings begin.");
                List<AppointmentData> lyncsMeetings = OutlookController.Instance.GetAllDayLyncMeetings();
                foreach (AppointmentData meetingData in lyncsMeetings)
                {
                    LyncMeetingInfo info = new LyncMeetingInfo();
                    info.Attendees = meetingData.Attendees;
                    info.Organizer = meetingData.Organizer;
                    info.Subject = meetingData.Subject;
                    info.Location = meetingData.Location;
                    info.StartTime = meetingData.Start;
                    info.EndTime = meetingData.End;
                    info.OnlineMeetingUrl = meetingData.ConferenceUrl;
                    result.Add(info);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetAllDayLyncMeetings()",
                    "GetAllDayLyncMeetings fialed and exception is {0}.", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Covers all of today's appointments, not only Lync ones, and copies only subject,
        /// location and times, so OnlineMeetingUrl is never set.
        /// </summary>
        public List<LyncMeetingInfo> GetAllDayMeetings()
        {
            List<LyncMeetingInfo> result = new List<LyncMeetingInfo>();
            try
            {
                List<AppointmentData> allDayAppointments = OutlookController.Instance.GetAllDayAppointments();
                foreach (AppointmentData meetingData in allDayAppointments)
                {
                    LyncMeetingInfo info = new LyncMeetingInfo();
                    info.Subject = meetingData.Subject;
                    info.Location = meetingData.Location;
                    info.StartTime = meetingData.Start;
                    info.EndTime = meetingData.End;
                    result.Add(info);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetAllDayMeetings()",
                    "GetAllDayMeetings fialed and exception is {0}.", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Same mapping as GetAllDayLyncMeetings, but limited to the rest of today and without
        /// attendees or organizer.
        /// </summary>
        public List<LyncMeetingInfo> GetLyncMeetingsFromNowofDay()
        {
            List<LyncMeetingInfo> result = new List<LyncMeetingInfo>();
            try
            {
                List<AppointmentData> lyncMeetings = OutlookController.Instance.GetLyncMettingsFromNowOfDay();
                foreach (AppointmentData meetingData in lyncMeetings)
                {
                    LyncMeetingInfo info = new LyncMeetingInfo();
                    info.Subject = meetingData.Subject;
                    info.Location = meetingData.Location;
                    info.StartTime = meetingData.Start;
                    info.EndTime = meetingData.End;
                    info.OnlineMeetingUrl = meetingData.ConferenceUrl;
                    result.Add(info);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetLyncMeetingsFromNowofDay()",
                    "GetLyncMeetingsFromNowofDay fialed and exception is {0}.", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// The rest of today's appointments of any kind, with only subject, location and times
        /// copied.
        /// </summary>
        public List<LyncMeetingInfo> GetMeetingsFromNowofDay()
        {
            List<LyncMeetingInfo> result = new List<LyncMeetingInfo>();
            try
            {
                List<AppointmentData> meetings = OutlookController.Instance.GetAppointmentsFromNowOfDay();
                foreach (AppointmentData meetingData in meetings)
                {
                    LyncMeetingInfo info = new LyncMeetingInfo();
                    info.Subject = meetingData.Subject;
                    info.Location = meetingData.Location;
                    info.StartTime = meetingData.Start;
                    info.EndTime = meetingData.End;
                    result.Add(info);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetMeetingsFromNowofDay()",
                    "GetMeetingsFromNowofDay fialed and exception is {0}.", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Runs when a spoken summary ends. Voice input is woken only if speech completed and the
        /// callback text parses into a message whose Content is also MsgFinishReason.Completed. A
        /// failed parse, a null message or other content does nothing.
        /// </summary>
        private void BroadcastCallback(MsgFinishReason reason, string text)
        {
            try
            {
                if (reason == MsgFinishReason.Completed)
                {
                    Logger.Instance.Info(ClassName, "BroadcastCallback()",
                        "BroadcastCallback successed.");
                    ClientMessageCallback message;
                    if (MessageParser.ParseStringToClientMessageCallback(text, out message))
                    {
                        if (null != message)
                        {
                            if (message.Content is MsgFinishReason)
                            {
                                MsgFinishReason result = (MsgFinishReason)(message?.Content);
                                if (result == MsgFinishReason.Completed)
                                {
                                    ViewModelManager.Instance.Wakeup(true, ACTIVATION_TYPE.VOICE);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "BroadcastCallback()",
                    "BroadcastCallback fialed and exception is {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Broadcast the number of current meetings and of lync meetings among them.
        /// </summary>
        /// <param name="MeetingInfo">Current meetings infos.</param>
        private void LyncMeetingTTS(LyncMeetingInfos MeetingInfo)
        {
            try
            {
                int noLyncMeetingCount = 0, lyncMeetingCount = 0;
                // Meetings with a null, empty or whitespace URL count as plain, and all others
                // count as Lync. This is the same rule LyncMeetingMonitor uses for IsLyncMetting.
                foreach (LyncMeetingInfo info in MeetingInfo.MeetingInfos)
                {
                    if (string.IsNullOrWhiteSpace(info.OnlineMeetingUrl))
                    {
                        noLyncMeetingCount++;
                    }
                    else
                    {
                        lyncMeetingCount++;
                    }
                }

                // Only meetings without lync.
                if (noLyncMeetingCount >= 1 && lyncMeetingCount == 0)
                {
                    // The three branches exclude each other. Only the two that include a Lync
                    // meeting pass BroadcastCallback, so only they can lead to wake-up. When there
                    // are no meetings at all, or two or more Lync meetings and no plain ones, no
                    // branch matches and nothing is spoken.
                    string message = String.Format(Localization.Skill_AIMeeting_Skype_Event1, noLyncMeetingCount);
                    ViewModelManager.Instance.TextSpeechStart(message);
                }

                // Only one lync meeting.
                if (noLyncMeetingCount == 0 && lyncMeetingCount == 1)
                {
                    string message = String.Format(Localization.Skill_AIMeeting_Skype_Event2, lyncMeetingCount);
                    ViewModelManager.Instance.TextSpeechStart(message, BroadcastCallback);
                }

                // Both kinds of meetings.
                if (noLyncMeetingCount >= 1 && lyncMeetingCount >= 1)
                {
                    // Example: two plain meetings and one Lync meeting give counts of 2 and 1, so
                    // the message is formatted with a total of 3 and a Lync count of 1.
                    string message = String.Format(Localization.Skill_AIMeeting_Skype_Event3,
                           (noLyncMeetingCount + lyncMeetingCount), lyncMeetingCount);
                    ViewModelManager.Instance.TextSpeechStart(message, BroadcastCallback);
                }
                Logger.Instance.Info(ClassName, "LyncMeetingTTS()", "LyncMeetingTTS successed.");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "LyncMeetingTTS()", "Exception={0}", ex.Message);
            }
        }

        /// <summary>
        /// Uses UI Automation to find the first top-level window with the client's main-window
        /// class, then minimizes it through its WindowPattern. If no such window exists yet,
        /// FindFirst returns null and the next line throws; ProcessLyncExitis catches and logs
        /// that.
        /// </summary>
        private void SetSkypeForMinimize()
        {
            AutomationElement rootElement = AutomationElement.RootElement;
            var condMain = new AndCondition(
            new PropertyCondition(AutomationElement.ClassNameProperty, "CommunicatorMainWindowClass"),
            new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Window));
            AutomationElement SkypeWindow = rootElement.FindFirst(TreeScope.Children, condMain);
            var winPattern = (WindowPattern)SkypeWindow.GetCurrentPattern(WindowPattern.Pattern);
            winPattern.SetWindowVisualState(WindowVisualState.Minimized);
        }

        /// <summary>
        /// Returns as soon as it finds a process named lync, in any letter case. Otherwise it reads
        /// the install folder from the local-machine registry and launches the executable if the
        /// file exists.
        /// </summary>
        public void ProcessLyncExitis()
        {
            bool isLyncProcessExit = false;
            string str = "lync";
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                if (process.ProcessName.ToLower() == str.ToLower())
                {
                    isLyncProcessExit = true;
                    return;
                }
                else
                {
                    isLyncProcessExit = false;
                }
            }
            if (!isLyncProcessExit)
            {
                bool isLyncExistIntalled = false;
                string path = null;
                // If the key is missing, the client is not started and nothing is logged.
                RegistryKey registry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\\Microsoft\\Office\\16.0\\Lync\\InstallRoot\\");
                if (registry != null)
                {
                    // The file name is appended directly, so this relies on the stored Path value
                    // ending with a directory separator.
                    path = registry.GetValue("Path").ToString() + "Lync.exe";
                    if (System.IO.File.Exists(path))
                    {
                        isLyncExistIntalled = true;
                    }
                }
                if (isLyncExistIntalled)
                {
                    Process p = new Process();
                    p.StartInfo.FileName = path;
                    // Start returns false when no new process resource was started, and then no
                    // minimize is attempted.
                    if (p.Start())
                    {
                        // Waits until the client is idle so its window can be found. A failed
                        // lookup is logged here so the monitor tick still checks meetings.
                        try
                        {
                            p.WaitForInputIdle();
                            SetSkypeForMinimize();
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Error(ClassName, "ProcessLyncExitis()",
                                "SetSkypeForMinimize failed and exception is {0}.", ex.Message);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Any exception, including one from ProcessLyncExitis, ends this tick after it is logged,
        /// and the next tick runs normally.
        /// </summary>
        private void LyncMeetingMonitor(object sender, ElapsedEventArgs e)

        {
            try
            {
                // Because this runs first, a blocking launch and the wait for the new client to go
                // idle delay the meeting check for this tick.
                ProcessLyncExitis();
                List<AppointmentData> meetings = OutlookController.Instance.GetBeingOnAppoint();
                // A null list keeps the previous CurrentMeetingInfo and raises nothing. An empty
                // list still produces an event with zero meetings, and no speech.
                if (null == meetings)
                {
                    return;
                }
                CurrentMeetingInfo = new LyncMeetingInfos();
                CurrentMeetingInfo.Count = meetings.Count;
                ObservableCollection<LyncMeetingInfo> lyncMeetings = new ObservableCollection<LyncMeetingInfo>();
                foreach (AppointmentData meetingData in meetings)
                {
                    LyncMeetingInfo info = new LyncMeetingInfo();
                    info.MeetingId = meetingData.MeetingId;
                    info.Subject = meetingData.Subject;
                    info.Location = meetingData.Location;
                    info.StartTime = meetingData.Start;
                    info.EndTime = meetingData.End;
                    info.IsLyncMetting = !string.IsNullOrWhiteSpace(meetingData.ConferenceUrl);
                    info.OnlineMeetingUrl = meetingData.ConferenceUrl;
                    info.Organizer = meetingData.Organizer;
                    info.Attendees = meetingData.Attendees;
                    lyncMeetings.Add(info);
                }
                CurrentMeetingInfo.MeetingInfos = lyncMeetings;
                CurrentMeetingInfo.Count = meetings.Count;
                // hh is the 12-hour clock without AM or PM. A tick at 14:05 with 3 meetings
                // formats the title with 02:05 and 3.
                CurrentMeetingInfo.Title = string.Format(Localization.Skill_AIMeeting_Title,
                    DateTime.Now.ToString("hh:mm"), meetings.Count);
                // Subscribers are notified before the speech starts, and they run synchronously on
                // this timer thread.
                OnLyncMeetingUpcoming?.Invoke(this, new LyncMeetingEventArgs() { Info = CurrentMeetingInfo });
                LyncMeetingTTS(CurrentMeetingInfo);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "LyncMeetingMonitor()",
                    "LyncMeetingMonitor fialed and exception is {0}.", ex.Message);
            }
        }

        /// <summary>
        /// Invoked by LyncController for each removed conversation after Initial has subscribed it.
        /// </summary>
        private void LyncMeetingRemoved(object o, ConversationManagerEventArgs e)
        {
            OnLyncMeetingRemoved?.Invoke(this, e);
        }
    }
}
