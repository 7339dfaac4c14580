/*
 * Runs a live speech-translation window. It exposes bindable state and commands, starts and stops
 * translation through SpeechServiceManager, and turns the service's events into subtitle rows. The
 * constructor subscribes to service and ViewModelManager events. Each translation event is queued
 * onto the WPF dispatcher and applied under _lock: results fold into CurrentTranslateItem and then
 * TranslateItems, and each row is appended to the file at SaveTranslateFilePath. Starting and
 * stopping only set EngineStateForUser to Begining or Stopping, and the service's events settle
 * it. Ending a session stops the service, then either discards the files or confirms with the
 * user, and resets through ClearTranslateDatas.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceSpeechService;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.ViewModel.common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Translator
{
    using Common = Evritra.Voice.Common;
    /// <summary>
    /// Only members marked [DataMember], here ConfigInstance and IsVsiAuthorized, take part when a
    /// DataContractSerializer writes or reads this view model; the rest of its state is not
    /// serialized.
    /// </summary>
    [DataContract]
    public class TranslateViewModel : VoiceViewModelBase
    {
        private class TranslationTemp
        {
            public String Guid { get; set; }
            public String SentenceId { get; set; }
        }

        /// <summary>
        /// Public delegate field that SaveDisplayTextMode invokes with the new mode each time
        /// DisplayTextMode is assigned. It is null until a caller attaches a handler, so the
        /// assignment made during construction reaches no one.
        /// </summary>
        public Action<TranslateDisplayMode> DisplayTypeChangedEvent;
        private List<TranslationTemp> _translateTempItems = new List<TranslationTemp>();
        /// <summary>
        /// Held while each dispatched translation event is applied, so the switch in
        /// ProcessTranslateEvent handles one event at a time against CurrentTranslateItem and
        /// TranslateItems.
        /// </summary>
        private object _lock = new object();
        // Unknown (null) until the main client reports the microphone's state.
        private bool? _isMicrophoneOn;
        /// <summary>
        /// Base path without extension; ".txt" and ".wav" are appended to find the session's text
        /// and audio files. Empty means no path yet: SetSaveTranslateFilePath creates one at the
        /// next start, and ClearTranslateDatas empties it again. A pause and restart therefore keep
        /// writing to the same pair of files.
        /// </summary>
        public string SaveTranslateFilePath = "";
        /// <summary>
        /// Starts unsignalled and is set whenever the service reports TranslationFinished or
        /// TranslationStopped. The background task in EndCurrentTranslateSessionPrompt waits on it
        /// before deleting files. Because it resets automatically, one Set releases one wait, and a
        /// Set with no waiter stays signalled, so the next WaitOne returns at once.
        /// </summary>
        private AutoResetEvent _autoEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set to true by OnChangeLanguage; nothing in this class sets it back to false.
        /// </summary>
        public bool IsTapLanguageElement = false;
        /// <summary>
        /// Moment of the last start click, or MinValue when no run is being timed. The stop, pause
        /// and end handlers report the elapsed seconds once and then reset it. For a start at
        /// 10:00:00 and a stop at 10:02:30 the reported value is 150.
        /// </summary>
        private DateTimeOffset _startTranslateTime = DateTimeOffset.MinValue;
        public static bool S_EventWaitHandle = true;
        private static string ClassName = typeof(TranslateViewModel).Name;
        /// <summary>
        /// Number of rows in TranslateItems at the moment StartPrivate last asked the service to
        /// start.
        /// </summary>
        private int _startIndex = 0;
        //*****************UI控件数据绑定部分************************************
        private bool _isNotificationVisible;
        private string _icon;
        private bool _isSticking;
        private int _reminderTimeDisplayNum;
        private string _reminderTimeDisplayStr;
        private bool _sourcePanelFocused;
        private bool _isCheckMic;
        /// <summary>
        /// Rows for sentences that have left CurrentTranslateItem, in arrival order.
        /// ProcessTranslateData may still replace a row in place when later results for its
        /// sentence arrive.
        /// </summary>
        private ObservableCollection<TranslateItem> _translateItems = new ObservableCollection<TranslateItem>();
        /// <summary>
        /// The sentence still being recognised. A fresh TranslateItem with no SentenceId means no
        /// sentence is in progress, and the event handlers test for this before moving it into
        /// TranslateItems.
        /// </summary>
        private TranslateItem _currentTranslateItem = new TranslateItem();
        private TranslateConfigLocal _configInstance = new TranslateConfigLocal();
        private NotificationInfo _notification = new NotificationInfo();
        private string _activities = "";
        /// <summary>
        /// Default until InitDisplayTextMode finds one of the three accepted values in the client
        /// configuration.
        /// </summary>
        private TranslateDisplayMode _displayTextMode = TranslateDisplayMode.Both;
        private ObservableCollection<TranslatorHistoryRecordItem> _historyRecords;
        /// <summary>
        /// Only the service's events move this to Started or back to Ready; StartPrivate and
        /// StopTranslateService set the in-between Begining and Stopping states.
        /// </summary>
        private SpeechEngineStateEnum _engineStateForUser = SpeechEngineStateEnum.Ready;
        /// <summary>
        /// Stays End until a pause or end request sets Pause; a completed end sets End again.
        /// </summary>
        private TranscrribeSessionStatus _sessionState = TranscrribeSessionStatus.End;
        /// <summary>
        /// True only for the first session. ClearTranslateDatas sets it and ToSaveTextFile to
        /// false, and both flags decide in CheckForDeleteTextFileAndAudioFile whether the session
        /// files survive.
        /// </summary>
        private bool _toSaveAudioFile = true;
        /// <summary>
        /// Six levels for the sound-wave bars, each a fraction of 1. Every RecordingSoundIntensity
        /// event inserts one value at index 0 and removes one element equal to the current last
        /// value, so the count stays at six.
        /// </summary>
        private ObservableCollection<double> _intensityPercent = new ObservableCollection<double>() { 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Mirrors the VSI status reported by ViewModelManager. OnStartStopExecute does nothing
        /// while it is false, and the microphone-muted notice appears only while it is true.
        /// </summary>
        private bool _isVsiAuthorized;
        private DelegateCommand _startStopCommand;
        private DelegateCommand _pauseCommand;
        private DelegateCommand _endSessionCommand;
        private DelegateCommand _clearCommand;
        private DelegateCommand _voiceInputChangeCommand;
        private DelegateCommand _settingCommand;
        private DelegateCommand _saveMinutesCommand;
        private DelegateCommand _exchangeLangCommand;
        private DelegateCommand _changeLanguageCommand;

        /// <summary>
        /// 每行的字幕集合
        /// </summary>
        public ObservableCollection<TranslateItem> TranslateItems
        {
            get { return _translateItems; }
            set
            {
                _translateItems = value;
                this.OnPropertyChanged("TranslateItems");
            }
        }

        /// <summary>
        /// 显示当前翻译内容
        /// </summary>
        public TranslateItem CurrentTranslateItem
        {
            get { return _currentTranslateItem; }
            set
            {
                _currentTranslateItem = value;
                this.OnPropertyChanged("CurrentTranslateItem");
            }
        }

        /// <summary>
        /// 配置信息
        /// </summary>
        [DataMember]
        public TranslateConfigLocal ConfigInstance
        {
            get { return _configInstance; }
            set
            {
                _configInstance = value;
                this.OnPropertyChanged("ConfigInstance");
            }
        }

        /// <summary>
        /// 提示信息（包括常规信息和超链接信息）
        /// </summary>
        public NotificationInfo Notification
        {
            get { return _notification; }
            set
            {
                _notification = value;
                this.OnPropertyChanged("Notification");
            }
        }

        /// <summary>
        /// 提示信息是否显示
        /// </summary>
        public bool IsNotificationVisible
        {
            get { return _isNotificationVisible; }
            set
            {
                _isNotificationVisible = value;
                this.OnPropertyChanged("IsNotificationVisible");
            }
        }

        /// <summary>
        /// 窗口图标
        /// </summary>
        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                this.OnPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// 是否置顶显示
        /// </summary>
        public bool IsSticking
        {
            get { return _isSticking; }
            set
            {
                // Assigning the current value returns here, so WindowStateManager is updated and
                // the click is tracked only on a real change.
                if (_isSticking == value)
                {
                    return;
                }
                _isSticking = value;
                WindowStateManager.Instance.IsStick = value;
                this.OnPropertyChanged("IsSticking");
                //Track StickClick
                List<Tuple<string, string>> list = new List<Tuple<string, string>>();
                // Records whether translation was in the Started state at the moment of the click,
                // together with the new stick state, and passes both to LudpWapper.Instance.Track.
                list.Add(new Tuple<string, string>("TranslatorStatus", EngineStateForUser == SpeechEngineStateEnum.Started ? "Translating" : "Stopped"));
                list.Add(new Tuple<string, string>("IsSticking", _isSticking.ToString()));
                LudpWapper.Instance.Track("Translator", "Stick", list);
            }
        }

        /// <summary>
        /// 可以添加模块提示信息的数量
        /// </summary>
        public int ReminderTimeDisplayNum
        {
            get { return _reminderTimeDisplayNum; }
            set
            {
                _reminderTimeDisplayNum = value;
                this.OnPropertyChanged("ReminderTimeDisplayNum");
            }
        }

        /// <summary>
        /// 模块提示信息
        /// </summary>
        public string ReminderTimeDisplayStr
        {
            get { return _reminderTimeDisplayStr; }
            set
            {
                _reminderTimeDisplayStr = value;
                this.OnPropertyChanged("ReminderTimeDisplayStr");
            }
        }

        /// <summary>
        /// 正在进行的activities
        /// </summary>
        public string Activities
        {
            get { return _activities; }
            set
            {
                _activities = value;
                this.OnPropertyChanged("Activities");
            }
        }

        /// <summary>
        /// 说话者状态是否聚焦
        /// </summary>
        public bool SourcePanelFocused
        {
            get { return _sourcePanelFocused; }
            set
            {
                _sourcePanelFocused = value;
                // Focus cannot be kept while there are no completed rows. Any value assigned while
                // TranslateItems is empty ends up false, and the change is still raised so the
                // view resets.
                if (TranslateItems.Count == 0)
                {
                    _sourcePanelFocused = false;
                }
                this.OnPropertyChanged("SourcePanelFocused");
            }
        }

        /// <summary>
        /// 是否打开麦克风
        /// </summary>
        public bool IsCheckMic
        {
            get { return _isCheckMic; }
            set
            {
                _isCheckMic = value;
                if (_isCheckMic)
                {
                    // Checking the box turns the microphone on when it is known to be muted, and
                    // makes the input both microphone and speaker. Unchecking leaves the microphone
                    // as it is and uses the speaker only.
                    if (_isMicrophoneOn == false)
                    {
                        ViewModelManager.Instance.SwitchMicrophoneStatus();
                    }
                    ConfigInstance.TranslatorVoiceInputType = VoiceSourceType.Mic_Speaker;
                }
                else
                {
                    ConfigInstance.TranslatorVoiceInputType = VoiceSourceType.Speaker;
                }
                this.OnPropertyChanged("IsCheckMic");
            }
        }

        /// <summary>
        /// 当前显示的翻译模式类型
        /// </summary>
        public TranslateDisplayMode DisplayTextMode
        {
            get { return _displayTextMode; }
            set
            {
                // There is no equality check, so every assignment, including the same mode,
                // rewrites the configuration entry and fires DisplayTypeChangedEvent.
                _displayTextMode = value;
                SaveDisplayTextMode();
                this.OnPropertyChanged("DisplayTextMode");
            }
        }

        /// <summary>
        /// 翻译服务状态
        /// </summary>
        public SpeechEngineStateEnum EngineStateForUser
        {
            get { return _engineStateForUser; }
            set
            {
                _engineStateForUser = value;
                this.OnPropertyChanged("EngineStateForUser");
            }
        }

        /// <summary>
        /// 录音文件保存状态
        /// </summary>
        public TranscrribeSessionStatus SessionState
        {
            get { return _sessionState; }
            set
            {
                _sessionState = value;
                this.OnPropertyChanged("SessionState");
            }
        }

        /// <summary>
        /// 是否保存音频文件
        /// </summary>
        public bool ToSaveAudioFile
        {
            get { return _toSaveAudioFile; }
            set
            {
                // Assigning the same value returns without raising PropertyChanged.
                if (_toSaveAudioFile == value)
                {
                    return;
                }
                _toSaveAudioFile = value;
                this.OnPropertyChanged("ToSaveAudioFile");
            }
        }

        /// <summary>
        /// 是否保存文本文件
        /// </summary>
        public bool ToSaveTextFile { get; set; }

        /// <summary>
        /// 声波显示的条数集合
        /// </summary>
        public ObservableCollection<double> IntensityPercent
        {
            get { return _intensityPercent; }
            set
            {
                _intensityPercent = value;
                this.OnPropertyChanged("IntensityHeight");
            }
        }

        /// <summary>
        /// 历史记录
        /// </summary>
        public ObservableCollection<TranslatorHistoryRecordItem> HistoryRecords
        {
            // Null until InitHistoryRecords runs; that method replaces the whole collection.
            get { return _historyRecords; }
            set
            {
                _historyRecords = value;
                OnPropertyChanged("HistoryRecords");
            }
        }

        /// <summary>
        /// 是否取得VSI授权
        /// </summary>
        [DataMember]
        public bool IsVsiAuthorized
        {
            get { return _isVsiAuthorized; }
            set
            {
                _isVsiAuthorized = value;
                OnPropertyChanged("IsVsiAuthorized");
            }
        }

        //***********Command defined************************
        /// <summary>
        /// 开始和暂停执行Command命令
        /// </summary>
        public DelegateCommand StartStopCommand
        {
            get { return _startStopCommand; }
            set { _startStopCommand = value; OnPropertyChanged("StartStopCommand"); }
        }

        /// <summary>
        /// 暂停执行的Command命令
        /// </summary>
        public DelegateCommand PauseCommand
        {
            get { return _pauseCommand; }
            set { _pauseCommand = value; OnPropertyChanged("PauseCommand"); }
        }

        /// <summary>
        /// 结束会话的Command
        /// </summary>
        public DelegateCommand EndSessionCommand
        {
            get { return _endSessionCommand; }
            set { _endSessionCommand = value; OnPropertyChanged("EndSessionCommand"); }
        }

        /// <summary>
        /// 清空执行的Command命令
        /// </summary>
        public DelegateCommand ClearCommand
        {
            get { return _clearCommand; }
            set { _clearCommand = value; OnPropertyChanged("ClearCommand"); }
        }

        /// <summary>
        /// 麦输入来源选择 执行的Command命令
        /// </summary>
        public DelegateCommand VoiceInputChangeCommand
        {
            get { return _voiceInputChangeCommand; }
            set { _voiceInputChangeCommand = value; OnPropertyChanged("VoiceInputChangeCommand"); }
        }

        /// <summary>
        /// 设置 执行的Command命令
        /// </summary>
        public DelegateCommand SettingCommand
        {
            get { return _settingCommand; }
            set { _settingCommand = value; OnPropertyChanged("SettingCommand"); }
        }

        /// <summary>
        /// 保存纪要 执行的Command命令
        /// </summary>
        public DelegateCommand SaveMinutesCommand
        {
            get { return _saveMinutesCommand; }
            set { _saveMinutesCommand = value; OnPropertyChanged("SaveMinutesCommand"); }
        }

        /// <summary>
        /// 交换语言方向 执行的Command命令 
        /// </summary>
        public DelegateCommand ExchangeLangCommand
        {
            get { return _exchangeLangCommand; }
            set { _exchangeLangCommand = value; OnPropertyChanged("ExchangeLangCommand"); }
        }

        /// <summary>
        /// 改变源语言的 执行的Command命令
        /// </summary>
        public DelegateCommand ChangeLanguageCommand
        {
            get { return _changeLanguageCommand; }
            set { _changeLanguageCommand = value; OnPropertyChanged("ChangeLanguageCommand"); }
        }

        //***************Command命令的实现部分*****************************//
        public TranslateViewModel()
        {
            // Every can-execute callback passed here returns true, so all commands stay enabled.
            // OnStartStopExecute performs its own VSI check instead.
            StartStopCommand = new DelegateCommand(OnStartStopExecute, CanStartStopExecute);
            PauseCommand = new DelegateCommand(OnPauseTranslateExecute, (b) => true);
            EndSessionCommand = new DelegateCommand(OnEndSessionExecute, (b) => true);
            ClearCommand = new DelegateCommand(OnClearExecute, CanClearExecute);
            SaveMinutesCommand = new DelegateCommand(OnSaveExecute, CanSaveExecute);
            SettingCommand = new DelegateCommand(OnSettingExecute, CanSettingExecute);

            VoiceInputChangeCommand = new DelegateCommand(OnVoiceSourceTypeChanged, (b) => true);
            ExchangeLangCommand = new DelegateCommand(OnSwopLanguage, (o) => true);
            ChangeLanguageCommand = new DelegateCommand(OnChangeLanguage, (o) => true);

            // Removing each handler before adding it keeps it attached at most once for this
            // instance. Through these handlers the singletons also hold a reference to this view
            // model.
            SpeechServiceManager.Instance.SpeechTranslationEvent -= ProcessTranslateEvent;
            SpeechServiceManager.Instance.SpeechTranslationEvent += ProcessTranslateEvent;
            SpeechServiceManager.Instance.LanguageCapabilityChanged -= OnLanguageCapabilityChanged;
            SpeechServiceManager.Instance.LanguageCapabilityChanged += OnLanguageCapabilityChanged;
            ViewModelManager.Instance.VSIStatusChangedEvent -= Instance_VSIStatusChanged;
            ViewModelManager.Instance.VSIStatusChangedEvent += Instance_VSIStatusChanged;
            ViewModelManager.Instance.MicrophoneStatusChanged -= System_MicrophoneChanged;
            ViewModelManager.Instance.MicrophoneStatusChanged += System_MicrophoneChanged;
            // Initial runs before InitUIData because the IsCheckMic assignment there writes
            // TranslatorVoiceInputType into this same ConfigInstance.
            ConfigInstance.Initial();
            // When the stored mode is recognised, the DisplayTextMode setter writes it straight
            // back to the configuration.
            InitDisplayTextMode();
            // _isMicrophoneOn is still null at this point, so IsCheckMic cannot switch the
            // microphone during initialisation.
            InitUIData();
        }

        /// <summary>
        /// 麦克风状态改变
        /// </summary>
        /// <param name="obj"></param>
        private void System_MicrophoneChanged(bool obj)
        {
            // The state is recorded first because the IsCheckMic setter below reads
            // _isMicrophoneOn and would otherwise act on the previous value. With obj false,
            // IsCheckMic becomes false and the input switches to speaker only.
            _isMicrophoneOn = obj;
            IsCheckMic = obj;
            // The muted notice offers a link that calls SwitchMicrophoneStatus. Every other case
            // hides whatever notification is showing, including an error notice.
            if (_isVsiAuthorized && !obj)
            {
                QUATAVIKLudp.Instance.Ludp_Translator_ToastDisplay("Microphone mute");
                IsNotificationVisible = true;
                Notification = new NotificationInfo()
                {
                    PreText = Localization.PresenterDisplay.StringResources.Notify_MicrophoneMute,
                    CloseNotifiCationAction = OnCloseNotification,
                    HyperLinkAction = ViewModelManager.Instance.SwitchMicrophoneStatus,
                    LinkText = Localization.PresenterDisplay.StringResources.Notify_MicrophoneMuteAction
                };
            }
            else
            {
                IsNotificationVisible = false;
            }
        }

        /// <summary>
        /// 请求关闭麦克风对话框
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool RequestCloseMicrophoneInput(object obj)
        {
            // Returns true when no dialog handler is registered, and otherwise returns the
            // handler's answer. This confirm dialog has no save-file check box, and obj is passed
            // on as its Sender.
            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                if (ViewModelManager.Instance.ShowMessageDialogEvent(new ChangeViewEventArgs()
                {
                    FromView = ViewType.Translator,
                    ToView = ViewType.MessageDialog,
                    MainMessage = Localization.PresenterDisplay.StringResources.Translator_MicphoneClose_Sub,
                    Title = Localization.PresenterDisplay.StringResources.Dialog_Confirm_Title,
                    MessageDialogType = Dialog_Type.Confirm,
                    ShowSaveFileCheck = false,
                    Sender = obj,
                    YesBtn_Text = Localization.PresenterDisplay.StringResources.Dialog_MuteMic_CloseBtn,
                    NoBtn_Text = Localization.PresenterDisplay.StringResources.Dialog_MuteMic_CancelBtn
                }))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// VSI状态改变回调
        /// </summary>
        /// <param name="type"></param>
        private void Instance_VSIStatusChanged(bool type)
        {
            IsVsiAuthorized = type;
        }

        /// <summary>
        /// 语言能力配置改变回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLanguageCapabilityChanged(object sender, LanguagesConfigData e)
        {
            // Reloads the supported language lists in ConfigInstance whenever the service reports
            // new language capabilities.
            ConfigInstance.SetSupportedLanguageList();
        }

        /// <summary>
        /// 翻译事件回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessTranslateEvent(object sender, ServiceTranslationEventArgs e)
        {
            try
            {
                // BeginInvoke only queues the work, so the service's thread returns at once. The
                // catch below covers the queuing alone; an exception thrown inside the delegate
                // surfaces on the dispatcher instead.
                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    lock (_lock)
                    {
                        switch (e.Type)
                        {
                            case SpeechServiceEventType.TranslationStarted:
                                // Any notification is hidden on start. A non-empty ErrorCode means
                                // the start failed, and ProcessErrorInfor then returns the state
                                // to Ready and shows the reason.
                                IsNotificationVisible = false;
                                if (String.IsNullOrEmpty(e.ErrorCode))
                                {
                                    EngineStateForUser = SpeechEngineStateEnum.Started;
                                }
                                else
                                {
                                    ProcessErrorInfor(e.ErrorCode, e.ErrorMsg);
                                }
                                break;
                            case SpeechServiceEventType.TranslationFinished:
                            case SpeechServiceEventType.TranslationStopped:
                                // Finished and Stopped are handled alike. Signalling _autoEvent
                                // releases a file clean-up waiting in
                                // EndCurrentTranslateSessionPrompt.
                                EngineStateForUser = SpeechEngineStateEnum.Ready;
                                _autoEvent.Set();
                                // Unlike the start case, an error message without a code also
                                // reaches ProcessErrorInfor, which then falls to its default
                                // notice.
                                if (!String.IsNullOrEmpty(e.ErrorCode) || !String.IsNullOrEmpty(e.ErrorMsg))
                                {
                                    ProcessErrorInfor(e.ErrorCode, e.ErrorMsg);
                                }
                                // A sentence still in progress when the service stops is kept as a
                                // row and written to the file, even though it never received an
                                // end flag. The fresh item afterwards marks that no sentence is in
                                // progress.
                                if (CurrentTranslateItem != null
                                    && !String.IsNullOrEmpty(CurrentTranslateItem.SentenceId))
                                {
                                    TranslateItems.Add(CurrentTranslateItem);
                                    ViewModelFilesHelper.Instance.WriteTranslateItemToFile(SaveTranslateFilePath, CurrentTranslateItem);
                                }
                                CurrentTranslateItem = new TranslateItem();
                                break;
                            case SpeechServiceEventType.TranslationResult:
                                ProcessTranslateData(e);
                                break;
                            case SpeechServiceEventType.RecordingSoundIntensity:
                                // Levels that arrive in any state but Started are dropped.
                                // SoundIntensity is divided by 100, so a reading of 45 enters
                                // IntensityPercent as 0.45 at the front.
                                if (_engineStateForUser == SpeechEngineStateEnum.Started)
                                {
                                    IntensityPercent.Insert(0, e.SoundIntensity / 100d);
                                    IntensityPercent.Remove(_intensityPercent.LastOrDefault());
                                }
                                break;
                        }
                    }
                }, null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), "Instance_SpeechTranslationEvent", "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// 处理并显示翻译的字幕
        /// </summary>
        /// <param name="e"></param>
        private void ProcessTranslateData(ServiceTranslationEventArgs e)
        {
            // Results that arrive in any state but Started, such as while Stopping, are discarded.
            if (EngineStateForUser != SpeechEngineStateEnum.Started)
            {
                return;
            }
            // Both texts are required; a result with either side empty is logged and ignored.
            if (string.IsNullOrEmpty(e.SourceText)
                || string.IsNullOrEmpty(e.TargetText))
            {
                Logger.Instance.Error(ClassName,
                                      nameof(ProcessTranslateData),
                                      "return because the return translate value is null");
                return;
            }
            // Each result produces a new item rather than editing the shown one, so bindings
            // refresh through the CurrentTranslateItem or collection change notifications.
            var newTranslateItem = new TranslateItem
            {
                SentenceId = e.SentenceId,
                SourceText = e.SourceText,
                TargetText = e.TargetText,
                CurrentOffset = e.CurrentOffset,
                CurrentTime = e.CurrentTime,
                IsCompleted = e.IsEnd
            };
            //如果是同一句话，则直接更改该item
            if (e.SentenceId.Equals(CurrentTranslateItem.SentenceId))
            {
                CurrentTranslateItem = newTranslateItem;
                // When the end flag arrives, the sentence moves to TranslateItems and the file,
                // and a blank item takes its place. For results s1 partial, s1 partial and s1 end,
                // the current line changes twice and then becomes one row.
                if (e.IsEnd)
                {
                    TranslateItems.Add(CurrentTranslateItem);
                    ViewModelFilesHelper.Instance.WriteTranslateItemToFile(SaveTranslateFilePath, CurrentTranslateItem);
                    CurrentTranslateItem = new TranslateItem();
                }
            }
            else
            {
                // With no sentence in progress the result becomes current. One that is already
                // complete, such as a single final result, goes straight to the list and the file.
                if (CurrentTranslateItem == null || String.IsNullOrEmpty(CurrentTranslateItem.SentenceId))
                {
                    CurrentTranslateItem = newTranslateItem;
                    if (CurrentTranslateItem.IsCompleted)
                    {
                        TranslateItems.Add(CurrentTranslateItem);
                        ViewModelFilesHelper.Instance.WriteTranslateItemToFile(SaveTranslateFilePath, CurrentTranslateItem);
                        CurrentTranslateItem = new TranslateItem();
                    }
                }
                else
                {
                    // A different sentence arrived while one is in progress. Searching the
                    // completed rows for the incoming SentenceId tells a new sentence apart from a
                    // late update to an earlier one.
                    var sameTranslateItem = TranslateItems.Where(r => r.SentenceId == e.SentenceId).FirstOrDefault();
                    //如果是新的一句话，则直接等待
                    if (sameTranslateItem == null)
                    {
                        //把之前那条内容加到list中
                        TranslateItems.Add(CurrentTranslateItem);
                        // The pushed item may still be incomplete. Its SentenceId is now in
                        // TranslateItems, so later results for it take the update path below
                        // instead of starting a new row.
                        ViewModelFilesHelper.Instance.WriteTranslateItemToFile(SaveTranslateFilePath, CurrentTranslateItem);
                        //替换成当前正在翻译的这条内容
                        CurrentTranslateItem = newTranslateItem;
                    }
                    else
                    {
                        Logger.Instance.Info(ClassName,
                                             nameof(ProcessTranslateData),
                                             $"new sentence is found in list, result is {sameTranslateItem.SentenceId}, and it's property isComplete={sameTranslateItem.IsCompleted}");
                        //如果同一句翻译，且前边已经翻译完成，则直接抛弃
                        if (sameTranslateItem.IsCompleted)
                        {
                            // A late result for a row already marked complete is dropped, so a
                            // finished line never changes.
                            return;
                        }
                        //同一句翻译，直接修改现在list中保存的结果
                        else
                        {
                            var index = TranslateItems.IndexOf(sameTranslateItem);
                            // The row is replaced rather than edited, so the ObservableCollection
                            // raises a Replace change and the bound view refreshes that row. Its
                            // final version is written to the file as well.
                            TranslateItems[index] = newTranslateItem;
                            if (newTranslateItem.IsCompleted)
                            {
                                ViewModelFilesHelper.Instance.WriteTranslateItemToFile(SaveTranslateFilePath, newTranslateItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理翻译的错误信息
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMsg"></param>
        private void ProcessErrorInfor(string errorCode, string errorMsg)
        {
            // Invoke runs the block synchronously. When called from the dispatcher thread, as
            // ProcessTranslateEvent does, it runs inline at once.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    Logger.Instance.Error(nameof(TranslateViewModel), nameof(ProcessErrorInfor), "Start and errorMsg is {0}", errorCode);
                    // Every error returns the displayed state to Ready before a notice is chosen.
                    EngineStateForUser = SpeechEngineStateEnum.Ready;
                    // Codes are matched exactly, including case. Any unlisted code, including a
                    // null or empty one, falls to the default notice.
                    switch (errorCode)
                    {
                        case "TRANSLATION_START_FAILED":
                            // Shows the service's own message text, with only a close action.
                            QUATAVIKLudp.Instance.Ludp_Translator_ToastDisplay("Start error");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = errorMsg,
                                CloseNotifiCationAction = OnCloseNotification,
                            };
                            break;

                        case "TIME_OUT":
                            // The link on this notice calls StartPrivate directly. It restarts
                            // translation with the current settings, without the VSI check, the
                            // microphone switch or the start timing done by OnStartStopExecute.
                            QUATAVIKLudp.Instance.Ludp_Translator_ToastDisplay("Trasnlator pause");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.TranslateTimeoutPrompt,
                                CloseNotifiCationAction = OnCloseNotification,
                                HyperLinkAction = StartPrivate,
                                LinkText = StringResources.TranslateTimeoutPrompt_LinkText,
                            };
                            break;

                        case "NO_BALANCE":
                            // Balance handling goes to BalanceManager together with the translator
                            // window, which is null when no open window is named
                            // TranslatorMainWindow. No notice is set here.
                            BalanceManager.Instance.PromptForNoBalance(ViewType.Translator, GetWindow());
                            break;


                        case "TOO_LONG_TIME_TRANSLATION":
                            QUATAVIKLudp.Instance.Ludp_Translator_ToastDisplay("Work long time");
                            IsNotificationVisible = true;
                            // Offers the same restart link as TIME_OUT, with its own prompt text.
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.TooLongTimePrompt,
                                CloseNotifiCationAction = OnCloseNotification,
                                HyperLinkAction = this.StartPrivate,
                                LinkText = StringResources.TranslateTimeoutPrompt_LinkText
                            };
                            break;

                        case "NETWORK_ERROR":
                            QUATAVIKLudp.Instance.Ludp_Translator_ToastDisplay("Network error");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.NetWorkErrorMsg,
                                CloseNotifiCationAction = OnCloseNotification,
                            };
                            break;

                        case "SERVER_ERROR":
                            // Uses a second network message text, separate from the one for
                            // NETWORK_ERROR.
                            QUATAVIKLudp.Instance.Ludp_Translator_ToastDisplay("Server error");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.NetWorkErrorMsg2,
                                CloseNotifiCationAction = OnCloseNotification,
                            };
                            break;

                        case "ACCOUNT_OCCUPIED":
                            QUATAVIKLudp.Instance.Ludp_Translator_ToastDisplay("Multiple login");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.Account_Occupied,
                                CloseNotifiCationAction = OnCloseNotification,
                            };
                            break;
                        case "LONG_GAP_TRANSLATION":
                            QUATAVIKLudp.Instance.Ludp_Translator_ToastDisplay("Translator pause, click go on");
                            IsNotificationVisible = true;
                            // Shows the same prompt and restart link as TIME_OUT.
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.TranslateTimeoutPrompt,
                                CloseNotifiCationAction = OnCloseNotification,
                                HyperLinkAction = StartPrivate,
                                LinkText = StringResources.TranslateTimeoutPrompt_LinkText,
                            };
                            break;
                        default:
                            QUATAVIKLudp.Instance.Ludp_Translator_ToastDisplay("Unknown error");
                            IsNotificationVisible = true;
                            Notification = new NotificationInfo()
                            {
                                PreText = StringResources.Default_ErrorMessage,
                                CloseNotifiCationAction = OnCloseNotification,
                            };
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(nameof(TranslateViewModel), nameof(ProcessErrorInfor), "Failed for {0}", ex.Message);
                }
                // Logged after the try, so it appears even when building the notice failed.
                Logger.Instance.Info(nameof(TranslateViewModel), nameof(ProcessErrorInfor), "End");
            }));
        }

        /// <summary>
        /// 关闭移动提示
        /// </summary>
        private void OnCloseNotification()
        {
            IsNotificationVisible = false;
        }

        /// <summary>
        /// 开启停止翻译的Command命令
        /// </summary>
        /// <param name="obj"></param>
        private void OnStartStopExecute(object obj)
        {
            // Without VSI authorization the command is ignored silently, with no notice.
            if (!_isVsiAuthorized)
            {
                return;
            }
            // When the microphone box is checked and the microphone is known to be muted, it is
            // switched on before either branch runs, including a stop.
            if (IsCheckMic && _isMicrophoneOn == false)
            {
                ViewModelManager.Instance.SwitchMicrophoneStatus();
            }
            try
            {
                Logger.Instance.Info(nameof(TranslateViewModel),
                                     nameof(OnStartStopExecute),
                                     "Begin and engineStateForUser is {0}",
                                     EngineStateForUser);

                // Only Started takes the stop branch; Ready, Begining and Stopping all take the
                // start branch.
                if (EngineStateForUser == SpeechEngineStateEnum.Started)
                {
                    // Reports the run length once, then clears the timestamp so the pause or end
                    // handlers do not report the same run again.
                    if (_startTranslateTime != DateTimeOffset.MinValue)
                    {
                        QUATAVIKLudp.Instance.Ludp_Translator_TranslationStopClick((DateTimeOffset.Now - _startTranslateTime).TotalSeconds);
                        _startTranslateTime = DateTimeOffset.MinValue;
                    }
                    // The command parameter becomes the Sender of the confirmation dialog, which
                    // is shown only when there is translated text to keep.
                    EndCurrentTranslateSessionPrompt(obj);
                }
                else
                {
                    QUATAVIKLudp.Instance.Ludp_Translator_TranslationStartClick(_configInstance.CurrentSourceLanguage?.ID, _configInstance.CurrentTargetLanguage?.ID, _isCheckMic, DisplayTextMode.ToString());
                    // StartPrivate returns at its first await, so the timestamp is taken when the
                    // request is sent, before the service confirms with TranslationStarted.
                    StartPrivate();
                    _startTranslateTime = DateTimeOffset.Now;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), nameof(OnStartStopExecute), "Exception:{0}", ex.Message);
            }
            Logger.Instance.Info(nameof(TranslateViewModel),
                                 nameof(OnStartStopExecute),
                                 "End");
        }

        /// <summary>
        /// 暂停翻译的Command命令
        /// </summary>
        /// <param name="obj"></param>
        private void OnPauseTranslateExecute(object obj)
        {
            if (_startTranslateTime != DateTimeOffset.MinValue)
            {
                QUATAVIKLudp.Instance.Ludp_Translator_TranslationPauseClick((DateTimeOffset.Now - _startTranslateTime).TotalSeconds);
                _startTranslateTime = DateTimeOffset.MinValue;
            }
            // A pause stops the service but keeps the rows and SaveTranslateFilePath, so the next
            // start continues writing the same files.
            SessionState = TranscrribeSessionStatus.Pause;
            StopTranslateService();
        }

        /// <summary>
        /// 结束会话的Command命令
        /// </summary>
        /// <param name="obj"></param>
        private void OnEndSessionExecute(object obj)
        {
            if (_startTranslateTime != DateTimeOffset.MinValue)
            {
                QUATAVIKLudp.Instance.Ludp_Translator_TranslationStopClick((DateTimeOffset.Now - _startTranslateTime).TotalSeconds);
                _startTranslateTime = DateTimeOffset.MinValue;
            }
            // The translator window, or null, becomes the dialog's Sender. isClose stays false, so
            // the dialog uses the end-session wording.
            Window window = GetWindow();
            EndCurrentTranslateSessionPrompt(window);
        }

        /// <summary>
        /// 判断是否可以执行开始翻译的command命令
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool CanStartStopExecute(object args)
        {
            return true;
        }

        /// <summary>
        /// 清空翻译的执行Command命令
        /// </summary>
        /// <param name="obj"></param>
        private void OnClearExecute(object obj)
        {
            ClearPrivate();
        }

        /// <summary>
        /// 翻译输入来源更改后会调用到此
        /// </summary>
        /// <param name="obj"></param>
        private void OnVoiceSourceTypeChanged(object obj)
        {
            Logger.Instance.Info("TranslateviewModel",
                                     "OnVoiceSourceTypeChanged",
                                     "Begin");
            // Only a starting or running session is stopped. Translation is not restarted, so the
            // new input takes effect at the next start.
            if (EngineStateForUser == SpeechEngineStateEnum.Begining || EngineStateForUser == SpeechEngineStateEnum.Started)
            {
                StopTranslateService();
            }
            Logger.Instance.Info("TranslateviewModel",
                                     "OnVoiceSourceTypeChanged",
                                     "End");
        }

        private void OnCopyExecute(object obj)
        {
        }

        private bool CanCopyExecute(object arg)
        {
            return true;
        }

        /// <summary>
        /// 判断是否可以执行清空的Command命令
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanClearExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// 设置的执行Command命令
        /// </summary>
        /// <param name="obj"></param>
        private void OnSettingExecute(object obj)
        {
        }

        /// <summary>
        /// 判断是否可以执行设置的Command命令
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanSettingExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// 保存的执行Command命令
        /// </summary>
        /// <param name="obj"></param>
        private void OnSaveExecute(object obj)
        {
            try
            {
                //选择文件夹
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                string path = dialog.SelectedPath.Trim();



                string time = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(OnSaveExecute), "Exception:{0}", e.Message);
            }

        }

        /// <summary>
        /// 判断是否可以保存的Command命令执行
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanSaveExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// 启动翻译实现
        /// </summary>
        private async void StartPrivate()
        {
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(StartPrivate), "Start");
            try
            {
                // Being async void, this cannot be awaited, and callers never see its failures.
                // Exceptions before and after the await are caught below and logged, and control
                // returns to the caller at the first await.
                EngineStateForUser = SpeechEngineStateEnum.Begining;
                //如果当前是无输入，则自动赋一个默认值为Speaker
                if (ConfigInstance.TranslatorVoiceInputType == VoiceSourceType.None)
                {
                    ConfigInstance.TranslatorVoiceInputType = VoiceSourceType.Speaker;
                }
                //生成录音和文本的保存路径
                SetSaveTranslateFilePath();
                Logger.Instance.Info(nameof(TranslateViewModel), nameof(StartPrivate), "translate parameter is {0}, source Lang is {1}, target Lang is {2}, translate save file path is {3}",
                     ConfigInstance.TranslatorVoiceInputType,
                     ConfigInstance.CurrentSourceLanguage?.ID,
                     ConfigInstance.CurrentTargetLanguage?.ID,
                     SaveTranslateFilePath);

                _startIndex = TranslateItems.Count();
                // The service's Started event, not this result, moves the state to Started; a
                // false result puts it back to Ready. Source and target IDs are passed as null
                // when no language is selected.
                var startSuccess = await SpeechServiceManager.Instance.StartTranslation(ConfigInstance.TranslatorVoiceInputType,
                                                                                        new Common.LanguageInfo
                                                                                        {
                                                                                            FromLanguage = ConfigInstance.CurrentSourceLanguage?.ID,
                                                                                            ToLanguage = ConfigInstance.CurrentTargetLanguage?.ID,
                                                                                        },
                                                                                        SaveTranslateFilePath);
                if (!startSuccess)
                {
                    EngineStateForUser = SpeechEngineStateEnum.Ready;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), nameof(StartPrivate), "Exception:{0}", e.Message);
            }
        }

        /// <summary>
        /// 拼接录音和文本的保存路径
        /// </summary>
        private void SetSaveTranslateFilePath()
        {
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(SetSaveTranslateFilePath), "Begin");

            //初始化保存的路径
            if (string.IsNullOrEmpty(SaveTranslateFilePath))
            {
                // An existing path is kept, which is how a paused session resumes into its own
                // files. Only an empty path asks GetTranscribeSaveFileName for a new "Translator"
                // name.
                SaveTranslateFilePath = ViewModelFilesHelper.Instance.GetTranscribeSaveFileName("Translator");
            }
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(SetSaveTranslateFilePath), "End and savetranslate path is {0}"
                 , SaveTranslateFilePath);
        }

        /// <summary>
        /// 清除的实现
        /// </summary>
        private void ClearPrivate()
        {
            // Clears only the completed rows. The sentence in progress, SaveTranslateFilePath and
            // the text already written to the file all stay.
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(ClearPrivate), "Start");
            try
            {
                //Track ClearClick
                List<Tuple<string, string>> list = new List<Tuple<string, string>>();
                list.Add(new Tuple<string, string>("TranslatorStatus", EngineStateForUser == SpeechEngineStateEnum.Started ? "Translating" : "Stopped"));
                LudpWapper.Instance.Track("Translator", "Clear", list);
                //清除显示
                TranslateItems.Clear();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), nameof(ClearPrivate), "Exception:{0}", e.Message);
            }
        }

        /// <summary>
        /// 关闭的实现
        /// </summary>
        /// <param name="obj"></param>
        private bool ClosePrivate(object obj, bool isClose)
        {
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(ClosePrivate), "Start");
            // Stays false when no dialog handler is registered, and the view is not closed then.
            bool isCloose = false;
            if (ViewModelManager.Instance.ShowMessageDialogEvent != null)
            {
                // isClose switches the message and the Yes text between closing the window and
                // ending the session. ShowSaveFileCheck asks the dialog to offer the save-file
                // choice.
                if (ViewModelManager.Instance.ShowMessageDialogEvent(new ChangeViewEventArgs()
                {
                    FromView = ViewType.Translator,
                    ToView = ViewType.MessageDialog,
                    Placement = EM_Placement.Screen,
                    MainMessage = isClose ? Localization.PresenterDisplay.StringResources.Translator_CloseConfrim_Sub : Localization.PresenterDisplay.StringResources.Translator_EndConfrim_Sub,
                    Title = Localization.PresenterDisplay.StringResources.Dialog_Confirm_Title,
                    MessageDialogType = Dialog_Type.Confirm,
                    ShowSaveFileCheck = true,
                    Sender = obj,
                    YesBtn_Text = isClose ? Localization.PresenterDisplay.StringResources.Translator_Sesstion_Close : Localization.PresenterDisplay.StringResources.Translator_Sesstion_End,
                }))
                {
                    // Confirming closes the translator view at once; keeping or deleting the files
                    // is left to the caller.
                    RaiseCloseViewEvent();
                    isCloose = true;
                }
                else
                {
                    isCloose = false;
                }
            }
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(ClosePrivate), "End, IsClosed={0}", isCloose.ToString());
            return isCloose;
        }

        /// <summary>
        /// 尝试发送弹出断消息
        /// </summary>
        private void TryToSendToastRequest()
        {
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(TryToSendToastRequest), "Begin and the SaveTranslateFilePath is ", SaveTranslateFilePath);
            try
            {
                // This runs after any deletions, so when both files are already gone no message
                // appears.
                if (!File.Exists(SaveTranslateFilePath + ".txt") && !File.Exists(SaveTranslateFilePath + ".wav"))
                {
                    return;
                }
                // At least one save flag must be set. For example, with ToSaveTextFile true and
                // the .txt kept, the toast names SaveTranslateFilePath.
                if (ToSaveTextFile || ToSaveAudioFile)
                {
                    if (!string.IsNullOrEmpty(SaveTranslateFilePath))
                    {
                        var message = string.Format(Localization.PresenterDisplay.StringResources.SavePrompt, SaveTranslateFilePath);
                        // The toast goes through the same ShowMessageDialogEvent as the dialogs,
                        // with ToView set to CustomToast, and its return value is ignored.
                        ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs()
                        {
                            FromView = ViewType.Translator,
                            ToView = ViewType.CustomToast,
                            Placement = EM_Placement.Screen,
                            MainMessage = message,
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), nameof(TryToSendToastRequest), "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(TryToSendToastRequest), "End");
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void RaiseCloseViewEvent()
        {
            ViewModelManager.Instance.CloseViewEvent?.Invoke(new CloseViewEventArgs()
            {
                CloseView = ViewType.Translator
            });
        }

        /// <summary>
        /// 更改翻译语言
        /// </summary>
        /// <param name="obj"></param>
        private void OnChangeLanguage(object obj)
        {
            IsTapLanguageElement = true;
            // The languages themselves are not changed here. This only marks the tap and stops a
            // starting or running session.
            OnLanguageSelectionChanged();
        }

        /// <summary>
        /// 切换声音源为喇叭，用于开启字幕的处理
        /// </summary>
        public void SwitchVoiceInputToSpeakerForSubtitle()
        {
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(SwitchVoiceInputToSpeakerForSubtitle), "Begin");
            // Leaves TranslatorVoiceInputType as it is. When the input is not Speaker, it only
            // stops a starting or running session through OnVoiceSourceTypeChanged, passing null.
            if (ConfigInstance.TranslatorVoiceInputType != VoiceSourceType.Speaker)
            {
                OnVoiceSourceTypeChanged(null);
            }
            Logger.Instance.Info(nameof(TranslateViewModel), nameof(SwitchVoiceInputToSpeakerForSubtitle), "End");
        }

        /// <summary>
        /// 初始化显示模式
        /// </summary>
        private void InitDisplayTextMode()
        {
            string displayType = ClientConfigManager.Instance.Read("setting", "MiniTranslateDisply");
            // Only the exact strings "Single_Target", "Both" and "Single_Source" are accepted.
            // Anything else, including a missing entry, leaves the Both default and writes nothing
            // back.
            if ("Single_Target" == displayType)
            {
                DisplayTextMode = TranslateDisplayMode.Single_Target;
            }
            else if ("Both" == displayType)
            {
                DisplayTextMode = TranslateDisplayMode.Both;
            }
            else if ("Single_Source" == displayType)
            {
                DisplayTextMode = TranslateDisplayMode.Single_Source;
            }
        }

        /// <summary>
        /// 保存显示模式
        /// </summary>
        private void SaveDisplayTextMode()
        {
            //保存显示模式到系统
            string value = DisplayTextMode.ToString();
            // The enum name is stored, which is the form InitDisplayTextMode compares against when
            // the view model is next created.
            ClientConfigManager.Instance.Write("setting", "MiniTranslateDisply", value);
            DisplayTypeChangedEvent?.Invoke(_displayTextMode);
        }

        /// <summary>
        /// 第一次初始化，读取系统保存的麦克风打开/关闭状态
        /// </summary>
        private void InitUIData()
        {
            string inputSourceType = WindowStateManager.Instance.InputSourceType;
            // Only an explicit "Speaker" starts with the microphone unchecked. "Both", "Mic" and
            // unknown or missing values all check it; the microphone's state is not known yet, so
            // it is not switched.
            switch (inputSourceType)
            {
                case "Both":
                case "Mic":
                    IsCheckMic = true;
                    break;
                case "Speaker":
                    IsCheckMic = false;
                    break;
                default:
                    IsCheckMic = true;
                    break;
            }
        }

        /// <summary>
        /// 初始化历史记录
        /// </summary>
        public void InitHistoryRecords()
        {
            // The collection is replaced on each call, so records are rebuilt rather than added
            // to, and it stays empty when no save path is configured.
            this.HistoryRecords = new ObservableCollection<TranslatorHistoryRecordItem>();
            string savepath = ClientConfigManager.Instance.Read("setting", "Setting_TranslateSavePath");
            if (string.IsNullOrWhiteSpace(savepath))
            {
                return;
            }
            // Only the direct subfolders of the save path are searched; files in the save path
            // itself or at deeper levels are not listed. A missing folder makes
            // EnumerateDirectories throw, and nothing here catches it.
            List<string> files = new List<string>(Directory.EnumerateDirectories(savepath).Select(dir => dir));
            foreach (var dir in files)
            {
                // The "*.txt*" pattern also matches names that continue after ".txt", and the same
                // holds for "*.wav*".
                string[] textfiles = Directory.GetFiles(dir, "*.txt*");
                string[] audiofiles = Directory.GetFiles(dir, "*.wav*");
                foreach (var file in textfiles)
                {
                    TranslatorHistoryRecordItem historyItem = new TranslatorHistoryRecordItem();
                    // The shown name is the path after savepath, with each backslash replaced by
                    // two spaces and then trimmed. TrimEnd removes any trailing run of '.', 't'
                    // and 'x', so "\Session\talk.txt" becomes "Session  talk".
                    historyItem.TextName = file.Substring(savepath.Length).Replace("\\", "  ").Trim().TrimEnd(".txt".ToCharArray());
                    historyItem.TextNamePath = file;
                    // An audio file belongs to this text file when the paths match after trailing
                    // '.', 'w', 'a' and 'v' are trimmed from one and '.', 't' and 'x' from the
                    // other. The audio path is then rebuilt from the text path.
                    if (audiofiles.Any(p => p.TrimEnd(".wav".ToCharArray()).Equals(file.TrimEnd(".txt".ToCharArray()))))
                    {
                        historyItem.AudioName = historyItem.TextName;
                        historyItem.AudioNamePath = file.TrimEnd(".txt".ToCharArray()) + ".wav";
                        historyItem.IsSupportVoice = true;
                    }
                    this.HistoryRecords.Add(historyItem);
                }
            }
        }

        /// <summary>
        /// 获取翻译窗口实例
        /// </summary>
        /// <returns></returns>
        private Window GetWindow()
        {
            Window window = null;
            foreach (Window win in Application.Current.Windows)
            {
                // Returns the first open window named TranslatorMainWindow, or null when there is
                // none; a null entry compares unequal and is passed over.
                if ("TranslatorMainWindow".Equals(win?.Name))
                {
                    window = win;
                    break;
                }
            }
            return window;
        }

        /// <summary>
        /// 切换到此目标语言
        /// </summary>
        /// <param name="language"></param>
        internal void ChangeTargetLanguage(string language)
        {
            // language must equal an ID in SupportedTargetLanguages; otherwise First throws
            // InvalidOperationException, which nothing here catches. A starting or running session
            // is then stopped.
            ConfigInstance.CurrentTargetLanguage = ConfigInstance.SupportedTargetLanguages.First(item => item.ID == language);
            OnLanguageSelectionChanged();
        }

        /// <summary>
        /// 切换到此源语言
        /// </summary>
        /// <param name="language"></param>
        internal void ChangeSourceLanguage(string language)
        {
            // The same rule applies here, checked against SupportedSourceLanguages.
            ConfigInstance.CurrentSourceLanguage = ConfigInstance.SupportedSourceLanguages.First(item => item.ID == language);
            OnLanguageSelectionChanged();
        }

        /// <summary>
        /// 切换音频输入源
        /// </summary>
        /// <param name="voiceType"></param>
        internal void ChangeVoiceSourceType(VoiceSourceType voiceType)
        {
            try
            {
                Logger.Instance.Info("TranslateviewModel", nameof(ChangeVoiceSourceType), "Begin");
                // The type is stored before OnVoiceSourceTypeChanged stops any active session, so
                // the next start uses it.
                ConfigInstance.TranslatorVoiceInputType = voiceType;
                OnVoiceSourceTypeChanged(voiceType);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), nameof(ChangeVoiceSourceType), "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info("TranslateviewModel", nameof(ChangeVoiceSourceType), "End");
        }

        /// <summary>
        /// 语言选择改变
        /// </summary>
        public void OnLanguageSelectionChanged()
        {
            try
            {
                Logger.Instance.Info(nameof(TranslateViewModel), nameof(OnLanguageSelectionChanged), "Start and EngineStateForUser: {0}", EngineStateForUser);
                // Tracking is skipped while Stopping. In every other state the change is recorded
                // with whether translation was Started.
                if (EngineStateForUser != SpeechEngineStateEnum.Stopping)
                {
                    //Track ChangeLanguage
                    List<Tuple<string, string>> list = new List<Tuple<string, string>>();
                    list.Add(new Tuple<string, string>("TranslatorStatus", EngineStateForUser == SpeechEngineStateEnum.Started ? "Translating" : "Stopped"));
                    LudpWapper.Instance.Track("Translator", "ChangeLanguage", list);
                }

                // A stop is requested only from Begining or Started. The new languages apply at
                // the next start.
                if (EngineStateForUser == SpeechEngineStateEnum.Begining || EngineStateForUser == SpeechEngineStateEnum.Started)
                {
                    StopTranslateService();
                }
                Logger.Instance.Info(nameof(TranslateViewModel), nameof(OnLanguageSelectionChanged), "End and EngineStateForUser: {0}", EngineStateForUser);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("TranslatorSettingPartial", nameof(OnLanguageSelectionChanged), "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// 交换语言
        /// </summary>
        /// <param name="obj"></param>
        public void OnSwopLanguage(object obj)
        {
            try
            {
                Logger.Instance.Info("TranslateviewModel", "OnExchangeLanguage", "Begin");
                //更改源语言
                var targetLanguage = ConfigInstance.CurrentSourceLanguage;
                // Each side takes the entry from its own supported list whose ID matches the other
                // side's old language; with no match, that side stays as it was. English to
                // French, with both IDs in both lists, becomes French to English.
                foreach (var lan in ConfigInstance.SupportedSourceLanguages)
                {
                    if (lan.ID == ConfigInstance.CurrentTargetLanguage.ID)
                    {
                        ConfigInstance.CurrentSourceLanguage = lan;
                        break;
                    }
                }
                //更改目标语言
                foreach (var lan in ConfigInstance.SupportedTargetLanguages)
                {
                    if (lan.ID == targetLanguage.ID)
                    {
                        ConfigInstance.CurrentTargetLanguage = lan;
                        break;
                    }
                }

                // A swap stops a running session like any other language change. A null current
                // language throws inside the loops, and the catch logs it.
                OnLanguageSelectionChanged();
                Logger.Instance.Info("TranslateviewModel", "OnExchangeLanguage", "End");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), "OnExchangeLanguage", "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// 开始翻译
        /// </summary>
        public void StartTranslateaAuto()
        {
            // Starts without the VSI check, microphone switch or start timing that
            // OnStartStopExecute performs.
            StartPrivate();
        }

        /// <summary>
        /// 停止翻译
        /// </summary>
        public async void StopTranslateService()
        {
            Logger.Instance.Info(nameof(TranslateViewModel), "StopPrivate", "Start");
            try
            {
                // Stopping holds until the service's Finished or Stopped event sets Ready. Callers
                // regain control at the await, before the stop completes.
                EngineStateForUser = SpeechEngineStateEnum.Stopping;
                await SpeechServiceManager.Instance.StopTranslation();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), "StopPrivate", "Exception:{0}", ex.Message);
            }
        }

        /// <summary>
        /// 结束当前的翻译会话
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="isClose">是否是关闭窗口</param>
        /// <returns></returns>
        public bool EndCurrentTranslateSessionPrompt(object paramter, bool isClose = false)
        {
            //设置成暂停状态
            SessionState = TranscrribeSessionStatus.Pause;
            //停止翻译服务
            StopTranslateService();
            //如果集合为空，且当前正在翻译的句子也为空，则描述未产生有效翻译，直接退出
            if (TranslateItems.Count == 0 && string.IsNullOrEmpty(CurrentTranslateItem.SentenceId))
            {
                // Nothing was translated. The files are removed in the background once the service
                // confirms the stop through _autoEvent, while the view closes and the session ends
                // right away without a dialog.
                Task.Run(() =>
                {
                    // Blocks a thread-pool thread until a TranslationFinished or
                    // TranslationStopped event sets the handle.
                    _autoEvent.WaitOne();
                    //无翻译字幕则直接删除录音文件
                    try
                    {
                        if (File.Exists(SaveTranslateFilePath + ".txt"))
                        {
                            File.Delete(SaveTranslateFilePath + ".txt");
                        }
                        if (File.Exists(SaveTranslateFilePath + ".wav"))
                        {
                            File.Delete(SaveTranslateFilePath + ".wav");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(nameof(TranslateViewModel), nameof(ClosePrivate), "Failed for {0}", ex.Message);
                    }
                    ClearTranslateDatas();
                });
                // Returns true whether or not the files have been deleted yet.
                RaiseCloseViewEvent();
                SessionState = TranscrribeSessionStatus.End;
                return true;
            }
            //弹出对话框，由用户选择是否继续
            if (ClosePrivate(paramter, isClose))
            {
                // The user confirmed and the view is already closing. The files are kept or
                // removed according to the save flags, and the data is reset.
                CheckForDeleteTextFileAndAudioFile();
                SessionState = TranscrribeSessionStatus.End;
                return true;
            }
            else
            {
                // On cancel the service has still been asked to stop and SessionState stays Pause,
                // so translation continues only after a new start.
                return false;
            }
        }

        /// <summary>
        /// 检查并决定是否删除录音和文本文件
        /// </summary>
        private void CheckForDeleteTextFileAndAudioFile()
        {
            try
            {
                Logger.Instance.Info(nameof(TranslateViewModel), nameof(CheckForDeleteTextFileAndAudioFile), "Begin and this.SaveTranslateFilePath is " + SaveTranslateFilePath);
                //删除文本文件
                if (File.Exists(SaveTranslateFilePath + ".txt"))
                {
                    // A file survives only when its save flag is true and at least one row exists.
                    // With ToSaveTextFile true, ToSaveAudioFile false and three rows, the .txt
                    // stays and the .wav is deleted.
                    if (!ToSaveTextFile || TranslateItems.Count == 0)
                    {
                        File.Delete(SaveTranslateFilePath + ".txt");
                    }
                }
                //删除音频文件
                if (File.Exists(SaveTranslateFilePath + ".wav"))
                {
                    if (!ToSaveAudioFile || TranslateItems.Count == 0)
                    {
                        File.Delete(SaveTranslateFilePath + ".wav");
                    }
                }
                // The toast comes after the deletions, so it reports only a file that still
                // exists. ClearTranslateDatas then resets the flags and the path for the next
                // session.
                TryToSendToastRequest();
                ClearTranslateDatas();
                Logger.Instance.Info(nameof(TranslateViewModel), "SaveTranslateTextAndAudioFile", "End");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), "SaveTranslateTextAndAudioFile", "Failed for " + ex.Message);
            }
        }

        /// <summary>
        /// 复制到剪切板
        /// </summary>
        /// <param name="text"></param>
        public void CopySelectedTextToFile(string text, object sender)
        {
            try
            {
                string content = string.Empty;
                // A non-empty text is used as given. Otherwise every completed row is collected in
                // the current display mode, each text followed by "\n", and Both gives the source
                // line and then the target line for each row.
                if (!string.IsNullOrEmpty(text))
                {
                    content = text;
                }
                else
                {
                    switch (DisplayTextMode)
                    {
                        case TranslateDisplayMode.Single_Source:
                            foreach (var item in TranslateItems)
                            {
                                content = content + item.SourceText + "\n";
                            }
                            break;
                        case TranslateDisplayMode.Single_Target:
                            foreach (var item in TranslateItems)
                            {
                                content = content + item.TargetText + "\n";
                            }
                            break;
                        case TranslateDisplayMode.Both:
                            foreach (var item in TranslateItems)
                            {
                                content = content + item.SourceText + "\n";
                                content = content + item.TargetText + "\n";
                            }
                            break;
                    }
                }
                // With no text given and no rows there is nothing to copy, so the method returns.
                if (string.IsNullOrEmpty(content))
                {
                    Logger.Instance.Info(nameof(TranslateViewModel), nameof(CopySelectedTextToFile), "Canceled as saveStr is null or empty.");
                    return;
                }
                // Makes sure a folder exists under the user's documents folder; the content itself
                // goes only to the clipboard.
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Evritra\QUATAVIK\Translator";
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                // Passing true keeps the data on the clipboard after the application exits.
                System.Windows.Forms.Clipboard.SetDataObject(content, true);
            }
            catch (Exception error)
            {
                Logger.Instance.Error(nameof(TranslateViewModel), nameof(CopySelectedTextToFile), "failed for {0}", error.Message);
            }
        }

        internal void TranslateText(string text)
        {

        }

        internal void ClearTranslateDatas()
        {
            // Resets for the next session: the rows, the path (so the next start creates new
            // files), both save flags and the notification. CurrentTranslateItem is left as it is.
            TranslateItems.Clear();
            SaveTranslateFilePath = string.Empty;
            this.ToSaveAudioFile = false;
            this.ToSaveTextFile = false;
            IsNotificationVisible = false;
            Notification = new NotificationInfo();
        }
    }
}
