using Evritra.Voice.Common;

namespace Evritra.Voice.DataModels
{
    /// <summary>
    /// What a skill module gives back for one intent. The service and the client carry the same
    /// fields to each other as a SkillIntentCallback.
    /// </summary>
    public class SkillModuleResult
    {
        /// <summary>
        /// The outcome of the intent.
        /// </summary>
        public ProcessResult Result { get; set; }

        /// <summary>
        /// The text shown, and spoken unless SpokenResponse is set.
        /// </summary>
        public string Response { get; set; }

        /// <summary>
        /// The text spoken where it differs from the text shown.
        /// </summary>
        public string SpokenResponse { get; set; }

        /// <summary>
        /// False when a widget shows the message instead of the response text.
        /// </summary>
        public bool ShowResponse { get; set; } = true;

        /// <summary>
        /// How the response is spoken.
        /// </summary>
        public SkillTTSType TTSType { get; set; }

        /// <summary>
        /// Whether the assistant stays awake for a follow-up.
        /// </summary>
        public bool Wakeup { get; set; }

        /// <summary>
        /// Whether the panel hides after the result.
        /// </summary>
        public bool HidePanel { get; set; }

        /// <summary>
        /// The action the receiver carries out, null for none.
        /// </summary>
        public SkillResultActionData Action { get; set; }

        /// <summary>
        /// True when the result needs the user's input on a card (UIInput_QUATAVIK).
        /// </summary>
        public bool UIInputProcessSkillResult { get; set; }

        /// <summary>
        /// The result as the SkillIntentCallback that answers the intent's sender.
        /// </summary>
        public SkillIntentCallback ToCallback()
        {
            return new SkillIntentCallback
            {
                Result = Result,
                Response = Response,
                Wakeup = Wakeup,
                HidePanel = HidePanel,
                TTSType = TTSType,
                Action = Action,
                UIInputProcessSkillResult = UIInputProcessSkillResult,
            };
        }
    }
}
