/*
 * Exposes one lazily created manager that fronts whichever SpeechService is current; Initial sets
 * that service to the LCUIServiceManager singleton. Until Initial runs, and after UnInitial, the
 * status and configuration properties fall back to None or to fresh empty objects. In that state
 * the Start calls return false and the Stop calls only log. Start calls map the caller's
 * VoiceSourceType onto an AudioInputMode that each mode accepts, and they reject other sources by
 * raising the matching event with an error message. Events from the service are re-raised through
 * the manager's own events, while incoming messages and disconnect handling go straight to
 * LCUIServiceManager.
 */
using Evritra.Voice.Common;
using Evritra.Voice.VoiceSpeechService.LCUIService;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evritra.Voice.VoiceSpeechService
{
    public class SpeechServiceManager
    {
        //内部数据
        const string ClassName = nameof(SpeechServiceManager);
        /// <summary>
        /// Set once by Instance and never cleared.
        /// </summary>
        static SpeechServiceManager _sInstance = null;
        static object _sLock = new object();

        /// <summary>
        /// The active backend: null before Initial and after UnInitial, and checked before each use
        /// in the members that forward to it.
        /// </summary>
        SpeechService _currentSpeechService = null;
        /// <summary>
        /// Holds the enum's default value until Initial assigns a type.
        /// </summary>
        SpeechServiceType _currentServiceType;

        private SpeechServiceManager() {}

        public static SpeechServiceManager Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    // The outer check avoids taking the lock after creation; the inner check keeps
                    // two threads that both saw null from each building a manager.
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new SpeechServiceManager();
                        }
                    }
                }
                return _sInstance;
            }
        }

        //外部数据
        public bool IsInitialized { get; private set; } = false;

        //外部数据:翻译服务配置
        public LanguagesConfigData LanguageCapabilityInfo
        {
            get
            {
                // With no active service this builds a new empty object on every call, so callers
                // never get null, but changes made to that object are not kept.
                if (_currentSpeechService == null)
                {
                    return new LanguagesConfigData() { FromLanguages = new List<LanguagesConfigItem>(), ToLanguages = new List<LanguagesConfigItem>() };
                }
                else
                {
                    // Returns the service's own object; a later UpdateConfigInfo replaces the
                    // reference, so a caller still holding the old object keeps the old data.
                    return _currentSpeechService.TranslationConfigInfo;
                }
            }
        }

        //外部数据: 听写服务配置
        public LanguagesConfigData VoiceinputConfigInfo
        {
            get
            {
                if (_currentSpeechService == null)
                {
                    return new LanguagesConfigData() { FromLanguages = new List<LanguagesConfigItem>(), ToLanguages = new List<LanguagesConfigItem>() };
                }
                else
                {
                    return _currentSpeechService.VoiceinputConfigInfo;
                }
            }
        }

        //外部数据: 声音类型
        public List<VoiceSourceType> AudioInputSources
        {
            get
            {
                // Like the config properties, this hands out a fresh empty list when no service is
                // active and the service's live list otherwise.
                if (_currentSpeechService == null)
                {
                    return new List<VoiceSourceType>();
                }
                else
                {
                    return _currentSpeechService.AudioInputSources;
                }
            }
        }
        //外部数据: 翻译服务状态
        public SpeechServiceStatus TranslationStatus
        {
            get
            {
                // Reports None whenever no service is active, which is also the service's own
                // starting status.
                if (_currentSpeechService == null)
                {
                    return SpeechServiceStatus.None;
                }
                else
                {
                    return _currentSpeechService.TranslationStatus;
                }
            }
        }

        //外部数据: 字幕服务状态
        public SpeechServiceStatus SubtitleStatus
        {
            get
            {
                if (_currentSpeechService == null)
                {
                    return SpeechServiceStatus.None;
                }
                else
                {
                    return _currentSpeechService.SubtitleStatus;
                }
            }
        }

        //外部数据: 听写服务状态
        public SpeechServiceStatus VoiceinputStatus
        {
            get
            {
                if (_currentSpeechService == null)
                {
                    return SpeechServiceStatus.None;
                }
                else
                {
                    return _currentSpeechService.VoiceinputStatus;
                }
            }
        }

        //外部事件
        public event EventHandler<ServiceTranslationEventArgs> SpeechTranslationEvent;
        public event EventHandler<ServiceSubtitleEventArgs> SpeechSubtitleEvent;
        public event EventHandler<ServiceVoiceinputEventArgs> SpeechVoiceinputEvent;
        public event EventHandler<LanguagesConfigData> LanguageCapabilityChanged;
        public event EventHandler<LanguagesConfigData> VoiceinputConfigChanged;
        public event EventHandler<ClientMessage> SendMessageToServiceEvent;
        public event EventHandler<SpeechServiceType> CurrentSpeechServiceChangedEvent;

        public SpeechServiceType CurrentServiceType
        {
            get
            {
                return _currentServiceType;
            }
            // The field is assigned only on change, but CurrentSpeechServiceChangedEvent fires on
            // every set. A repeated set of the same value therefore still notifies listeners.
            private set
            {
                if (_currentServiceType != value)
                {
                    _currentServiceType = value;
                }

                CurrentSpeechServiceChangedEvent?.Invoke(this, _currentServiceType);
            }
        }

        //初始化服务
        public bool Initial()
        {
            Logger.Instance.Info(ClassName, "Initial", "Begin");

            // A second call returns false without touching the service, so false means either that
            // setup already happened or that the service's Initial failed.
            if (IsInitialized)
            {
                Logger.Instance.Info(ClassName, "Initial", "It's been initialized.");
                return false;
            }

            // Setting the type raises the change event before the service is bound or initialised.
            // Listeners therefore see the new type while _currentSpeechService still holds its
            // previous value (null on first use).
            CurrentServiceType = SpeechServiceType.LCUI;

            if (CurrentServiceType == SpeechServiceType.LCUI)
            {
                _currentSpeechService = LCUIServiceManager.Instance;
            }
            else
            {
                _currentSpeechService = null;
            }

            var isInitial = false;
            if (_currentSpeechService != null)
            {
                // Removing each handler before adding it keeps exactly one subscription when
                // Initial runs again on a service it has already subscribed to. This happens, for
                // example, after SwitchSpeechService, which does not unsubscribe.
                _currentSpeechService.TranslationEvent -= OnTranslationEvent;
                _currentSpeechService.TranslationEvent += OnTranslationEvent;

                _currentSpeechService.SubtitleEvent -= OnSubtitleEvent;
                _currentSpeechService.SubtitleEvent += OnSubtitleEvent;

                _currentSpeechService.VoiceinputEvent -= OnVoiceinputEvent;
                _currentSpeechService.VoiceinputEvent += OnVoiceinputEvent;

                // The handlers are attached before the service's Initial runs, so events raised
                // during setup already reach the manager's listeners.
                isInitial = _currentSpeechService.Initial();
            }

            // The flag mirrors the service result, so after a failed service Initial the guard
            // above does not block another attempt.
            IsInitialized = isInitial;

            Logger.Instance.Info(ClassName, "Initial", "End result={0}", isInitial.ToString());

            return isInitial;
        }

        /// <summary>
        /// Waits for the service to shut down before detaching the handlers, so events raised
        /// during shutdown are still forwarded; setting the type to None raises the change event.
        /// As an async void method it returns to the caller at its first await, so the fields can
        /// still hold old values right after the call.
        /// </summary>
        public async void UnInitial()
        {
            if (_currentSpeechService != null)
            {
                await _currentSpeechService.UnInitial();
                _currentSpeechService.TranslationEvent -= OnTranslationEvent;
                _currentSpeechService.SubtitleEvent -= OnSubtitleEvent;
                _currentSpeechService.VoiceinputEvent -= OnVoiceinputEvent;
                CurrentServiceType = SpeechServiceType.None;
                _currentSpeechService = null;
            }

            IsInitialized = false;
        }

        public async Task<bool> SwitchSpeechService(SpeechServiceType serviceType)
        {
            // Asking for the current type returns true at once, without any re-initialisation.
            if (CurrentServiceType == serviceType)
            {
                return true;
            }

            // The old service is shut down but keeps its handlers and stays in
            // _currentSpeechService until Initial replaces it.
            if (_currentSpeechService != null)
            {
                await _currentSpeechService.UnInitial();
            }

            // Clearing the flag lets Initial get past its already-initialised guard.
            IsInitialized = false;

            // Records the choice in the client config under speechservice/service; types other
            // than these two write nothing.
            switch (serviceType)
            {
                case SpeechServiceType.Microsoft:
                    ClientConfigManager.Instance.Write("speechservice", "service", "microsoft");
                    break;
                case SpeechServiceType.LCUI:
                    ClientConfigManager.Instance.Write("speechservice", "service", "tencent");
                    break;
            }

            // The result is whatever Initial returns, and Initial picks the service by its own
            // logic.
            return Initial();
        }

        /// <summary>
        /// Raises SendMessageToServiceEvent so subscribers can deliver the message; being internal,
        /// it can only be called from this assembly.
        /// </summary>
        internal void SendMessageToService(ClientMessage message)
        {
            SendMessageToServiceEvent?.Invoke(this, message);
        }

        /// <summary>
        /// Maps the source to an input mode: AUDIO_INPUT_WAVEIN to wave-in, VOICE_ASSISTANT to
        /// speech mode and BOTH to both. For example, BOTH reaches the service as AUDIO_INPUT_BOTH.
        /// With no active service the method returns false and raises nothing.
        /// </summary>
        public async Task<bool> StartTranslation(VoiceSourceType inputType, LanguageInfo language, string savingPathName)
        {
            Logger.Instance.Info(ClassName, "StartTranslation", "Begin");

            var result = false;
            if (_currentSpeechService != null)
            {
                if (inputType == VoiceSourceType.AUDIO_INPUT_WAVEIN)
                {
                    result = await _currentSpeechService.StartTranslation(AudioInputMode.AUDIO_INPUT_WAVEIN, language, savingPathName);
                }
                else if (inputType == VoiceSourceType.VOICE_ASSISTANT)
                {
                    result = await _currentSpeechService.StartTranslation(AudioInputMode.AUDIO_INPUT_SPEECHMODE, language, savingPathName);
                }
                else if (inputType == VoiceSourceType.BOTH)
                {
                    result = await _currentSpeechService.StartTranslation(AudioInputMode.AUDIO_INPUT_BOTH, language, savingPathName);
                }
                else
                {
                    // A rejected source is reported through the manager's own event, with this
                    // manager as sender and the current status, and the method also returns false.
                    var eventArgs = new ServiceTranslationEventArgs()
                    {
                        Type = SpeechServiceEventType.StartTranslation,
                        Status = TranslationStatus,
                        ErrorMsg = string.Format("Invalid parameters, inputType={0}", inputType.ToString()),
                    };

                    SpeechTranslationEvent?.Invoke(this, eventArgs);

                    result = false;
                }
            }

            Logger.Instance.Info(ClassName, "StartTranslation", "End");

            return result;
        }

        public async Task StopTranslation()
        {
            Logger.Instance.Info(ClassName, "StopTranslation", "Begin");

            if (_currentSpeechService != null)
            {
                await _currentSpeechService.StopTranslation();
            }

            Logger.Instance.Info(ClassName, "StopTranslation", "End");
        }

        public void ProcessTranslationMessage(ServiceMessage message, ushort serialnum)
        {
            // Goes straight to the LCUIServiceManager singleton rather than through
            // _currentSpeechService, so it does not depend on which service is current.
            LCUIServiceManager.Instance.ProcessTranslationMessage(message, serialnum);
        }

        public void TryToStopTranslationWhenDisconnect()
        {
            LCUIServiceManager.Instance.TryToStopTranslationWhenDisconnect();
        }

        void OnTranslationEvent(object sender, ServiceTranslationEventArgs e)
        {
            // Re-raises the service event unchanged, keeping the original sender.
            SpeechTranslationEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Subtitles accept only VOICE_ASSISTANT, which is mapped to speech mode; wave-in, BOTH and
        /// any other source are rejected with an error event.
        /// </summary>
        public async Task<bool> StartSubtitle(VoiceSourceType inputType, LanguageInfo language, string savingPathName)
        {
            Logger.Instance.Info(ClassName, "StartSubtitle", "Begin");

            var result = false;
            if (_currentSpeechService != null)
            {
                if (inputType == VoiceSourceType.VOICE_ASSISTANT)
                {
                    result = await _currentSpeechService.StartSubtitle(AudioInputMode.AUDIO_INPUT_SPEECHMODE, language, savingPathName);
                }
                else
                {
                    var eventArgs = new ServiceSubtitleEventArgs()
                    {
                        Type = SpeechServiceEventType.StartSubtitle,
                        Status = SubtitleStatus,
                        ErrorMsg = string.Format("Invalid parameters, inputType={0}", inputType.ToString()),
                    };

                    SpeechSubtitleEvent?.Invoke(this, eventArgs);

                    result = false;
                }
            }

            Logger.Instance.Info(ClassName, "StartSubtitle", "End");

            return result;
        }

        public async Task StopSubtitle()
        {
            Logger.Instance.Info(ClassName, "StopSubtitle", "Begin");

            if (_currentSpeechService != null)
            {
                await _currentSpeechService.StopSubtitle();
            }

            Logger.Instance.Info(ClassName, "StopSubtitle", "End");
        }

        public void ProcessSubtitleMessage(ServiceMessage message, ushort serialnum)
        {
            // Like the translation message path, this bypasses _currentSpeechService and calls the
            // LCUI singleton directly.
            LCUIServiceManager.Instance.ProcessSubtitleMessage(message, serialnum);
        }

        public void TryToStopSubtitleWhenDisconnect()
        {
            LCUIServiceManager.Instance.TryToStopSubtitleWhenDisconnect();
        }

        void OnSubtitleEvent(object sender, ServiceSubtitleEventArgs e)
        {
            SpeechSubtitleEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Voice input accepts wave-in and VOICE_ASSISTANT only; BOTH and any other source are
        /// rejected through SpeechVoiceinputEvent.
        /// </summary>
        public async Task<bool> StartVoiceinput(VoiceSourceType inputType, LanguageInfo language)
        {
            Logger.Instance.Info(ClassName, "StartVoiceinput", "Begin");

            var result = false;
            if (_currentSpeechService != null)
            {
                if (inputType == VoiceSourceType.AUDIO_INPUT_WAVEIN)
                {
                    result = await _currentSpeechService.StartVoiceinput(AudioInputMode.AUDIO_INPUT_WAVEIN, language);
                }
                else if (inputType == VoiceSourceType.VOICE_ASSISTANT)
                {
                    result = await _currentSpeechService.StartVoiceinput(AudioInputMode.AUDIO_INPUT_SPEECHMODE, language);
                }
                else
                {
                    var eventArgs = new ServiceVoiceinputEventArgs()
                    {
                        Type = SpeechServiceEventType.StartVoiceinput,
                        Status = VoiceinputStatus,
                        ErrorMsg = string.Format("Invalid parameters, inputType={0}", inputType.ToString()),
                    };

                    SpeechVoiceinputEvent?.Invoke(this, eventArgs);

                    result = false;
                }
            }

            Logger.Instance.Info(ClassName, "StartVoiceinput", "End");

            return result;
        }

        public async Task StopVoiceinput()
        {
            Logger.Instance.Info(ClassName, "StopVoiceinput", "Begin");

            if (_currentSpeechService != null)
            {
                await _currentSpeechService.StopVoiceinput();
            }

            Logger.Instance.Info(ClassName, "StopVoiceinput", "End");
        }

        public void ProcessVoiceinputMessage(ServiceMessage message, ushort serialnum)
        {
            LCUIServiceManager.Instance.ProcessVoiceinputMessage(message, serialnum);
        }

        public void TryToStopVoiceinputWhenDisconnect()
        {
            LCUIServiceManager.Instance.TryToStopVoiceinputWhenDisconnect();
        }

        void OnVoiceinputEvent(object sender, ServiceVoiceinputEventArgs e)
        {
            SpeechVoiceinputEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Uses one config for both translation and dictation: the service receives it in both
        /// parameters, and both change events carry the same object. Listeners are notified even
        /// when no service is active.
        /// </summary>
        public void UpdateVoiceToTextConfig(LanguagesConfigData voiceToTextConfig)
        {
            try
            {
                Logger.Instance.Info(ClassName, "UpdateConfigInfo", "Begin");

                if (_currentSpeechService != null)
                {
                    _currentSpeechService.UpdateConfigInfo(voiceToTextConfig, voiceToTextConfig);
                }

                LanguageCapabilityChanged?.Invoke(this, voiceToTextConfig);
                VoiceinputConfigChanged?.Invoke(this, voiceToTextConfig);
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by a listener, is logged by its message only
                // and not rethrown. So if a LanguageCapabilityChanged handler throws,
                // VoiceinputConfigChanged is not raised.
                Logger.Instance.Error(ClassName, "UpdateConfigInfo", "Exception={0}", e.Message);
            }
        }
    }
}
