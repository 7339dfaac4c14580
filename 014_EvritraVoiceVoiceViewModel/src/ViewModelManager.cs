using System;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.ViewModel;
using Evritra.Voice.VoiceViewModel.ViewModel.LyncMeeting;
using Evritra.Voice.VoiceViewModel.ViewModel.Subtitle;

namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// The main client's hub. The view models call it; the main client subscribes to its events
    /// to show, switch and close windows, and it carries the view models' messages to the service
    /// through the client module layer.
    /// </summary>
    public partial class ViewModelManager
    {
        private static readonly string ClassName = nameof(ViewModelManager);
        private static readonly object _sLock = new object();
        private static ViewModelManager _instance;

        public static ViewModelManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ViewModelManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private ViewModelManager()
        {
            SettingViewModelInstance = new SettingViewModel();
        }

        #region View models
        public SettingViewModel SettingViewModelInstance { get; private set; }

        /// <summary>
        /// Created by Initial, before the speech capabilities arrive: its config reaches it through
        /// this property when they do.
        /// </summary>
        public SubtitleViewModelManager SubtitleViewModelInstance { get; private set; }
        #endregion

        #region Events for the main client
        /// <summary>
        /// Shows a message dialog or toast; returns true when the user confirmed.
        /// </summary>
        public Func<ChangeViewEventArgs, bool> ShowMessageDialogEvent;
        public Action<CloseViewEventArgs> CloseViewEvent;
        public Action<ChangeViewEventArgs> ChangeViewEvent;

        public event Action<bool> VSIStatusChangedEvent;
        public event Action<bool> MicrophoneStatusChanged;
        /// <summary>
        /// Asks the main client to switch the system microphone on or off.
        /// </summary>
        public event Action SwitchMicrophoneEvent;
        public event Action<string, MessageCallback> TextSpeechStartEvent;
        public event Action TextSpeechStopEvent;
        public event Action<bool, ACTIVATION_TYPE> WakeupEvent;
        public event EventHandler<AppointmentViewModelEventArgs> AppointmentEvent;
        public event EventHandler<MainWindowEventArgs> MainWindowEvent;
        #endregion

        #region Status from the main client
        /// <summary>
        /// The service's VSI status: the voice services are authorised while it carries a token,
        /// which is also the token of the account service requests.
        /// </summary>
        public void ChangeVSIStatus(VSIStatusData data)
        {
            bool available = !string.IsNullOrEmpty(data?.Token);
            Logger.Instance.Info(ClassName, "ChangeVSIStatus", "VSI available is {0}", available);
            CuiRequestAgent.CuiToken = data?.Token;
            SettingViewModelInstance.IsVsiAvailable = available;
            VSIStatusChangedEvent?.Invoke(available);
        }

        public void ChangeMicrophoneStatus(bool isOn)
        {
            MicrophoneStatusChanged?.Invoke(isOn);
        }
        #endregion

        #region Calls from the view models
        public void SwitchMicrophoneStatus()
        {
            SwitchMicrophoneEvent?.Invoke();
        }

        public void TextSpeechStart(string text, MessageCallback callback = null)
        {
            Logger.Instance.Info(ClassName, "TextSpeechStart", "text is {0}", text);
            TextSpeechStartEvent?.Invoke(text, callback);
        }

        public void TextSpeechStop()
        {
            TextSpeechStopEvent?.Invoke();
        }

        public void Wakeup(bool isWakeup, ACTIVATION_TYPE type)
        {
            WakeupEvent?.Invoke(isWakeup, type);
        }

        /// <summary>
        /// Joins the meeting's online conference, and opens the translator in meeting mode when
        /// asked to.
        /// </summary>
        public void JoinMeeting(LyncMeetingInfo meeting, bool activeTranslator)
        {
            if (meeting == null)
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(meeting.OnlineMeetingUrl))
            {
                LyncMeetingController.Instance.JoinLyncMeeting(meeting.OnlineMeetingUrl);
            }
            if (activeTranslator)
            {
                ChangeViewEvent?.Invoke(new ChangeViewEventArgs
                {
                    ToView = ViewType.Translator,
                    Placement = EM_Placement.Screen,
                    Data = E_TranslatorMode.Meeting
                });
            }
        }

        private bool _meetingReminderStarted;

        /// <summary>
        /// Starts the meeting reminder: the meetings the calendar brings up show the appointment
        /// view.
        /// </summary>
        public void StartMeetingReminder()
        {
            if (_meetingReminderStarted)
            {
                return;
            }
            _meetingReminderStarted = true;
            LyncMeetingController.Instance.Initial();
            LyncMeetingController.Instance.OnLyncMeetingUpcoming += LyncMeeting_Upcoming;
            LyncMeetingController.Instance.StartMonitor();
        }

        public void StopMeetingReminder()
        {
            if (!_meetingReminderStarted)
            {
                return;
            }
            _meetingReminderStarted = false;
            LyncMeetingController.Instance.OnLyncMeetingUpcoming -= LyncMeeting_Upcoming;
            LyncMeetingController.Instance.Uninitial();
        }

        private void LyncMeeting_Upcoming(object sender, LyncMeetingEventArgs e)
        {
            RaiseAppointmentEvent(AppointmentViewModelEventType.Show, e.Info);
        }

        public void RaiseAppointmentEvent(AppointmentViewModelEventType type, object args = null)
        {
            AppointmentEvent?.Invoke(this, new AppointmentViewModelEventArgs { Type = type, Args = args });
        }

        public void RaiseMainWindowEvent(MainWindowEventType type, object args = null)
        {
            MainWindowEvent?.Invoke(this, new MainWindowEventArgs { Type = type, Args = args });
        }

        #endregion
    }
}
