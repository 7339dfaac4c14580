/*
 * Maps hub, router and module events onto WPF windows. Initial captures the UI dispatcher and
 * registers the card view models as the router's content handlers. It then subscribes to the
 * hub's, the appointment and uninstall view models' and the module layer's events. Handlers whose
 * callers need an answer, such as content parsing and message dialogs, block on the UI thread with
 * Invoke; the rest are queued with BeginInvoke and their exceptions are logged. Open keeps at most
 * one live window per type and recreates closed ones; the translator, voice input and media card
 * view models are created lazily.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Threading;
using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;
using Evritra.Voice.Common.MediaCard;
using Evritra.Voice.DataModels;
using Evritra.Voice.VoiceClientModule;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.NamedPipe;
using Evritra.Voice.VoiceViewModel.ViewModel;
using Evritra.Voice.VoiceViewModel.ViewModel.AudioTranslation;
using Evritra.Voice.VoiceViewModel.ViewModel.MediaCard;
using Evritra.Voice.VoiceViewModel.ViewModel.Translator;
using Evritra.Voice.VoiceViewModel.ViewModel.VoiceInput;
using GlobalPresenter.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GlobalPresenter
{
    /// <summary>
    /// Opens and closes the main client's views from the events that ask for them: the service's
    /// content, the client skills' actions, the module layer's events and the view models' own.
    /// Events come from the channel's and the pool's threads; every window is touched on the UI
    /// dispatcher.
    /// </summary>
    public static class ViewHost
    {
        private const string ClassName = nameof(ViewHost);

        /// <summary>
        /// Set in Initial; OnUiWait and OnUiPost cannot be used before then.
        /// </summary>
        private static Dispatcher _dispatcher;

        /// <summary>
        /// The open windows, one of each kind.
        /// </summary>
        private static readonly Dictionary<Type, Window> _windows = new Dictionary<Type, Window>();

        #region View models
        /// <summary>
        /// The help card is reused on every wakeup.
        /// </summary>
        private static HelpViewModel _help;
        /// <summary>
        /// The weather card serves as a content handler and also follows panel theme changes.
        /// </summary>
        private static WeatherViewModel _weather;
        /// <summary>
        /// Null until the first OpenTranslator. Nothing shown resets it, so one session's view
        /// model outlives its window.
        /// </summary>
        private static TranslateViewModel _translate;
        private static VoiceInputViewModel _voiceInput;
        private static AppointmentViewModel _appointment;
        private static UWPUninstallViewModel _uwpUninstall;
        /// <summary>
        /// Replaced only when a card arrives and no card window is open; commands always go to the
        /// current one.
        /// </summary>
        private static MediaCardViewModel _mediaCard;
        #endregion

        /// <summary>
        /// Called once at start, on the UI thread.
        /// </summary>
        public static void Initial(ClientMessageRouter router)
        {
            Logger.Instance.Info(ClassName, "Initial", "Begin");
            // Initial runs from OnStartup, so this is the UI thread's dispatcher.
            _dispatcher = Application.Current.Dispatcher;

            _help = new HelpViewModel();
            _weather = new WeatherViewModel();
            // Each card is keyed by its ModelServiceType; a later card with the same type would
            // overwrite an earlier one.
            VoiceViewModelBase[] cards = { new DialogViewModel(), _help, _weather, new WikiViewModel(), new UrlDialogViewModel(), new HelpUrlDialogViewModel(), new KGMusicViewModel() };
            foreach (VoiceViewModelBase card in cards)
            {
                // Each foreach iteration has its own card variable, so each handler keeps its own
                // card. The router waits for the parse result because it answers with status 0 or
                // 1.
                router.ContentHandlers[card.ModelServiceType] = (content, serialNum) => OnUiWait(() => ShowContent(card, content, serialNum));
            }
            router.SkillActionEvent += OnSkillAction;
            SettingWindow.ThemeChanged += () => _weather.OnVoicePanelThemeChanged();

            ViewModelManager manager = ViewModelManager.Instance;
            // Dialogs must block, because the caller needs the user's answer.
            manager.ShowMessageDialogEvent = args => OnUiWait(() => ShowMessageDialog(args));
            // Close and change requests are posted. A close raised from a window's own Closing
            // handler would otherwise call Close during closing, which WPF rejects.
            manager.CloseViewEvent = args => OnUiPost(() => CloseView(args));
            manager.ChangeViewEvent = args => OnUiPost(() => ChangeView(args));
            // Only wakeups show the help card; a false isWakeup is ignored.
            manager.WakeupEvent += (isWakeup, type) => { if (isWakeup) OnUiPost(() => ShowPanel(_help)); };
            manager.MainWindowEvent += OnMainWindowEvent;
            manager.SwitchMicrophoneEvent += () => OnUiPost(SwitchMicrophone);
            manager.TextSpeechStartEvent += (text, callback) => OnUiPost(() => Speak(text, callback));
            // Before the first Speak the synthesizer is null, so a stop request does nothing.
            manager.TextSpeechStopEvent += () => OnUiPost(() => _synthesizer?.SpeakAsyncCancelAll());

            _appointment = new AppointmentViewModel();
            // Every appointment window binds the same view model instance.
            _appointment.ViewModelEvent += (s, e) => OnUiPost(() => ShowOrClose(e.Type == AppointmentViewModelEventType.Show, () => new AppointmentWindow(_appointment)));
            _uwpUninstall = new UWPUninstallViewModel();
            _uwpUninstall.ViewModelEvent += OnUWPUninstallEvent;

            VoiceClientModuleController controller = VoiceClientModuleController.Instance;
            // A start opens the translator and starts a session; a stop goes through the same end
            // prompt as closing the window.
            controller.TranslationEvent += (s, isStart) => OnUiPost(() => { if (isStart) OpenTranslator(true); else EndTranslator(); });
            controller.DictationEvent += (s, isStart) => OnUiPost(() => { if (isStart) OpenVoiceInput(true); else CloseVoiceInput(); });
            controller.AIMeetingModuleEvent += OnAIMeetingModuleEvent;
            // The card's view model waits for the window's Loaded and LoadCompleted events, which
            // fire on the UI thread, so the card is processed on the pool.
            controller.MediaCardModuleEvent += (s, e) => Task.Run(() => ProcessMediaCard(e));
            Logger.Instance.Info(ClassName, "Initial", "End");
        }

        #region Dispatcher
        /// <summary>
        /// Runs on the UI thread and waits for the answer.
        /// </summary>
        private static T OnUiWait<T>(Func<T> func)
        {
            // On the UI thread func runs directly. From any other thread the caller blocks until
            // the dispatcher runs it, and an exception from func reaches the caller.
            return _dispatcher.CheckAccess() ? func() : _dispatcher.Invoke(func);
        }

        /// <summary>
        /// Queues on the UI thread: a window asked to close from its own Closing closes after it.
        /// </summary>
        private static void OnUiPost(Action action)
        {
            // Each action is wrapped, so a failing view change is logged instead of reaching the
            // dispatcher's unhandled exception handling.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, "OnUiPost", "Failed for {0}", ex.Message);
                }
            }));
        }
        #endregion

        #region Windows
        private static T Find<T>() where T : Window
        {
            // Windows are keyed by their exact type, and only Open stores a window under
            // typeof(T), so the cast holds.
            return _windows.TryGetValue(typeof(T), out Window window) ? (T)window : null;
        }

        private static T Open<T>(Func<T> create) where T : Window
        {
            T window = Find<T>();
            if (window == null)
            {
                window = create();
                // The entry goes away when the window closes, because a closed WPF window cannot
                // be shown again; the next Open builds a fresh one.
                window.Closed += (s, e) => _windows.Remove(typeof(T));
                _windows[typeof(T)] = window;
            }
            // Show is also called on an existing window, so a hidden one comes back.
            window.Show();
            return window;
        }

        private static void ShowOrClose<T>(bool show, Func<T> create) where T : Window
        {
            if (show)
            {
                // Hiding closes the window rather than hiding it, so the next show builds a new
                // window.
                Open(create).Activate();
            }
            else
            {
                Find<T>()?.Close();
            }
        }

        private static void ShowPanel(object card)
        {
            // Every card and widget goes to the single panel window; ShowCard receives either a
            // view model or a WidgetData.
            Open(() => new VoicePanelWindow()).ShowCard(card);
        }

        private static bool ShowContent(VoiceViewModelBase card, string content, ushort serialNum)
        {
            // The serial number is set before parsing, so a card that answers its own request
            // (KGMusic) uses the request's number.
            card.SerialNum = serialNum;
            bool parsed = card.ParseMessage(content);
            // A failed parse leaves the panel closed, and the router answers with status 1.
            if (parsed)
            {
                ShowPanel(card);
            }
            return parsed;
        }

        /// <summary>
        /// A message dialog returns whether the user confirmed; on the balance prompt the
        /// confirmation signs in or buys. A toast is only shown.
        /// </summary>
        private static bool ShowMessageDialog(ChangeViewEventArgs args)
        {
            if (args.ToView == ViewType.CustomToast)
            {
                // A toast is not modal and counts as confirmed at once.
                new CustomToastWindow(args).Show();
                return true;
            }

            MessageDialogWindow dialog = new MessageDialogWindow(args);
            // The dialog gets an owner only when the sender is a visible window; an owned window
            // stays above its owner.
            if (args.Sender is Window owner && owner.IsVisible)
            {
                dialog.Owner = owner;
            }
            // Closing the dialog without OnYes leaves DialogResult unset, which counts as
            // declined.
            bool confirmed = dialog.ShowDialog() == true;
            if (args.ShowSaveFileCheck)
            {
                // Declining saves no files even when the option stayed ticked.
                SetSaveFiles(args.FromView, confirmed && dialog.SaveFilesChecked);
            }
            if (confirmed && args.MessageDialogType == Dialog_Type.BalanceAlarmReminder)
            {
                // The yes button's text decides the action: the localized login text signs in, the
                // buy-now text starts a purchase, and any other text does nothing.
                if (args.YesBtn_Text == Evritra.Voice.Localization.PresenterDisplay.StringResources.Dialog_Login)
                {
                    // The sign-in task is not awaited.
                    _ = Evritra.Voice.VoiceViewModel.EvritraID.EvritraIDManager.Instance.Service.LoginEvritraID(args.Sender as Window);
                }
                else if (args.YesBtn_Text == Evritra.Voice.Localization.PresenterDisplay.StringResources.Dialog_BuyNow)
                {
                    Evritra.Voice.VoiceViewModel.ViewModel.common.BalanceManager.Instance.StartPurchase();
                }
            }
            return confirmed;
        }

        /// <summary>
        /// The session's files are kept when the user ticked the option of the closing dialog.
        /// </summary>
        private static void SetSaveFiles(ViewType fromView, bool save)
        {
            // The translator flags are set only when its view model exists; other source views
            // change nothing.
            if (fromView == ViewType.Translator && _translate != null)
            {
                _translate.ToSaveTextFile = save;
                _translate.ToSaveAudioFile = save;
            }
            else if (fromView == ViewType.Subtitle)
            {
                ViewModelManager.Instance.SubtitleViewModelInstance.ToSaveTextFile = save;
                ViewModelManager.Instance.SubtitleViewModelInstance.ToSaveAudioFile = save;
            }
        }

        private static void ChangeView(ChangeViewEventArgs args)
        {
            Logger.Instance.Info(ClassName, "ChangeView", "From {0} to {1}", args.FromView, args.ToView);
            switch (args.ToView)
            {
                case ViewType.Translator:
                    // Data equal to E_TranslatorMode.Meeting opens the translator and starts a
                    // session; any other data only opens it.
                    OpenTranslator(args.Data is E_TranslatorMode mode && mode == E_TranslatorMode.Meeting);
                    break;
                case ViewType.VoiceInputMothed:
                    // Opens voice input without starting dictation.
                    OpenVoiceInput(false);
                    break;
                case ViewType.Subtitle:
                    ViewModelManager.Instance.SubtitleViewModelInstance.ShowCommand.Execute(null);
                    break;
                case ViewType.SettingView:
                    Open(() => new SettingWindow(ViewModelManager.Instance.SettingViewModelInstance)).Activate();
                    break;
                case ViewType.AudioTranslation:
                    // The view model is created only when a new window is; while one is open, the
                    // lambda never runs and the window is reused.
                    Open(() => new AudioTranslationWindow(new AudioTranslationViewModel())).Activate();
                    break;
                case ViewType.StoreProduct:
                    // The Store lists the add-ons for the service's area ("cn", "na", ...).
                    string region = NativeWrapper.ClientReadProfileFromLVAconf("setting", "EndPoint", "cn").ToLower();
                    Open(() => new StoreProductWindow(region)).Activate();
                    break;
            }
        }

        private static void CloseView(CloseViewEventArgs args)
        {
            Logger.Instance.Info(ClassName, "CloseView", "Close {0}", args.CloseView);
            // CloseAsked is set before Close, so the window's OnClosing lets the close through
            // instead of cancelling it and prompting again.
            if (args.CloseView == ViewType.Translator && Find<TranslatorMainWindow>() is TranslatorMainWindow translator)
            {
                translator.CloseAsked = true;
                translator.Close();
            }
            else if (args.CloseView == ViewType.VoiceInputMothed && Find<VoiceInputWindow>() is VoiceInputWindow voiceInput)
            {
                voiceInput.CloseAsked = true;
                voiceInput.Close();
            }
        }

        private static void OnMainWindowEvent(object sender, MainWindowEventArgs e)
        {
            if (e.Type == MainWindowEventType.ShowOOBE || e.Type == MainWindowEventType.ShowOOBEFromSettings)
            {
                // The first-run and from-settings requests share one window; when one is already
                // open it is reused and activated.
                OnUiPost(() => Open(() => new OOBEWindow(new OOBEViewModel())).Activate());
            }
        }
        #endregion

        #region Translator and voice input
        private static void OpenTranslator(bool start)
        {
            // The translator view model is created once and gets the microphone state when it is
            // first built.
            if (_translate == null)
            {
                _translate = new TranslateViewModel();
                ViewModelManager.Instance.ChangeMicrophoneStatus(AudioDevices.GetMicrophoneOn());
            }
            Open(() => new TranslatorMainWindow(_translate)).Activate();
            // A session starts automatically only when the engine reports Ready; otherwise the
            // window just opens.
            if (start && _translate.EngineStateForUser == SpeechEngineStateEnum.Ready)
            {
                _translate.StartTranslateaAuto();
            }
        }

        /// <summary>
        /// Ends the session as the window's own close does: the view model asks, then closes it.
        /// </summary>
        private static void EndTranslator()
        {
            TranslatorMainWindow window = Find<TranslatorMainWindow>();
            if (window != null)
            {
                // With no translator window open nothing happens.
                _translate.EndCurrentTranslateSessionPrompt(window, true);
            }
        }

        private static void OpenVoiceInput(bool start)
        {
            if (_voiceInput == null)
            {
                _voiceInput = new VoiceInputViewModel();
                // The view model is created once, so these handlers are attached once.
                _voiceInput.VoiceInputItems.CollectionChanged += OnVoiceInputItemsChanged;
                _voiceInput.PropertyChanged += OnVoiceInputPropertyChanged;
                // When the clipboard hotkey starts, the voice input window is shown again.
                _voiceInput.ClipboardHotKeyEvent += (s, e) => { if (e.IsStarted) OnUiPost(() => Find<VoiceInputWindow>()?.Show()); };
                _voiceInput.VoiceInputFloatViewVisibilityEvent += (s, e) => OnUiPost(() =>
                {
                    VoiceInputWindow window = Find<VoiceInputWindow>();
                    if (window != null)
                    {
                        // Hidden rather than closed, so the window stays in the table and keeps
                        // its state.
                        window.Visibility = e.IsVisibility ? Visibility.Visible : Visibility.Hidden;
                    }
                });
                ViewModelManager.Instance.ChangeMicrophoneStatus(AudioDevices.GetMicrophoneOn());
            }
            Open(() => new VoiceInputWindow(_voiceInput));
            if (start && _voiceInput.EngineStateForUser == SpeechEngineStateEnum.Ready)
            {
                // Dictation starts only when the engine reports Ready.
                _voiceInput.StartPrivate();
            }
        }

        private static void CloseVoiceInput()
        {
            VoiceInputWindow window = Find<VoiceInputWindow>();
            if (window != null)
            {
                _voiceInput.CheckoutBeforeAssistantExit(window);
            }
        }

        /// <summary>
        /// Each finished sentence is pasted at the caret of the focused window.
        /// </summary>
        private static void OnVoiceInputItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first new item of an Add or Replace is considered, and only once it is
            // completed, so partial results are never pasted.
            if ((e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                && e.NewItems?[0] is TranslateItem item && item.IsCompleted)
            {
                // The translation wins when present. For example, an empty TargetText with
                // SourceText "hello" pastes "hello".
                string text = string.IsNullOrEmpty(item.TargetText) ? item.SourceText : item.TargetText;
                if (!string.IsNullOrEmpty(text))
                {
                    VoiceInputClipboardCall.CaretTextEnterClip(text);
                }
            }
        }

        /// <summary>
        /// When the dictation ends, the user's clipboard comes back.
        /// </summary>
        private static void OnVoiceInputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The clipboard is restored each time the engine state changes to Ready.
            if (e.PropertyName == "EngineStateForUser" && _voiceInput.EngineStateForUser == SpeechEngineStateEnum.Ready)
            {
                VoiceInputClipboardCall.Recovery();
            }
        }
        #endregion

        #region Microphone and speech
        /// <summary>
        /// Created on the first Speak and reused; it is touched only inside actions posted to the
        /// UI thread.
        /// </summary>
        private static SpeechSynthesizer _synthesizer;

        /// <summary>
        /// Switches the system microphone and tells the view models its new state.
        /// </summary>
        private static void SwitchMicrophone()
        {
            AudioDevices.MicrophoneToggle(!AudioDevices.GetMicrophoneOn());
            ViewModelManager.Instance.ChangeMicrophoneStatus(AudioDevices.GetMicrophoneOn());
        }

        /// <summary>
        /// Speaks the text; the caller learns the end as a ClientMessageCallback whose content is
        /// Completed, or Cancel when the speech was stopped.
        /// </summary>
        private static void Speak(string text, MessageCallback callback)
        {
            _synthesizer = _synthesizer ?? new SpeechSynthesizer();
            // Cancelling any prompt still playing makes that prompt's own handler report Cancel to
            // its caller.
            _synthesizer.SpeakAsyncCancelAll();
            Prompt prompt = _synthesizer.SpeakAsync(text ?? string.Empty);
            EventHandler<SpeakCompletedEventArgs> completed = null;
            completed = (s, e) =>
            {
                // The completion event is shared by all prompts. Each handler ignores the others
                // and unsubscribes when its own prompt ends, so none stays attached.
                if (e.Prompt != prompt)
                {
                    return;
                }
                _synthesizer.SpeakCompleted -= completed;
                if (e.Cancelled || e.Error != null)
                {
                    // Both cancellation and a synthesis error report Cancel with null content.
                    callback?.Invoke(MsgFinishReason.Cancel, null);
                    return;
                }
                callback?.Invoke(MsgFinishReason.Completed, JsonConvert.SerializeObject(new ClientMessageCallback
                {
                    Name = "TextSpeech",
                    Result = true,
                    ContentType = typeof(MsgFinishReason),
                    Content = MsgFinishReason.Completed
                }));
            };
            _synthesizer.SpeakCompleted += completed;
        }
        #endregion

        #region Skill actions
        /// <summary>
        /// The action a client skill's result carries: on the pool's thread.
        /// </summary>
        private static void OnSkillAction(object sender, SkillResultActionData action)
        {
            Logger.Instance.Info(ClassName, "OnSkillAction", "Action is {0}, data is {1}", action.ActionName, action.ActionData);
            // "True" in any case means on; any other ActionData, null included, means off.
            bool on = "True".Equals(action.ActionData, StringComparison.OrdinalIgnoreCase);
            switch (action.ActionName)
            {
                case "ActivateSubtitle":
                    OnUiPost(() =>
                    {
                        if (on)
                        {
                            ViewModelManager.Instance.SubtitleViewModelInstance.ShowCommand.Execute(null);
                        }
                        else
                        {
                            new WcfNamedPipeService().CheckForCloseSubtitle();
                        }
                    });
                    break;
                case "ActivateTranslation":
                    OnUiPost(() => { if (on) OpenTranslator(true); else EndTranslator(); });
                    break;
                case "ActivateVoiceInput":
                    OnUiPost(() => { if (on) OpenVoiceInput(true); else CloseVoiceInput(); });
                    break;
                case "AddWidget":
                case "Music_Prompt":
                case "MeetingArrange":
                    // Null data becomes an empty object, giving a widget with default values. It
                    // is deserialized on the pool thread, before posting.
                    WidgetData widget = JsonConvert.DeserializeObject<WidgetData>(action.ActionData ?? "{}");
                    OnUiPost(() => ShowPanel(widget));
                    break;
                case "ApplicationModule":
                    // The item may arrive typed or as a JObject from JSON; anything else gives
                    // null and nothing is uninstalled.
                    UninstallAppItem item = action.ActionItem as UninstallAppItem ?? (action.ActionItem as JObject)?.ToObject<UninstallAppItem>();
                    if (item != null)
                    {
                        // The uninstall is requested from the pool thread, not the UI thread.
                        VoiceClientModuleController.Instance.UninstallApp(item);
                    }
                    break;
            }
        }

        private static void OnUWPUninstallEvent(object sender, UWPUninstallViewModelEventArgs e)
        {
            OnUiPost(() =>
            {
                // Close raises Closed at once, which removes the window from the table. So after a
                // hide, Find returns null and only a shown window receives the item.
                ShowOrClose(e.Type == UWPUninstallViewModelEventType.Show, () => new UWPUninstallWindow(_uwpUninstall));
                UWPUninstallWindow window = Find<UWPUninstallWindow>();
                if (window != null)
                {
                    window.Item = e.Args as UninstallAppItem;
                }
            });
        }
        #endregion

        #region Module events
        /// <summary>
        /// The meeting skill's request, answered by the appointment view model before this returns.
        /// </summary>
        private static void OnAIMeetingModuleEvent(object sender, AIMeetingModuleEventArgs e)
        {
            // A null Info or any other action name does nothing. The request is handled on the
            // raising thread.
            switch (e.Info?.MeetingAction)
            {
                case "JoinMeeting":
                    ViewModelManager.Instance.RaiseAppointmentEvent(AppointmentViewModelEventType.Join, e.Info);
                    break;
                case "RejectMeeting":
                    ViewModelManager.Instance.RaiseAppointmentEvent(AppointmentViewModelEventType.Reject, e.Info);
                    break;
                case "FollowUpMeeting":
                    ViewModelManager.Instance.RaiseAppointmentEvent(AppointmentViewModelEventType.CreateFollowUp, e.Info);
                    break;
            }
        }

        /// <summary>
        /// A media card opens (or reuses) the card window; a command goes to the open card. The
        /// view model waits for the window, so this runs off the UI thread; it answers the service.
        /// </summary>
        private static void ProcessMediaCard(MediaCardModuleEventArgs e)
        {
            MCProcessResultInfo result = null;
            try
            {
                // A card needs its MediaCardInfo; a common command needs a card view model to
                // exist already.
                if (e.Info?.Type == MessageInfoType.MediaCard && e.Info.MediaCardInfo != null)
                {
                    // The window table is read on the UI thread, since only that thread changes
                    // it.
                    bool isNewWindow = OnUiWait(() => Find<MediaCardWindow>() == null);
                    if (isNewWindow)
                    {
                        // A new window gets a fresh view model; with a window open, the existing
                        // view model processes the card.
                        _mediaCard = new MediaCardViewModel(e.Info.MediaCardInfo);
                        _mediaCard.MediaCardWindowEvent += OnMediaCardWindowEvent;
                    }
                    result = _mediaCard.ProcessMediaCardInfo(e.Info.MediaCardInfo, isNewWindow);
                }
                else if (e.Info?.Type == MessageInfoType.CommonCommand && _mediaCard != null)
                {
                    result = _mediaCard.ProcessCommonCmdInfo(e.Info.CommonCmdInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ProcessMediaCard", "Failed for {0}", ex.Message);
            }
            // Anything but a non-null, non-FAILED result reports status 1: an unknown type, a
            // command with no card, or an exception. With no response text, MCProcessResponse.FAIL
            // is sent.
            bool done = result != null && result.Result != MCProcessResult.FAILED;
            VoiceClientModuleController.Instance.ResponseOfOperation(ServiceType.MediaCard, "mediacard", done ? 0 : 1, e.SerialNum, "mediacard", result?.Response ?? MCProcessResponse.FAIL);
        }

        private static void OnMediaCardWindowEvent(object sender, MediaCardWindowEventArgs e)
        {
            // The sender is captured, so a new window binds the view model that raised the event.
            MediaCardViewModel viewModel = (MediaCardViewModel)sender;
            OnUiPost(() =>
            {
                if (e.Type == MediaCardWindowEventType.ShowWindow)
                {
                    Open(() => new MediaCardWindow(viewModel)).Activate();
                }
                else
                {
                    // Other events go to the open card window; with none open they are dropped.
                    Find<MediaCardWindow>()?.OnViewModelEvent(e);
                }
            });
        }
        #endregion
    }
}
