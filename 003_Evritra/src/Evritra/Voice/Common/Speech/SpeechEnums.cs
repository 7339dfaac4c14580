namespace Evritra.Voice.Common
{
    /// <summary>
    /// The audio source a view asks a speech session for. The speech client checks the engine
    /// names (AUDIO_INPUT_WAVEIN, VOICE_ASSISTANT, BOTH), the views set their own names; each
    /// name of a source shares its value. Within a value the name a view saves comes where the
    /// runtime's name lookup finds it (Mic, Speaker, Both).
    /// </summary>
    public enum VoiceSourceType
    {
        None = 0,

        AUDIO_INPUT_WAVEIN = 1,
        Mic = AUDIO_INPUT_WAVEIN,
        ClipBoard = AUDIO_INPUT_WAVEIN,

        VOICE_ASSISTANT = 2,
        Speaker = VOICE_ASSISTANT,
        PCSpeaker = VOICE_ASSISTANT,
        PC2PC = VOICE_ASSISTANT,

        Both = 3,
        Mic_Speaker = Both,
        BOTH = Both,
    }

    /// <summary>
    /// The client's state of one speech feature. Running is the name the exclusion checks read
    /// for the state the engine sets as Started.
    /// </summary>
    public enum SpeechServiceStatus
    {
        None = 0,
        Idle,
        Starting,
        Started,
        Running = Started,
        Stopping,
    }

    /// <summary>
    /// The events the speech client raises. The engine's name and the view's name of one event
    /// share a value; events with no second name stand alone.
    /// </summary>
    public enum SpeechServiceEventType
    {
        None = 0,

        // Translation
        StartTranslation,
        ServiceStatusChanged,
        ServiceStatusStopping,
        TaskStarted,
        TranslationStarted = TaskStarted,
        TaskStopped,
        TranslationStopped = TaskStopped,
        TranslationFinished,
        DataProcessing,
        TranslationResult = DataProcessing,
        TranslationSoundInsensitive,
        RecordingSoundIntensity = TranslationSoundInsensitive,

        // Subtitle
        StartSubtitle,
        SubservicenStatusChanged,
        SubserviceStatusStopping,
        SubserviceStarted,
        STARTED = SubserviceStarted,
        SubserviceStopped,
        STOPED = SubserviceStopped,
        CANCELED,
        SubserviceDataProcessing,
        TRANSLATE = SubserviceDataProcessing,
        SubserviceSoundInsensitive,

        // Voice input
        StartVoiceinput,
        VoiceinputStatusChanged,
        VoiceinputStatusStoping,
        VoiceinputStart,
        OneVoiceinputStarted = VoiceinputStart,
        VoiceinputStop,
        OneVoiceinputCompleted = VoiceinputStop,
        OneVoiceinputForceStoped,
        VoiceinputDataProcessing,
        OneVoiceinputResultPushed = VoiceinputDataProcessing,
        VoiceinputSoundInsensitive,
        SoundIntensityChanged = VoiceinputSoundInsensitive,
    }

    /// <summary>
    /// What the service reports of a translation session.
    /// </summary>
    public enum EngineTranslationStatus
    {
        None = 0,
        Started,
        StartFailed,
        Translating,
        Sound,
        Stopped,
    }

    /// <summary>
    /// What the service reports of a subtitle session.
    /// </summary>
    public enum EngineSubtitleStatus
    {
        None = 0,
        Started,
        StartFailed,
        Translating,
        Sound,
        Stopped,
    }

    /// <summary>
    /// What the service reports of a voice input session.
    /// </summary>
    public enum EngineVoiceInputStatus
    {
        None = 0,
        Start,
        StartFailed,
        Translating,
        Sound,
        Stopped,
    }
}
