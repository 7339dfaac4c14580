/*
 * Handles meeting and reminder voice commands. ParseMessage reads content.action from the JSON
 * message, picks an On* handler and returns as soon as that handler has queued its work on the
 * controller's dispatcher. The queued work calls AIMeetingController to create meetings and
 * reminders. For follow-up, join and reject, it also raises AIMeetingModuleEvent with an
 * AIMeetingMessageInfo and reads back the ReturnVal left in it. The outcome is normally sent as a
 * status reply, 0 for success and 1 for failure, with the original serial number so it matches the
 * request.
 */
using System;
using Evritra.Voice.ActionEngine;
using Evritra.Voice.Common;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.VoiceClientModule;

namespace Evritra.Voice.VoiceModuleClient.Module.AIMeeting
{
    internal class ModuleClientAIMeeting : VoiceClientModule.Module.ModuleClient
    {
        private static string ClassName = typeof(ModuleClientAIMeeting).Name;

        #region Ctor

        private static ModuleClientAIMeeting _sInstance;

        private ModuleClientAIMeeting()
        {
            Type = ServiceType.AIMeeting;
        }

        /// <summary>
        /// Double-checked locking as in the controller. _sLock is declared further down, but static
        /// field initializers run before the getter can first touch it.
        /// </summary>
        public static ModuleClientAIMeeting Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ModuleClientAIMeeting();
                        }
                    }
                }
                return _sInstance;
            }
        }
        #endregion

        private static object _sLock = new object();
        /// <summary>
        /// Shared by all calls. A successful join or follow-up overwrites both with the values the
        /// event subscriber returned, and the follow-up path passes them straight on to the
        /// reminder.
        /// </summary>
        static string Attendees = null;
        static string Organizer = null;

        /// <summary>
        /// Returns false when the JSON cannot be parsed, when action is missing, or when an
        /// exception escapes. A missing content object makes the indexer below throw a
        /// NullReferenceException, which the catch handles. Otherwise it returns the handler's
        /// result, which is true in every case because the real outcome arrives later as a reply.
        /// An unsupported action also returns true.
        /// </summary>
        public override bool ParseMessage(string message, ushort serialNum)
        {
            Logger.Instance.Info(ClassName, "ParseMessage", "Begin, message is: {0}", message);
            bool rsp = true;
            try
            {
                var jObject = Newtonsoft.Json.Linq.JObject.Parse(message);
                if (jObject == null)
                {
                    Logger.Instance.Error(ClassName, "ParseMessage", "Parse Failed! jObject==null");
                    return false;
                }

                var sAction = jObject["content"]["action"]?.ToString();
                if (string.IsNullOrEmpty(sAction))
                {
                    Logger.Instance.Error(ClassName, "ParseMessage", "Parse Failed! sAction==null");
                    return false;
                }

                string keyword = jObject["content"]["target"]?.ToString();



                // Join and reject put this value into their reply's keyword. The create and
                // follow-up replies use the same literal directly.
                string FromSecreenShot = "aimeeting";

                switch (sAction)
                {
                    // Reminders and meetings share one handler. The action string is passed
                    // through so the handler can choose the reminder or the meeting wording.
                    case "CreateReminder":
                    case "CreateMeeting":
                        {
                            var subject = jObject["content"]["subject"]?.ToString();
                            var datetime = jObject["content"]["datetime"]?.ToString();
                            rsp = OnCreateMeeting(sAction, FromSecreenShot, serialNum, subject, datetime);
                        }
                        break;
                    case "CreateFollowUpMeeting":
                        {
                            var datetime = jObject["content"]["datetime"]?.ToString();
                            var subject = jObject["content"]["subject"]?.ToString();
                            rsp = OnCreateFollowUpMeeting(sAction, FromSecreenShot, serialNum, subject, datetime);
                        }
                        break;
                    case "JoinMeeting":
                        {
                            var sSelectedmeeting = jObject["content"]["selectedmeeting"]?.ToString();
                            // Defaults to 1, which is kept when selectedmeeting is absent, empty
                            // or not a number. TryParse sets the out value to 0 on failure, which
                            // is why it is reset. Example: "2" gives 2, "abc" gives 1.
                            int nFlag = 1;
                            if (!string.IsNullOrEmpty(sSelectedmeeting))
                            {
                                if (!Int32.TryParse(sSelectedmeeting, out nFlag))
                                {
                                    nFlag = 1;
                                }
                            }

                            rsp = OnJoinMeeting(sAction, FromSecreenShot, serialNum, nFlag);
                        }
                        break;
                    case "RejectMeeting":
                        {
                            rsp = OnRejectMeeting(sAction, FromSecreenShot, serialNum);
                        }
                        break;
                    default:
                        {
                            // Unknown actions still get a reply, status 1 with the unsupported
                            // text, and ParseMessage returns true for them.
                            string strResult = SpeechStrings.Unsupported;
                            ResponseOfOperation(ServiceType.AIMeeting, sAction, 1, serialNum, sAction, strResult);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ParseMessage", "Failed for {0}", ex.Message);
                return false;
            }

            Logger.Instance.Info(ClassName, "ParseMessage", "End");
            return rsp;
        }

        /// <summary>
        /// Returns true as soon as the work is queued. The queued action runs later on the
        /// dispatcher thread, so exceptions thrown inside it are outside ParseMessage's try block.
        /// CreateReminder selects the appointment wording and any other action selects the meeting
        /// wording, for both success and failure.
        /// </summary>
        private bool OnCreateMeeting(string action, string keyword, ushort serialNum, string subject, string datetime)
        {
            VoiceClientModuleController.Instance.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                string sResult = "";
                // When the meeting controller is unavailable, only the failure reply is sent and
                // nothing is created.
                if (!AIMeetingController.Instance.IsAvaliable)
                {
                    Logger.Instance.Error(ClassName, "OnCreateFollowUpMeeting", "Failed");
                    if (action.Equals("CreateReminder", StringComparison.OrdinalIgnoreCase))
                    {
                        sResult = SpeechStrings.AIMeeting_CreateAppointment_Failed;
                    }
                    else
                    {
                        sResult = SpeechStrings.AIMeeting_CreateMeeting_Failed;
                    }
                    ResponseOfOperation(ServiceType.AIMeeting, action, 1, serialNum, "aimeeting", sResult);
                    return;
                }

                if (AIMeetingController.Instance.CreateAppointmentRemind(action, subject, datetime))
                {
                    if (action.Equals("CreateReminder", StringComparison.OrdinalIgnoreCase))
                    {
                        sResult = SpeechStrings.AIMeeting_CreateAppointment;
                    }
                    else
                    {
                        sResult = SpeechStrings.AIMeeting_CreateMeeting;
                    }
                    ResponseOfOperation(ServiceType.AIMeeting, action, 0, serialNum, "aimeeting", sResult);
                }
                else
                {
                    if (action.Equals("CreateReminder", StringComparison.OrdinalIgnoreCase))
                    {
                        sResult = SpeechStrings.AIMeeting_CreateAppointment_Failed;
                    }
                    else
                    {
                        sResult = SpeechStrings.AIMeeting_CreateMeeting_Failed;
                    }
                    ResponseOfOperation(ServiceType.AIMeeting, action, 1, serialNum, "aimeeting", sResult);
                }
            }));

            return true;
        }

        /// <summary>
        /// Asks event subscribers for the current meeting by raising AIMeetingModuleEvent with
        /// MeetingAction "FollowUpMeeting". It then creates a follow-up reminder from the returned
        /// attendees, organizer and subject, plus the requested datetime. The subject argument from
        /// the request is replaced by info.GetSubject before use.
        /// </summary>
        private bool OnCreateFollowUpMeeting(string action, string keyword, ushort serialNum, string subject = null, string datetime = null)
        {
            VoiceClientModuleController.Instance.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                string result = "";
                int nStatus = 0;
                if (!AIMeetingController.Instance.IsAvaliable)
                {
                    Logger.Instance.Error(ClassName, "OnCreateFollowUpMeeting", "Failed");
                    result = SpeechStrings.AIMeeting_Followup_Failed;
                    nStatus = 1;
                    ResponseOfOperation(ServiceType.AIMeeting, action, nStatus, serialNum, "aimeeting", result);
                    return;
                }

                AIMeetingMessageInfo info = new AIMeetingMessageInfo
                {
                    MeetingAction = "FollowUpMeeting",
                    GetAttendees = null,
                    GetOrganizer = null,
                    ReturnVal = AIMeetingReVal.Res_Default
                };
                // Subscribers run synchronously inside this call, so ReturnVal is read only after
                // all of them return. With no subscriber, ReturnVal stays Res_Default and the
                // generic failure reply is sent.
                VoiceClientModuleController.Instance.AIMeetingEventExecute(info, serialNum);

                if (info.ReturnVal == AIMeetingReVal.Res_Ok)
                {
                    Attendees = info.GetAttendees;
                    Organizer = info.GetOrganizer;
                    subject = info.GetSubject;
                    if (AIMeetingController.Instance.CreateFollowUpMeetingRemind(Attendees, Organizer, subject, datetime))
                    {
                        result = SpeechStrings.AIMeeting_Followup;
                        nStatus = 0;
                    }
                    else
                    {
                        result = SpeechStrings.AIMeeting_Followup_Failed;
                        nStatus = 1;
                    }
                }
                else if (info.ReturnVal == AIMeetingReVal.Res_NoMeeting)
                {
                    result = SpeechStrings.AIMeeting_NoOnlineMeeting;
                    nStatus = 1;
                }
                else
                {
                    result = SpeechStrings.AIMeeting_Followup_Failed;
                    nStatus = 1;
                }

                ResponseOfOperation(ServiceType.AIMeeting, action, nStatus, serialNum, "aimeeting", result);
            }));

            return true;
        }

        /// <summary>
        /// nSelectFewMeeting is forwarded as SelectFewMeeting. Res_Multiple maps to the
        /// incorrect-meeting reply, Res_NoMeeting to the no-online-meeting reply, and any other
        /// non-Ok value to the join failure. The queued work has its own try block, so an exception
        /// is logged and no reply is sent.
        /// </summary>
        private bool OnJoinMeeting(string action, string keyword, ushort serialNum, int nSelectFewMeeting)
        {
            VoiceClientModuleController.Instance.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    AIMeetingMessageInfo info = new AIMeetingMessageInfo
                    {
                        MeetingAction = action,
                        SelectFewMeeting = nSelectFewMeeting,
                        ReturnVal = AIMeetingReVal.Res_Default
                    };
                    VoiceClientModuleController.Instance.AIMeetingEventExecute(info, serialNum);
                    string result = "";
                    int nStatus = 0;
                    if (info.ReturnVal == AIMeetingReVal.Res_Ok)
                    {
                        Attendees = info.GetAttendees;
                        Organizer = info.GetOrganizer;
                        result = SpeechStrings.AIMeeting_Join;
                        nStatus = 0;
                    }
                    else if (info.ReturnVal == AIMeetingReVal.Res_Multiple)
                    {
                        result = SpeechStrings.AIMeeting_IncorrectMeeting;
                        nStatus = 1;
                    }
                    else if (info.ReturnVal == AIMeetingReVal.Res_NoMeeting)
                    {
                        result = SpeechStrings.AIMeeting_NoOnlineMeeting;
                        nStatus = 1;
                    }
                    else
                    {
                        result = SpeechStrings.AIMeeting_Join_Failed;
                        nStatus = 1;
                    }

                    ResponseOfOperation(ServiceType.AIMeeting, action, nStatus, serialNum, keyword, result);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "OnJoinMeeting", "Failed for {0}", ex.Message);
                }
            }));

            return true;
        }

        /// <summary>
        /// Uses the same event round trip as join, but with SelectFewMeeting fixed at 0 and no
        /// multiple-meeting case. Res_Ok gives the reject reply, Res_NoMeeting the
        /// no-online-meeting reply, and anything else the reject failure. An exception in the
        /// queued work is logged and no reply is sent.
        /// </summary>
        private bool OnRejectMeeting(string action, string keyword, ushort serialNum)
        {
            VoiceClientModuleController.Instance.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    AIMeetingMessageInfo info = new AIMeetingMessageInfo
                    {
                        MeetingAction = action,
                        SelectFewMeeting = 0,
                        ReturnVal = AIMeetingReVal.Res_Default
                    };
                    VoiceClientModuleController.Instance.AIMeetingEventExecute(info, serialNum);
                    string result = "";
                    int nStatus = 0;
                    if (info.ReturnVal == AIMeetingReVal.Res_Ok)
                    {
                        result = SpeechStrings.AIMeeting_Reject;
                        nStatus = 0;
                    }
                    else if (info.ReturnVal == AIMeetingReVal.Res_NoMeeting)
                    {
                        result = SpeechStrings.AIMeeting_NoOnlineMeeting;
                        nStatus = 1;
                    }
                    else
                    {
                        result = SpeechStrings.AIMeeting_Reject_Failed;
                        nStatus = 1;
                    }

                    ResponseOfOperation(ServiceType.AIMeeting, action, nStatus, serialNum, keyword, result);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "OnRejectMeeting", "Failed for {0}", ex.Message);
                }
            }));

            return true;
        }
    }
}
