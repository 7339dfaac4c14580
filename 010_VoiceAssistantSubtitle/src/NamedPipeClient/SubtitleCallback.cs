/*
 * Turns each call the main client makes on the ISubtileCallback contract into a .NET event;
 * ServiceProxyManager creates the instance it hands to the channel, and the view model and window
 * subscribe to it. Each method raises its event with the arguments it received and does nothing
 * more when no handler is attached; only ExitSubtitleProcess and OnTranscribeError also log.
 * ConcurrencyMode.Multiple keeps WCF from locking this instance, so a callback can arrive while an
 * outgoing request on the same channel is still waiting for its reply.
 */
using System;
using System.ServiceModel;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.NamedPipe;
using Evritra.Voice.VoiceViewModel.ViewModel.Subtitle;
using Evritra.Voice.VoiceViewModel.ViewModel.Translator;

namespace VoiceAssistantSubtitle.NamedPipeClient
{
    /// <summary>
    /// What the main client sends to the subtitle window over the pipe, raised as events. Calls
    /// arrive on the thread whose synchronization context opened the channel (the UI thread).
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SubtitleCallback : ISubtileCallback
    {
        private static readonly string ClassName = nameof(SubtitleCallback);

        public event Action StartEvent;
        public event Action StopEvent;
        public event Action<TranslateItem> TranslateTextEvent;
        public event Action ExitAppEvent;
        /// <summary>
        /// Carries a success flag and an error code; SubtitleViewModel ignores both and only clears
        /// IsProcessing.
        /// </summary>
        public event Action<bool, int> ProcessingCompleteEvent;
        public event Action ActiveWindowEvent;
        public event Action<SubtitleViewModelManager> SendSubtitleViewModelEvent;
        public event Action<SubtitleFontSettings> FontSettingEvent;
        public event Action<string, object> PropertyChangedEvent;
        /// <summary>
        /// Unlike the other events, this is an EventHandler with the callback itself as sender.
        /// </summary>
        public event EventHandler<bool> VSIStatusChanged;
        public event Action<string> TranscribeErrorEvent;
        public event Action<string> LanguageDescChangedEvent;
        public event Action<SubtitleConfigLocal> SupportedLanguageChangedEvent;

        public void Start()
        {
            StartEvent?.Invoke();
        }

        public void Stop()
        {
            StopEvent?.Invoke();
        }

        public void SetTranslateText(TranslateItem translateItem)
        {
            TranslateTextEvent?.Invoke(translateItem);
        }

        public void ExitSubtitleProcess()
        {
            Logger.Instance.Info(ClassName, nameof(ExitSubtitleProcess), "Begin");
            // Besides the main client, ServiceProxyManager calls this locally on the dispatcher
            // when the channel faults while the window is started.
            ExitAppEvent?.Invoke();
        }

        public void ProcessingComplete(bool isSuccess, int errorCode)
        {
            ProcessingCompleteEvent?.Invoke(isSuccess, errorCode);
        }

        /// <summary>
        /// Raises the same ActiveWindowEvent as ActiveSubtitleWindow, so subscribers cannot tell
        /// the two calls apart.
        /// </summary>
        public void ChangeSubtitleWindowState()
        {
            ActiveWindowEvent?.Invoke();
        }

        public void ActiveSubtitleWindow()
        {
            ActiveWindowEvent?.Invoke();
        }

        /// <summary>
        /// The translator's view model belongs to the main window; the subtitle window has no use
        /// for it.
        /// </summary>
        public void SendTranslateViewModel(TranslateViewModel viewmodel)
        {
            Logger.Instance.Info(ClassName, nameof(SendTranslateViewModel), "ignored");
        }

        public void SendSubtitleViewModel(SubtitleViewModelManager viewmodel)
        {
            // The main client's answer to InitChannel from SetProxy; the argument is the type
            // SubtitleViewModel.LoadData copies its state from.
            SendSubtitleViewModelEvent?.Invoke(viewmodel);
        }

        public void SendFontSetting(SubtitleFontSettings fontSettings)
        {
            FontSettingEvent?.Invoke(fontSettings);
        }

        public void UpdateTranslateProperty(string propertyName, object value)
        {
            // Passes the property name and untyped value through without checking either;
            // receivers must cast the value themselves.
            PropertyChangedEvent?.Invoke(propertyName, value);
        }

        public void ChangeVSIAuthStatus(bool status)
        {
            VSIStatusChanged?.Invoke(this, status);
        }

        public void OnTranscribeError(string errorCode)
        {
            Logger.Instance.Error(ClassName, nameof(OnTranscribeError), "errorCode={0}", errorCode);
            // Logged before the event is raised, so the code is recorded even when no handler is
            // attached.
            TranscribeErrorEvent?.Invoke(errorCode);
        }

        public void ChangeLanguageDesc(string desc)
        {
            LanguageDescChangedEvent?.Invoke(desc);
        }

        public void ChangeSupportedLanguage(SubtitleConfigLocal language)
        {
            SupportedLanguageChangedEvent?.Invoke(language);
        }
    }
}
