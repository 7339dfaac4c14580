/*
 * Drives a voice-input panel: it starts and stops a speech service session, turns the service's
 * pushed events into bindable state, and shows error or microphone notifications. Service events
 * arrive at Instance_SpeechVoiceinputEvent, which posts them to the UI dispatcher and sends
 * results to ProcessLCUIData or ProcessMicrosoftData depending on the current service type, while
 * ProcessErrorInfor turns error codes into notifications. EngineStateForUser is the shared state
 * machine: StartPrivate sets Begining, the started event sets Started, StopDictation sets
 * Stopping, and the completed or force-stopped event returns it to Ready. A one-second timer
 * closes a sentence whose text has not changed for three seconds by replaying a synthetic final
 * result through the same handler.
 */
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.View.VoiceInput;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.ViewModel.common;
using Evritra.Voice.VoiceSpeechService;
using System.Windows.Threading;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Properties;
using Evritra.Voice.Common.LUDP;
using Window = System.Windows.Window;

namespace Evritra.Voice.VoiceViewModel.ViewModel.VoiceInput
{
    /// <summary>
    /// View model bound by the voice-input window. It subscribes to SpeechServiceManager and
    /// ViewModelManager singleton events in its constructor and exposes commands, the result list,
    /// the engine state and notification state for binding.
    /// </summary>
    public class VoiceInputViewModel : VoiceViewModelBase
    {
        private static string ClassName = typeof(VoiceInputViewModel).Name;
        public event EventHandler<ClipboardHotKeyEventArgs> ClipboardHotKeyEvent;
        /// <summary>
        /// Set when a session is started from the start/stop command, so that the stop click can
        /// report how many seconds the session ran.
        /// </summary>
        private DateTimeOffset _startVoiceInputTime;
        /// <summary>
        /// Created lazily on the first pushed result and set back to null by StopIputItemsTimer, so
        /// each session gets a fresh timer.
        /// </summary>
        private DispatcherTimer _inputItemsTimer;
        /// <summary>
        /// Time of the last change to a sentence's text. Only ProcessLCUIData sets it, and it is
        /// null after a sentence ends, so the timer acts only while a sentence is open and has had
        /// new data.
        /// </summary>
        private DateTimeOffset? _newDataTime;
        /// <summary>
        /// Id of the last sentence that ended; later results carrying the same id are dropped by
        /// ProcessLCUIData.
        /// </summary>
        private string _abandonSentenceId;
        /// <summary>
        /// Set to true by OnChangeLanguage when the user taps the language element; nothing in this
        /// class sets it back.
        /// </summary>
        public bool IsTapLanguageElement = false;
        public DateTimeOffset LoadedTime = DateTimeOffset.MinValue;
        /// <summary>
        /// Held while the dispatcher-queued event handling runs.
        /// </summary>
        private object _lock = new object();

        #region Event

        /// <summary>
        /// Raised only through OnVoiceInputFloatViewVisibilityEvent.
        /// </summary>
        public event EventHandler<VoiceInputFloatViewVisibilityArgs> VoiceInputFloatViewVisibilityEvent;

        /// <summary>
        /// Sentences shown in the panel. Each entry is replaced in place while partial results for
        /// that sentence arrive and appended when a new sentence begins.
        /// </summary>
        private ObservableCollection<TranslateItem> _voiceInputItems = new ObservableCollection<TranslateItem>();
        public ObservableCollection<TranslateItem> VoiceInputItems
        {
            get { return _voiceInputItems; }
            set
            {
                _voiceInputItems = value;
                OnPropertyChanged("VoiceInputItems");
            }
        }

        private Visibility _winVisibility = Visibility.Hidden;
        public Visibility WinVisibility
        {
            get { return _winVisibility; }
            set
            {
                _winVisibility = value;
                OnPropertyChanged("WinVisibility");
            }
        }

        private VoiceInputConfigLocal _configInstance = new VoiceInputConfigLocal();
        public VoiceInputConfigLocal ConfigInstance
        {
            get { return _configInstance; }
            set
            {
                _configInstance = value;
                OnPropertyChanged("ConfigInstance");
            }
        }

        #region UI 
        private bool _isMicrophoneOn;
        /// <summary>
        /// User-facing engine state. It moves Ready to Begining (StartPrivate), then to Started
        /// (started event), then to Stopping (StopDictation), and back to Ready (completed,
        /// force-stopped or error). The start/stop command and StopDictation branch on it.
        /// </summary>
        private SpeechEngineStateEnum _engineStateForUser = SpeechEngineStateEnum.Ready;
        public SpeechEngineStateEnum EngineStateForUser
        {
            get { return _engineStateForUser; }
            set
            {
                _engineStateForUser = value;
                OnPropertyChanged("EngineStateForUser");
            }
        }

        /// <summary>
        /// Sliding window of the last five sound-intensity levels. Index 0 holds the newest value,
        /// and the collection always keeps five entries.
        /// </summary>
        private ObservableCollection<double> _intensityPercent = new ObservableCollection<double>() { 0, 0, 0, 0, 0 };
        public ObservableCollection<double> IntensityPercent
        {
            get { return _intensityPercent; }
            set
            {
                _intensityPercent = value;
                OnPropertyChanged("IntensityPercent");
            }
        }

        private Visibility _reminderTimeVisibility;
        public Visibility ReminderTimeVisibility
        {
            get { return _reminderTimeVisibility; }
            set
            {
                _reminderTimeVisibility = value;
                OnPropertyChanged("ReminderTimeVisibility");
            }
        }

        private string _reminderTimeDisplayStr;
        public string ReminderTimeDisplayStr
        {
            get { return _reminderTimeDisplayStr; }
            set
            {
                _reminderTimeDisplayStr = value;
                OnPropertyChanged("ReminderTimeDisplayStr");
            }
        }

        private bool _isVsiAuthorized;
        public bool IsVsiAuthorized
        {
            get { return _isVsiAuthorized; }
            set
            {
                _isVsiAuthorized = value;
                OnPropertyChanged("IsVsiAuthorized");
            }
        }

        private bool _isNotificationVisible;

        public bool IsNotificationVisible
        {
            get { return _isNotificationVisible; }
            set
            {
                _isNotificationVisible = value;
                OnPropertyChanged("IsNotificationVisible");
            }
        }

        private NotificationInfo _notification = new NotificationInfo();

        public NotificationInfo Notification
        {
            get { return _notification; }
            set
            {
                _notification = value;
                OnPropertyChanged("Notification");
            }
        }

        #endregion

        #endregion

        #region Command

        private DelegateCommand _startStopCommand;

        public DelegateCommand StartStopCommand
        {
            get { return _startStopCommand; }
            set { _startStopCommand = value; OnPropertyChanged("StartStopCommand"); }
        }


        private DelegateCommand _changeLanguageCommand;

        public DelegateCommand ChangeLanguageCommand
        {
            get { return _changeLanguageCommand; }
            set { _changeLanguageCommand = value; OnPropertyChanged("ChangeLanguageCommand"); }
        }


        private DelegateCommand _closeCommand;

        public DelegateCommand CloseCommand
        {
            get { return _closeCommand; }
            set { _closeCommand = value; OnPropertyChanged("CloseCommand"); }
        }

        private DelegateCommand _settingCommand;

        public DelegateCommand SettingCommand
        {
            get { return _settingCommand; }
            set { _settingCommand = value; OnPropertyChanged("SettingCommand"); }
        }


        private DelegateCommand _exchangeLangCommand;

        public DelegateCommand ExchangeLangCommand
        {
            get { return _exchangeLangCommand; }
            set { _exchangeLangCommand = value; OnPropertyChanged("ExchangeLangCommand"); }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Wires the commands and subscribes the handlers to the singleton service and view-model
        /// events. ConfigInstance.Initial runs last, so the bound language configuration is filled
        /// before the window uses it.
        /// </summary>
        public VoiceInputViewModel()
        {
            StartStopCommand = new DelegateCommand(OnStartStopExecute, CanStartStopExecute);
            SettingCommand = new DelegateCommand(OnSettingExecute, CanSettingExecute);
            CloseCommand = new DelegateCommand(OnCloseExecute, CanCloseExecute);
            ExchangeLangCommand = new DelegateCommand(OnExchangeLanguage, (o) => { return true; });
            ChangeLanguageCommand = new DelegateCommand(OnChangeLanguage, (o) => { return true; });
            SpeechServiceManager.Instance.SpeechVoiceinputEvent -= Instance_SpeechVoiceinputEvent;
            SpeechServiceManager.Instance.SpeechVoiceinputEvent += Instance_SpeechVoiceinputEvent;
            SpeechServiceManager.Instance.VoiceinputConfigChanged -= Instance_VoiceinputConfigChanged;
            SpeechServiceManager.Instance.VoiceinputConfigChanged += Instance_VoiceinputConfigChanged;
            ViewModelManager.Instance.VSIStatusChangedEvent -= Instance_VSIStatusChanged;
            ViewModelManager.Instance.VSIStatusChangedEvent += Instance_VSIStatusChanged;
            ViewModelManager.Instance.MicrophoneStatusChanged -= Instance_MicrophoneChanged;
            ViewModelManager.Instance.MicrophoneStatusChanged += Instance_MicrophoneChanged;
            ConfigInstance.Initial();
        }

        private void Instance_VSIStatusChanged(bool e)
        {
            IsVsiAuthorized = e;
        }

        /// <summary>
        /// Remembers the microphone state. When the user is authorized and the microphone turns
        /// off, it stops any running session and shows a notification whose link toggles the
        /// microphone back. Any other change hides whatever notification is showing, including
        /// error ones.
        /// </summary>
        private void Instance_MicrophoneChanged(bool obj)
        {
            _isMicrophoneOn = obj;
            if (_isVsiAuthorized && !obj)
            {
                // Only a Started session is stopped here; StopDictation itself also ignores
                // Stopping and Ready.
                if (_engineStateForUser == SpeechEngineStateEnum.Started)
                {
                    StopDictation();
                }
                IsNotificationVisible = true;
                Notification = new NotificationInfo
                {
                    PreText = StringResources.Notify_MicrophoneMute,
                    CloseNotifiCationAction = new System.Action(OnCloseNotification),
                    HyperLinkAction = new System.Action(ViewModelManager.Instance.SwitchMicrophoneStatus),
                    LinkText = StringResources.Notify_MicrophoneMuteAction
                };
                QUATAVIKLudp.Instance.Ludp_VoiceToText_ToastDisplay("Microphone mute");
            }
            else
            {
                IsNotificationVisible = false;
            }
        }

        /// <summary>
        /// Marks that the language element was tapped and stops a session that is starting or
        /// running, so the next start uses the newly chosen languages.
        /// </summary>
        private void OnChangeLanguage(object obj)
        {
            IsTapLanguageElement = true;
            OnLanguageSelectionChanged();
        }

        /// <summary>
        /// Fires every second while results stream in. If the last item is still open and its text
        /// has not changed for at least three seconds, it builds a final result for that sentence
        /// and feeds it through Instance_SpeechVoiceinputEvent, which closes the item exactly as a
        /// real final result would.
        /// </summary>
        private void InputItemsTimer_Tick(object sender, EventArgs e)
        {
            Logger.Instance.Info(ClassName, nameof(InputItemsTimer_Tick), "Begin");
            TranslateItem translateItem = VoiceInputItems.LastOrDefault();
            // Nothing to close when there are no items, or when no sentence is open (after a
            // sentence ends, or with the service type that never sets the time).
            if (translateItem == null || !_newDataTime.HasValue)
            {
                return;
            }
            Logger.Instance.Info(ClassName, nameof(InputItemsTimer_Tick), "New Data time is {0}", _newDataTime);
            // Example: the last text change happened at 10:00:00. The ticks at :01 and :02 see 1 s
            // and 2 s and do nothing; the tick at :03 sees 3 s and closes the sentence. An item
            // that is already completed is never closed again.
            if ((DateTimeOffset.Now - _newDataTime)?.TotalSeconds >= 3 && !translateItem.IsCompleted)
            {
                ServiceVoiceinputEventArgs serviceVoiceinputEventArgs = new ServiceVoiceinputEventArgs();
                serviceVoiceinputEventArgs.SentenceId = translateItem.SentenceId;
                serviceVoiceinputEventArgs.SourceText = translateItem.SourceText;
                serviceVoiceinputEventArgs.TargetText = translateItem.TargetText;
                serviceVoiceinputEventArgs.IsEnd = true;
                serviceVoiceinputEventArgs.Type = SpeechServiceEventType.OneVoiceinputResultPushed;
                serviceVoiceinputEventArgs.BalValue = 666;
                // The sender is passed as null because the handler reads only the event arguments.
                Instance_SpeechVoiceinputEvent(null, serviceVoiceinputEventArgs);
            }
            Logger.Instance.Info(ClassName, nameof(InputItemsTimer_Tick), "End");
        }
        /// <summary>
        /// Starts the timer only if none exists, so the handler can call this on every pushed
        /// result without creating duplicate timers.
        /// </summary>
        private void StartItemsTimer()
        {
            if (_inputItemsTimer == null)
            {
                // Send priority runs the ticks ahead of other queued dispatcher work.
                _inputItemsTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send);
                _inputItemsTimer.Interval = TimeSpan.FromSeconds(1);
                _inputItemsTimer.Tick += InputItemsTimer_Tick;
                _inputItemsTimer.Start();
            }
        }

        /// <summary>
        /// Unhooks and drops the timer so no tick fires after the session ends; the next result of
        /// a later session creates a new one.
        /// </summary>
        private void StopIputItemsTimer()
        {
            if (_inputItemsTimer != null)
            {
                _inputItemsTimer.Stop();
                _inputItemsTimer.Tick -= InputItemsTimer_Tick;
                _inputItemsTimer = null;
            }
        }

        /// <summary>
        /// Reloads the language configuration whenever the service reports a change.
        /// </summary>
        private void Instance_VoiceinputConfigChanged(object sender, LanguagesConfigData e)
        {
            ConfigInstance.Initial();
        }

        /// <summary>
        /// Central handler for speech service events, also called by the timer with a synthetic
        /// result. All handling is queued to the UI dispatcher because it updates bound properties
        /// and ObservableCollections. The outer try covers only the queuing call, since BeginInvoke
        /// returns before the delegate runs.
        /// </summary>
        private void Instance_SpeechVoiceinputEvent(object sender, ServiceVoiceinputEventArgs e)
        {
            Logger.Instance.Info("VoiceInputViewModel", "Instance_SpeechVoiceinputEvent", "Begin and e.type is {0}", e.Type);

            try
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lock (_lock)
                    {
                        switch (e.Type)
                        {
                            case SpeechServiceEventType.OneVoiceinputStarted:
                                // A new start clears any earlier notification. An error code here
                                // means the start failed, and ProcessErrorInfor then resets the
                                // state to Ready.
                                IsNotificationVisible = false;
                                if (string.IsNullOrEmpty(e.ErrorCode))
                                {
                                    EngineStateForUser = SpeechEngineStateEnum.Started;
                                    // Prepares clipboard output and tells listeners that dictation
                                    // has started.
                                    VoiceInputClipboardCall.Init();
                                    OnClipboardHotKeyEvent(new ClipboardHotKeyEventArgs { IsStarted = true });
                                }
                                else
                                {
                                    ProcessErrorInfor(e.ErrorCode, e.ErrorMsg);
                                }
                                break;
                            case SpeechServiceEventType.OneVoiceinputForceStoped:
                            case SpeechServiceEventType.OneVoiceinputCompleted:
                                // A normal end and a forced stop are handled alike: the state
                                // returns to Ready, the window hides and the timer stops, and any
                                // error code that came with the stop is then shown.
                                EngineStateForUser = SpeechEngineStateEnum.Ready;
                                WinVisibility = Visibility.Hidden;
                                StopIputItemsTimer();
                                if (!string.IsNullOrEmpty(e.ErrorCode))
                                {
                                    ProcessErrorInfor(e.ErrorCode, e.ErrorMsg);
                                }
                                break;
                            case SpeechServiceEventType.OneVoiceinputResultPushed:
                                try
                                {
                                    // Results that arrive while the session is starting, stopping
                                    // or idle are dropped; the return leaves only the queued
                                    // delegate.
                                    if (EngineStateForUser != SpeechEngineStateEnum.Started)
                                    {
                                        return;
                                    }
                                    StartItemsTimer();
                                    // The payload shape depends on the active service: one type
                                    // carries sentence ids, the other marks new sentences with
                                    // IsNewSentence.
                                    if (SpeechServiceManager.Instance.CurrentServiceType == SpeechServiceType.EvritraCloud)
                                    {
                                        ProcessLCUIData(e);
                                    }
                                    else if (SpeechServiceManager.Instance.CurrentServiceType == SpeechServiceType.Microsoft)
                                    {
                                        ProcessMicrosoftData(e);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Instance.Error("VoiceInputViewModel", "Instance_SpeechVoiceinputEvent", "Failed for {0}", ex.Message);
                                }
                                break;
                            case SpeechServiceEventType.SoundIntensityChanged:
                                // Scales the raw intensity by 40 before inserting it at the front,
                                // then removes the sixth entry to keep five values. Example: an
                                // intensity of 20 is stored as 0.5 at index 0, and the oldest
                                // value drops off.
                                IntensityPercent.Insert(0, e.SoundIntensity / 40d);
                                IntensityPercent.RemoveAt(5);
                                break;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VoiceInputViewModel", "Instance_SpeechVoiceinputEvent", "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// Merges a pushed result into VoiceInputItems by SentenceId: an unknown id appends an
        /// item, a known id replaces that item. It shows the window while a sentence is open and
        /// hides it when the result is final.
        /// </summary>
        private void ProcessLCUIData(ServiceVoiceinputEventArgs e)
        {
            // Drops late results for a sentence that has already ended. This includes a real final
            // that arrives after the timer closed the sentence, so the closed item is not
            // overwritten.
            if (_abandonSentenceId == e.SentenceId)
            {
                Logger.Instance.Warn("VoiceInput", "Instance_SpeechVoiceinputEvent", "Abandoned content SentenceId:{0}, Text:{1}", e?.SentenceId, e?.SourceText);
                return;
            }
            TranslateItem currentItem = new TranslateItem()
            {
                SentenceId = e.SentenceId,
                SourceText = e.SourceText,
                TargetText = e.TargetText,
                IsCompleted = e.IsEnd,
            };
            WinVisibility = Visibility.Visible;
            // A final result closes the sentence: the timer no longer tracks it, its id is
            // recorded for dropping later results, and the window hides.
            if (e.IsEnd)
            {
                _newDataTime = null;
                _abandonSentenceId = e.SentenceId;
                WinVisibility = Visibility.Hidden;
            }

            TranslateItem preItem = VoiceInputItems.Where(p => p.SentenceId.Equals(e.SentenceId)).FirstOrDefault();
            // Any change to source or target text restarts the three-second quiet period. Because
            // this runs after the final-result branch, a final whose text differs sets the time
            // again, but the timer then finds the last item completed and does nothing.
            if (preItem?.SourceText!= currentItem.SourceText || preItem?.TargetText != currentItem.TargetText)
            {
                _newDataTime = DateTimeOffset.Now;
            }

            // A first result for a sentence also starts the quiet period, and the item is appended
            // at the end of the list.
            if (preItem == null)
            {
                _newDataTime = DateTimeOffset.Now;
                VoiceInputItems.Add(currentItem);
            }
            else
            {
                // The item is replaced at its existing index rather than edited, so the collection
                // raises a replace notification for the bound view.
                int index = VoiceInputItems.IndexOf(preItem);
                VoiceInputItems[index] = currentItem;
            }
        }

        /// <summary>
        /// Handles results without sentence ids. A result marked as a new sentence, or any result
        /// when the list is empty, is appended; otherwise it replaces the last item and keeps that
        /// item's highlight flag. Completion follows IsEnd.
        /// </summary>
        private void ProcessMicrosoftData(ServiceVoiceinputEventArgs e)
        {
            TranslateItem translateItem = new TranslateItem()
            {
                SourceText = e.SourceText,
                TargetText = e.TargetText,
                IsCompleted = false,
            };
            if (e.IsEnd)
            {
                translateItem.IsCompleted = true;
            }

            if (e.IsNewSentence || VoiceInputItems.Count == 0)
            {
                VoiceInputItems.Add(translateItem);
            }
            else
            {
                if (VoiceInputItems.Count > 0)
                {
                    translateItem.IsHighLight = VoiceInputItems[VoiceInputItems.Count - 1].IsHighLight;
                    VoiceInputItems[VoiceInputItems.Count - 1] = translateItem;
                }
            }
        }

        /// <summary>
        /// Resets the engine to Ready and shows a notification chosen by error code. The
        /// timeout-style codes offer a link that restarts through StartPrivate, and unrecognised
        /// codes fall to a generic message. Invoke runs the body directly when the caller is
        /// already on the UI thread, as it is from the event handler.
        /// </summary>
        private void ProcessErrorInfor(string errorCode, string errorMsg)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    Logger.Instance.Info("VoiceInputViewModel", "ProcessErrorInfor", "Start and errorCode is {0}", errorCode);
                    EngineStateForUser = SpeechEngineStateEnum.Ready;
                    switch (errorCode)
                    {
                        case "NO_BALANCE":
                            // A missing balance goes to the balance prompt, which is given the
                            // voice-input window found by GetWindow (null if that window is not
                            // open).
                            BalanceManager.Instance.PromptForNoBalance(ViewType.VoiceInputMothed, GetWindow());
                            break;
                        case "VOICEINPUT_START_FAILED":
                            QUATAVIKLudp.Instance.Ludp_VoiceToText_ToastDisplay("Start error");
                            IsNotificationVisible = true;

                            // This is the only case that shows the service's own error message
                            // instead of a localized string.
                            Notification = new NotificationInfo
                            {
                                PreText = errorMsg,
                                CloseNotifiCationAction = new System.Action(OnCloseNotification)
                            };
                            break;
                        case "TIME_OUT":
                            QUATAVIKLudp.Instance.Ludp_VoiceToText_ToastDisplay("Translator pause");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo
                            {
                                PreText = StringResources.Translator_TimeoutPrompt,
                                CloseNotifiCationAction = new System.Action(OnCloseNotification),
                            };
                            break;
                        case "TOO_LONG_TIME_TRANSLATION":
                            QUATAVIKLudp.Instance.Ludp_VoiceToText_ToastDisplay("Work long time");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo
                            {
                                PreText = StringResources.TooLongTimePrompt,
                                CloseNotifiCationAction = new System.Action(OnCloseNotification),
                                HyperLinkAction = new System.Action(StartPrivate),
                                LinkText = StringResources.TranslateTimeoutPrompt_LinkText
                            };
                            break;
                        case "NETWORK_ERROR":
                            QUATAVIKLudp.Instance.Ludp_VoiceToText_ToastDisplay("Network error");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo
                            {
                                PreText = StringResources.NetWorkErrorMsg,
                                CloseNotifiCationAction = new System.Action(OnCloseNotification)
                            };
                            break;
                        case "SERVER_ERROR":
                            QUATAVIKLudp.Instance.Ludp_VoiceToText_ToastDisplay("Server error");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo
                            {
                                PreText = StringResources.NetWorkErrorMsg2,
                                CloseNotifiCationAction = new System.Action(OnCloseNotification)
                            };
                            break;
                        case "ACCOUNT_OCCUPIED":
                            QUATAVIKLudp.Instance.Ludp_VoiceToText_ToastDisplay("Multiple login");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo
                            {
                                PreText = StringResources.Account_Occupied,
                                CloseNotifiCationAction = new System.Action(OnCloseNotification)
                            };
                            break;
                        case "LONG_GAP_TRANSLATION":
                            QUATAVIKLudp.Instance.Ludp_VoiceToText_ToastDisplay("Translator pause, click go on");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo
                            {
                                PreText = StringResources.TranslateTimeoutPrompt,
                                CloseNotifiCationAction = new System.Action(OnCloseNotification),
                                HyperLinkAction = new System.Action(StartPrivate),
                                LinkText = StringResources.TranslateTimeoutPrompt_LinkText
                            };
                            break;
                        default:
                            QUATAVIKLudp.Instance.Ludp_VoiceToText_ToastDisplay("Unknown error");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo
                            {
                                PreText = StringResources.Default_ErrorMessage,
                                CloseNotifiCationAction = new System.Action(OnCloseNotification)
                            };
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("VoiceInputViewModel", "ProcessErrorInfor", "Failed for {0}", ex.Message);
                }
                Logger.Instance.Info("VoiceInputViewModel", "ProcessErrorInfor", "End");
            }));
        }

        /// <summary>
        /// Close action attached to every notification built in this class.
        /// </summary>
        private void OnCloseNotification()
        {
            IsNotificationVisible = false;
        }

        /// <summary>
        /// Returns the first open application window named VoiceInputWindow, or null when there is
        /// none.
        /// </summary>
        private System.Windows.Window GetWindow()
        {
            System.Windows.Window window = null;
            foreach (System.Windows.Window win in Application.Current.Windows)
            {
                if ("VoiceInputWindow".Equals(win?.Name))
                {
                    window = win;
                    break;
                }
            }
            return window;
        }

        /// <summary>
        /// Toggles dictation. Users without authorization are ignored, and the microphone is
        /// switched on before starting if it is off. A Started session is stopped with its run time
        /// reported; any other state starts a new session and records the start time.
        /// </summary>
        private void OnStartStopExecute(object obj)
        {
            if (!_isVsiAuthorized)
            {
                return;
            }
            if (!_isMicrophoneOn)
            {
                ViewModelManager.Instance.SwitchMicrophoneStatus();
            }

            try
            {
                if (EngineStateForUser == SpeechEngineStateEnum.Started)
                {
                    QUATAVIKLudp.Instance.Ludp_VoiceToText_VoiceStopClick((DateTimeOffset.Now - _startVoiceInputTime).TotalSeconds);
                    StopDictation();
                }
                else
                {
                    QUATAVIKLudp.Instance.Ludp_VoiceToText_VoiceStartClick(ConfigInstance?.CurrentSourceLanguage?.ID, ConfigInstance?.CurrentTargetLanguage?.ID);
                    StartPrivate();
                    _startVoiceInputTime = DateTimeOffset.Now;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("VoiceInputViewModel", "OnStartStopExecute", "Exception:{0}", e.Message);
            }
        }
        private bool CanStartStopExecute(object args)
        {    
            return true;
        }

        private void OnClearExecute(object obj)
        {   
            ClearPrivate();
        }

        /// <summary>
        /// Swaps source and target by matching language IDs. The original source is saved first
        /// because the first loop overwrites it. Example: English to Chinese becomes Chinese to
        /// English when Chinese is in the supported source list and English in the supported target
        /// list; a side with no match keeps its value. A running session is then stopped.
        /// </summary>
        private void OnExchangeLanguage(object obj)
        {
            try
            {
                LanguagesConfigItem sourceLanguage = ConfigInstance.CurrentSourceLanguage;
                foreach (var item in ConfigInstance.SupportedSourceLanguages)
                {
                    if (item.ID == ConfigInstance?.CurrentTargetLanguage?.ID)
                    {
                        ConfigInstance.CurrentSourceLanguage = item;
                        break;
                    }
                }
                foreach (LanguagesConfigItem item in ConfigInstance.SupportedTargetLanguages)
                {
                    if (item.ID == sourceLanguage.ID)
                    {
                        ConfigInstance.CurrentTargetLanguage = item;
                        break;
                    }
                }
                OnLanguageSelectionChanged();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VoiceInputViewModel", "OnExchangeLanguage", "Failed for {0}", ex.Message);
            }
        }

        private bool CanClearExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Reports the close click, then closes the view and stops dictation through ClosePrivate.
        /// </summary>
        private void OnCloseExecute(object obj)
        {
            QUATAVIKLudp.Instance.Ludp_VoiceToText_CloseClick();
            ClosePrivate(obj);
        }

        private bool CanCloseExecute(object obj)
        {
            return true;
        }

        private void OnSettingExecute(object obj)
        {
            return;       
        }
        private bool CanSettingExecute(object obj)
        {          
            return true;
        }

        /// <summary>
        /// Returns the engine to Ready and, when a dialog handler is attached, asks it to show
        /// failedMessage as a custom toast.
        /// </summary>
        private void UserOperationFailed(string failedMessage)
        {
            Logger.Instance.Info("VoiceInputViewModel", "ResetEnginStateForUser", "Begin ");

            try
            {
                EngineStateForUser = SpeechEngineStateEnum.Ready;

                if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
                {
                    ViewModelManager.Instance.ShowMessageDialogEvent(new ChangeViewEventArgs
                    {
                        FromView = ViewType.VoiceInputMothed,
                        ToView = ViewType.CustomToast,
                        MainMessage = failedMessage,
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VoiceInputViewModel", "ResetEnginStateForUser", "Failed for {0}", ex.Message);
            }

            Logger.Instance.Info("VoiceInputViewModel", "ResetEnginStateForUser", "End ");
        }

        /// <summary>
        /// Sets Begining and asks the service to start with the current source and target language
        /// IDs. A false result returns the state to Ready; success is confirmed later by the
        /// started event, which sets Started. Exceptions are caught and logged here, since async
        /// void callers cannot observe them.
        /// </summary>
        public async void StartPrivate()
        {
            Logger.Instance.Info("VoiceInputViewModel", "StartPrivate", "Start");
            try
            {
                EngineStateForUser = SpeechEngineStateEnum.Begining;

                Logger.Instance.Info("VoiceInputViewModel", "StartPrivate", "translate parameter is {0}, source Lang is {1}, target Lang is {2}",
                    VoiceSourceType.ClipBoard,
                    ConfigInstance?.CurrentSourceLanguage?.ID,
                    ConfigInstance?.CurrentTargetLanguage?.ID);

                if (!await SpeechServiceManager.Instance.StartVoiceinput(VoiceSourceType.ClipBoard, new LanguageInfo
                {
                    FromLanguage = ConfigInstance?.CurrentSourceLanguage?.ID,
                    ToLanguage = ConfigInstance?.CurrentTargetLanguage?.ID,
                }))
                {
                    EngineStateForUser = SpeechEngineStateEnum.Ready;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VoiceInputViewModel", "StartPrivate", "Exception:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Requests a stop unless one is already in progress or the engine is idle, so repeated
        /// calls send one stop. It sets Stopping only; the completed or force-stopped event later
        /// moves the state back to Ready.
        /// </summary>
        public async void StopDictation()
        {
            Logger.Instance.Info("VoiceInputViewModel", "StopDictation", "Start");
            try
            {
                if (EngineStateForUser == SpeechEngineStateEnum.Stopping || EngineStateForUser == SpeechEngineStateEnum.Ready)
                {
                    return;
                }
                EngineStateForUser = SpeechEngineStateEnum.Stopping;
                await SpeechServiceManager.Instance.StopVoiceinput();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VoiceInputViewModel", "StopDictation", "Exception:{0}", ex.Message);
            }
        }

        private void ClearPrivate()
        {
            Logger.Instance.Info("VoiceInputViewModel", "ClearPrivate", "Start");
            try
            {
                VoiceInputItems.Clear();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VoiceInputViewModel", "ClearPrivate", "Exception:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Stops a session that is starting or running so the new languages apply on the next
        /// start; an idle engine is left alone.
        /// </summary>
        public void OnLanguageSelectionChanged()
        {
            if (EngineStateForUser == SpeechEngineStateEnum.Begining || EngineStateForUser == SpeechEngineStateEnum.Started)
            {
                StopDictation();
            }
        }

        /// <summary>
        /// Raises CloseViewEvent for the voice-input view and stops dictation. The sender is passed
        /// along only while the service is not idle. Both branches set isClosed, so the method
        /// always returns true.
        /// </summary>
        private bool ClosePrivate(object obj)
        {
            Logger.Instance.Info("VoiceInputViewModel", "ClosePrivate", "Start");
            bool isClosed = false;
            if (SpeechServiceManager.Instance.VoiceinputStatus != SpeechServiceStatus.Idle)
            {
                if (ViewModelManager.Instance.CloseViewEvent != null)
                {
                    ViewModelManager.Instance.CloseViewEvent(new CloseViewEventArgs
                    {
                        CloseView = ViewType.VoiceInputMothed,
                        Sender = obj
                    });
                }
                StopDictation();
                isClosed = true;
            }
            else
            {
                if (ViewModelManager.Instance.CloseViewEvent != null)
                {
                    ViewModelManager.Instance.CloseViewEvent(new CloseViewEventArgs
                    {
                        CloseView = ViewType.VoiceInputMothed
                    });
                }
                StopDictation();
                isClosed = true;
            }
            Logger.Instance.Info("VoiceInputViewModel", "ClosePrivate", "End, IsClosed={0}", isClosed.ToString());
            return isClosed;
        }


        /// <summary>
        /// Lets the host close this view before exiting; returns ClosePrivate's result.
        /// </summary>
        public bool CheckoutBeforeAssistantExit(object paramter)
        {
            return ClosePrivate(paramter);
        }
        #endregion
        #region Event arg classes
        /// <summary>
        /// Carries whether dictation has started; OnClipboardHotKeyEvent raises it with true when
        /// the service reports a successful start.
        /// </summary>
        public class ClipboardHotKeyEventArgs : EventArgs
        {
            public bool IsStarted { get; set; }
        }

        public class VoiceInputFloatViewVisibilityArgs : EventArgs
        {
            public bool IsVisibility { get; set; }
        }
        protected virtual void OnClipboardHotKeyEvent(ClipboardHotKeyEventArgs e)
        {
            ClipboardHotKeyEvent?.Invoke(this, e);
        }
        /// <summary>
        /// Public raiser so other code can signal a change in the floating view's visibility to
        /// subscribers.
        /// </summary>
        public virtual void OnVoiceInputFloatViewVisibilityEvent(VoiceInputFloatViewVisibilityArgs e)
        {
            if (this.VoiceInputFloatViewVisibilityEvent != null)
            {
                this.VoiceInputFloatViewVisibilityEvent(this, e);
            }
        }

        #endregion
    }
}
