/*
 * Holds what the subtitle window binds to and keeps it in step with the main client through the
 * shared SubtitleCallback: the constructor subscribes eight handlers, LoadData copies the full
 * state sent once the pipe opens, and later events update single properties. Start and stop
 * requests go out through ServiceProxyManager with IsProcessing set, and the main client's
 * ProcessingComplete clears it. ClearData must run when the window closes: it removes the same
 * eight handlers and closes the channel, because the callback lives on the singleton and outlives
 * any one view model. The font colour is read from and written to the client configuration under
 * setting/Subtitle_FontColor.
 */
using System;
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.ViewModel.Subtitle;
using VoiceAssistantSubtitle.NamedPipeClient;

namespace VoiceAssistantSubtitle.ViewModel
{
    /// <summary>
    /// The subtitle window's data: the sentence on show, the session state and the font colour.
    /// It follows what the main client sends over the pipe and asks it to start and stop.
    /// </summary>
    public class SubtitleViewModel : ViewModelBase
    {
        private static readonly string ClassName = nameof(SubtitleViewModel);

        private const string SettingSection = "setting";
        private const string FontColorKey = "Subtitle_FontColor";

        private TranslateItem _currentTranslateItem = new TranslateItem();
        /// <summary>
        /// BlueSky stays in effect when no saved colour is found or the saved text does not parse.
        /// </summary>
        private E_SubtileFontColor _fontColor = E_SubtileFontColor.BlueSky;
        private bool _isVsiAuthorized;
        private bool _isStarted;
        private bool _isProcessing;
        private string _languageDesc;
        private SubtitleConfigLocal _config;
        private NotificationInfo _notification;

        public SubtitleViewModel()
        {
            // CanExecute always returns true, so neither IsProcessing nor IsStarted disables these
            // commands.
            this.SaveSettingCommand = new DelegateCommand(this.OnSaveSetting, (p) => true);
            this.StartStopCommand = new DelegateCommand(this.OnStartStop, (p) => true);

            // The colour last saved by either process (both keep it in the client configuration).
            if (Enum.TryParse(ClientConfigManager.Instance.Read(SettingSection, FontColorKey, null), out E_SubtileFontColor color))
            {
                this._fontColor = color;
            }

            // These handlers hold this view model from the singleton's callback, so each instance
            // must be paired with ClearData or it keeps reacting to pipe events.
            SubtitleCallback callback = ServiceProxyManager.Instance.Callback;
            callback.StartEvent += this.OnStart;
            callback.StopEvent += this.OnStop;
            callback.TranslateTextEvent += this.OnTranslateText;
            callback.ProcessingCompleteEvent += this.OnProcessingComplete;
            callback.TranscribeErrorEvent += this.OnTranscribeError;
            callback.LanguageDescChangedEvent += this.OnLanguageDescChanged;
            callback.SupportedLanguageChangedEvent += this.OnSupportedLanguageChanged;
            callback.FontSettingEvent += this.OnFontSetting;
        }

        #region Events

        /// <summary>
        /// Raised when the main client reports that the subtitles started.
        /// </summary>
        public event EventHandler TranslateStarted;

        /// <summary>
        /// Raised when the source text on show changes, so the window scrolls it.
        /// </summary>
        public event Action OnSourceTextChanged;

        #endregion

        #region Properties

        public DelegateCommand SaveSettingCommand { get; }

        /// <summary>
        /// Starts the subtitles when stopped and stops them when running; with "close" it only
        /// stops.
        /// </summary>
        public DelegateCommand StartStopCommand { get; }

        public TranslateItem CurrentTranslateItem
        {
            get { return this._currentTranslateItem; }
            set
            {
                // Compares source texts, not items: old "Hello" and new "Hello world" raise
                // OnSourceTextChanged, while a new item whose SourceText is still "Hello" raises
                // only PropertyChanged. A null item on either side counts as null text.
                string oldSource = this._currentTranslateItem?.SourceText;
                this._currentTranslateItem = value;
                this.OnPropertyChanged(nameof(CurrentTranslateItem));
                if (oldSource != value?.SourceText)
                {
                    this.OnSourceTextChanged?.Invoke();
                }
            }
        }

        public E_SubtileFontColor FontColor
        {
            get { return this._fontColor; }
            set
            {
                this._fontColor = value;
                this.OnPropertyChanged(nameof(FontColor));
            }
        }

        public bool IsVsiAuthorized
        {
            get { return this._isVsiAuthorized; }
            set
            {
                this._isVsiAuthorized = value;
                this.OnPropertyChanged(nameof(IsVsiAuthorized));
            }
        }

        /// <summary>
        /// True while the main client runs the subtitles.
        /// </summary>
        public bool IsStarted
        {
            get { return this._isStarted; }
            set
            {
                this._isStarted = value;
                this.OnPropertyChanged(nameof(IsStarted));
            }
        }

        /// <summary>
        /// True from a start or stop request until the main client reports it done.
        /// </summary>
        public bool IsProcessing
        {
            get { return this._isProcessing; }
            set
            {
                this._isProcessing = value;
                this.OnPropertyChanged(nameof(IsProcessing));
            }
        }

        public string LanguageDesc
        {
            get { return this._languageDesc; }
            set
            {
                this._languageDesc = value;
                this.OnPropertyChanged(nameof(LanguageDesc));
            }
        }

        /// <summary>
        /// The languages offered and chosen, as the main client holds them.
        /// </summary>
        public SubtitleConfigLocal Config
        {
            get { return this._config; }
            set
            {
                this._config = value;
                this.OnPropertyChanged(nameof(Config));
            }
        }

        /// <summary>
        /// The notification on show (an error from the speech service), null when none.
        /// </summary>
        public NotificationInfo Notification
        {
            get { return this._notification; }
            set
            {
                this._notification = value;
                this.OnPropertyChanged(nameof(Notification));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Takes over the main client's subtitle state, sent once the pipe is open.
        /// </summary>
        public void LoadData(SubtitleViewModelManager viewModel)
        {
            Logger.Instance.Info(ClassName, nameof(LoadData), "Begin");
            if (viewModel == null)
            {
                return;
            }
            // A missing item becomes an empty one, so bindings never see a null
            // CurrentTranslateItem.
            this.CurrentTranslateItem = viewModel.CurrentTranslateItem ?? new TranslateItem();
            this.Config = viewModel.ConfigInstance;
            // LanguageDesc is taken from the config and becomes null when ConfigInstance is null.
            this.LanguageDesc = viewModel.ConfigInstance?.LanguageDesc;
            this.IsVsiAuthorized = viewModel.IsVsiAuthorized;
            this.IsProcessing = viewModel.IsProcessing;
            // Only the Started engine state counts as started; every other state shows as stopped.
            this.IsStarted = viewModel.EngineStateForUser == SpeechEngineStateEnum.Started;
        }

        /// <summary>
        /// The window closed: stops following the pipe and closes it.
        /// </summary>
        public void ClearData()
        {
            Logger.Instance.Info(ClassName, nameof(ClearData), "Begin");
            SubtitleCallback callback = ServiceProxyManager.Instance.Callback;
            callback.StartEvent -= this.OnStart;
            callback.StopEvent -= this.OnStop;
            callback.TranslateTextEvent -= this.OnTranslateText;
            callback.ProcessingCompleteEvent -= this.OnProcessingComplete;
            callback.TranscribeErrorEvent -= this.OnTranscribeError;
            callback.LanguageDescChangedEvent -= this.OnLanguageDescChanged;
            callback.SupportedLanguageChangedEvent -= this.OnSupportedLanguageChanged;
            callback.FontSettingEvent -= this.OnFontSetting;
            // Closed also aborts the channel and detaches its Faulted handler, so a later fault no
            // longer raises ExitSubtitleProcess for this window.
            ServiceProxyManager.Instance.SetState(ClientState.Closed);
            // Replaces the sentence on show with an empty item, raising PropertyChanged and, if
            // the source text differs, OnSourceTextChanged.
            this.CurrentTranslateItem = new TranslateItem();
        }

        #endregion

        #region Command Handlers

        private void OnSaveSetting(object parameter)
        {
            // Stores the colour by its enum name, the form the constructor parses back with
            // Enum.TryParse.
            ClientConfigManager.Instance.Write(SettingSection, FontColorKey, this.FontColor.ToString());
        }

        private void OnStartStop(object parameter)
        {
            // Only the exact string "close" matches; a non-string or any other parameter means a
            // plain toggle.
            bool close = "close".Equals(parameter as string);
            Logger.Instance.Info(ClassName, nameof(OnStartStop), "IsStarted={0}, close={1}", this.IsStarted, close);
            // Trace: started with any parameter sends a stop request; stopped with "close" sends
            // nothing and leaves IsProcessing unchanged; stopped otherwise sends a start request.
            if (this.IsStarted)
            {
                // IsProcessing is set before sending and is cleared only by the main client's
                // ProcessingComplete, not by the Start or Stop events.
                this.IsProcessing = true;
                ServiceProxyManager.Instance.StopTranslate();
            }
            else if (!close)
            {
                this.IsProcessing = true;
                ServiceProxyManager.Instance.StartTranslate();
            }
        }

        #endregion

        #region Pipe Handlers

        private void OnStart()
        {
            this.IsStarted = true;
            // A fresh start dismisses any earlier speech-service error.
            this.Notification = null;
            this.TranslateStarted?.Invoke(this, EventArgs.Empty);
        }

        private void OnStop()
        {
            // Stopping leaves the last sentence and any notification in place.
            this.IsStarted = false;
        }

        private void OnTranslateText(TranslateItem item)
        {
            // A null item is dropped, so the last sentence stays on show.
            if (item != null)
            {
                this.CurrentTranslateItem = item;
            }
        }

        private void OnProcessingComplete(bool isSuccess, int errorCode)
        {
            // The success flag and error code are not used; a failure only ends the busy state.
            this.IsProcessing = false;
        }

        private void OnTranscribeError(string errorCode)
        {
            // Every transcription error shows the same default message whatever its code,
            // replacing any notification already shown; its close action sets Notification back to
            // null.
            this.Notification = new NotificationInfo
            {
                PreText = StringResources.Default_ErrorMessage,
                CloseNotifiCationAction = () => this.Notification = null
            };
        }

        private void OnLanguageDescChanged(string desc)
        {
            this.LanguageDesc = desc;
        }

        private void OnSupportedLanguageChanged(SubtitleConfigLocal config)
        {
            this.Config = config;
        }

        private void OnFontSetting(SubtitleFontSettings fontSettings)
        {
            // Only the colour is taken from the font settings; a null settings object changes
            // nothing.
            if (fontSettings != null)
            {
                this.FontColor = fontSettings.Subtitle_FontColor;
            }
        }

        #endregion
    }
}
