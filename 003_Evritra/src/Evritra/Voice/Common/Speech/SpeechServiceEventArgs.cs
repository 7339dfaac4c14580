/*
 * Carries one speech-client event to its views: the event type and feature status, any error, the
 * current sentence's texts and timing, and sound readings, with the service message itself in
 * Data. The three subclasses declare no members of their own, so only their type tells which
 * feature raised the event.
 */
using System;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// What the speech client tells its views of a speech feature.
    /// </summary>
    public class SpeechServiceEventArgs : EventArgs
    {
        public SpeechServiceEventType Type { get; set; }
        public SpeechServiceStatus Status { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }

        public string SentenceId { get; set; }
        public bool IsNewSentence { get; set; }
        public bool IsEnd { get; set; }
        public string SourceText { get; set; }
        public string TargetText { get; set; }
        public DateTime? CurrentTime { get; set; }
        public TimeSpan? CurrentOffset { get; set; }

        /// <summary>
        /// Starts at -1 unless a sender sets it.
        /// </summary>
        public int BalValue { get; set; } = -1;
        public int SoundIntensity { get; set; }
        /// <summary>
        /// The service message the event came from.
        /// </summary>
        public object Data { get; set; }
    }

    public class ServiceTranslationEventArgs : SpeechServiceEventArgs
    {
    }

    public class ServiceSubtitleEventArgs : SpeechServiceEventArgs
    {
    }

    public class ServiceVoiceinputEventArgs : SpeechServiceEventArgs
    {
    }
}
