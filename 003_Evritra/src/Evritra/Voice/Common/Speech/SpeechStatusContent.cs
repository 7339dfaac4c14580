using System;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// One recognized sentence, or a part of it, as the service pushes it.
    /// </summary>
    public class SpeechSentenceData
    {
        public string SentenceId { get; set; }
        /// <summary>
        /// The first result of this sentence.
        /// </summary>
        public bool IsNew { get; set; }
        /// <summary>
        /// The sentence is complete; no more results of it follow.
        /// </summary>
        public bool IsEnd { get; set; }
        public string SourceText { get; set; }
        public string TargetText { get; set; }
        /// <summary>
        /// When the sentence began.
        /// </summary>
        public DateTime? CurrentTime { get; set; }
        /// <summary>
        /// Where the sentence began, from the start of the session.
        /// </summary>
        public TimeSpan? CurrentOffset { get; set; }
    }

    /// <summary>
    /// Content of the service's Translation messages.
    /// </summary>
    public class TranslationStatusContent
    {
        public EngineTranslationStatus Status { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
        public int Intensity { get; set; } = -1;
        public SpeechSentenceData Data { get; set; }
    }

    /// <summary>
    /// Content of the service's Subtitle messages.
    /// </summary>
    public class SubtitleStatusContent
    {
        public EngineSubtitleStatus Status { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
        public int Intensity { get; set; } = -1;
        public SpeechSentenceData Data { get; set; }
    }

    /// <summary>
    /// Content of the service's VoiceInput messages.
    /// </summary>
    public class VoiceInputStatusContent
    {
        public EngineVoiceInputStatus Status { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
        public int Intensity { get; set; } = -1;
        public SpeechSentenceData Data { get; set; }
    }
}
