/*
 * Serves as the base for a speech backend that offers three modes: translation, subtitle and voice
 * input. Subclasses update its status, language-configuration and audio-source state through
 * protected setters. Each public Start method first stops either of the other two modes when that
 * mode is Starting or Running, then hands off to a protected virtual Execute method that a
 * subclass overrides. The Stop methods only forward to their Execute counterparts. The base
 * Initial and Execute methods supply only placeholder returns, so real behaviour comes from the
 * subclass, which reports results through the three events via the protected Invoke helpers.
 */
using Evritra.Voice.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evritra.Voice.VoiceSpeechService
{
    class SpeechService
    {
        public AudioInputMode AudioInputModeConfig { get; protected set; } = AudioInputMode.AUDIO_INPUT_WAVEIN;

        public SpeechServiceStatus TranslationStatus { get; protected set; } = SpeechServiceStatus.None;

        public SpeechServiceStatus SubtitleStatus { get; protected set; } = SpeechServiceStatus.None;

        public SpeechServiceStatus VoiceinputStatus { get; protected set; } = SpeechServiceStatus.None;

        /// <summary>
        /// Starts as an empty list rather than null, so SpeechServiceManager can hand it to callers
        /// before a subclass fills it.
        /// </summary>
        public List<VoiceSourceType> AudioInputSources { get; protected set; } = new List<VoiceSourceType>();

        /// <summary>
        /// The three config objects start with empty From and To lists, so they can be read safely
        /// before UpdateConfigInfo supplies real data.
        /// </summary>
        public LanguagesConfigData TranslationConfigInfo { get; protected set; } = 
            new LanguagesConfigData() { FromLanguages = new List<LanguagesConfigItem>(), ToLanguages = new List<LanguagesConfigItem>() };

        public LanguagesConfigData SubtitleConfigInfo { get; protected set; } =
            new LanguagesConfigData() { FromLanguages = new List<LanguagesConfigItem>(), ToLanguages = new List<LanguagesConfigItem>() };

        public LanguagesConfigData VoiceinputConfigInfo { get; protected set; } =
            new LanguagesConfigData() { FromLanguages = new List<LanguagesConfigItem>(), ToLanguages = new List<LanguagesConfigItem>() };

        public LanguageInfo TranslationLanguageConfig { get; protected set; }

        public LanguageInfo SubtitleLanguageConfig { get; protected set; }

        public LanguageInfo VoiceinputLanguageConfig { get; protected set; }

        public event EventHandler<ServiceTranslationEventArgs> TranslationEvent;
        public event EventHandler<ServiceSubtitleEventArgs> SubtitleEvent;
        public event EventHandler<ServiceVoiceinputEventArgs> VoiceinputEvent;

        /// <summary>
        /// Returns false here; a subclass reports its own setup result, which SpeechServiceManager
        /// stores as IsInitialized.
        /// </summary>
        public virtual bool Initial()
        {
            return false;
        }

        public virtual Task UnInitial()
        {
            return null;
        }

        /// <summary>
        /// Replaces the config objects by reference. The subtitle config receives the same object
        /// as the translation config, so after this call both properties point at one instance.
        /// </summary>
        public void UpdateConfigInfo(LanguagesConfigData transConfigInfo, LanguagesConfigData dictaConfigInfo)
        {
            TranslationConfigInfo = transConfigInfo;
            SubtitleConfigInfo = transConfigInfo;
            VoiceinputConfigInfo = dictaConfigInfo;
        }

        /// <summary>
        /// Voice input starts only after translation and then subtitle have each been stopped, if
        /// they were Starting or Running. Each stop is awaited, so the start request goes out only
        /// after those stops complete.
        /// </summary>
        public async Task<bool> StartVoiceinput(AudioInputMode audioInputMode, LanguageInfo languageConfig)
        {
            if (TranslationStatus == SpeechServiceStatus.Starting ||
                TranslationStatus == SpeechServiceStatus.Running)
            {
                await StopTranslation();
            }

            if (SubtitleStatus == SpeechServiceStatus.Starting ||
                SubtitleStatus == SpeechServiceStatus.Running)
            {
                await StopSubtitle();
            }

            // The bool from the subclass override becomes the caller's result unchanged.
            return await StartVoiceinputExecute(audioInputMode, languageConfig);
        }

        public async Task StopVoiceinput()
        {
            await StopVoiceinputExecute();
        }

        /// <summary>
        /// Override point for starting voice input; the audio mode and language arrive exactly as
        /// the caller passed them to StartVoiceinput.
        /// </summary>
        protected virtual Task<bool> StartVoiceinputExecute(AudioInputMode audioInputMode, LanguageInfo languageConfig)
        {
            return null;
        }


        protected virtual Task StopVoiceinputExecute()
        {
            return null;
        }

        /// <summary>
        /// Uses the same pattern as StartVoiceinput, stopping voice input and then subtitle before
        /// translation starts; savingPathName is passed through untouched.
        /// </summary>
        public async Task<bool> StartTranslation(AudioInputMode audioInputMode, LanguageInfo languageConfig, string savingPathName)
        {
            if (VoiceinputStatus == SpeechServiceStatus.Starting ||
                VoiceinputStatus == SpeechServiceStatus.Running)
            {
                await StopVoiceinput();
            }

            if (SubtitleStatus == SpeechServiceStatus.Starting ||
                SubtitleStatus == SpeechServiceStatus.Running)
            {
                await StopSubtitle();
            }

            return await StartTranslationExecute(audioInputMode, languageConfig, savingPathName);
        }

        public async Task StopTranslation()
        {
            await StopTranslationExecute();
        }

        protected virtual Task<bool> StartTranslationExecute(AudioInputMode audioInputMode, LanguageInfo languageConfig, string savingPathName)
        {
            return null;
        }

        protected virtual Task StopTranslationExecute()
        {
            return null;
        }

        /// <summary>
        /// Stops voice input and then translation before starting subtitles, so when both are
        /// active, voice input is stopped first.
        /// </summary>
        public async Task<bool> StartSubtitle(AudioInputMode audioInputMode, LanguageInfo languageConfig, string savingPathName)
        {
            if (VoiceinputStatus == SpeechServiceStatus.Starting ||
                VoiceinputStatus == SpeechServiceStatus.Running)
            {
                await StopVoiceinput();
            }

            if (TranslationStatus == SpeechServiceStatus.Starting ||
                TranslationStatus == SpeechServiceStatus.Running)
            {
                await StopTranslation();
            }

            return await StartSubtitleExecute(audioInputMode, languageConfig, savingPathName);
        }

        public async Task StopSubtitle()
        {
            await StopSubtitleExecute();
        }

        protected virtual Task<bool> StartSubtitleExecute(AudioInputMode audioInputMode, LanguageInfo languageConfig, string savingPathName)
        {
            return null;
        }

        protected virtual Task StopSubtitleExecute()
        {
            return null;
        }

        /// <summary>
        /// An event can only be raised inside the class that declares it, so these helpers let
        /// subclasses fire the three events. The null-conditional call skips raising when there are
        /// no subscribers.
        /// </summary>
        protected void InvokeTranslationEvent(object sender, ServiceTranslationEventArgs e)
        {
            TranslationEvent?.Invoke(sender, e);
        }

        protected void InvokeSubtitleEvent(object sender, ServiceSubtitleEventArgs e)
        {
            SubtitleEvent?.Invoke(sender, e);
        }

        protected void InvokeVoiceinputEvent(object sender, ServiceVoiceinputEventArgs e)
        {
            VoiceinputEvent?.Invoke(sender, e);
        }
    }
}
