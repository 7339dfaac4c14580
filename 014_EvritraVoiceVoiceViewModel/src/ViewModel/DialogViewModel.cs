/*
 * Turns one JSON dialogue message into display state. ParseMessage reads the lowercased "type"
 * field. For "asr" it switches DialogType to Recognize and sets RecognizeString; for "common" it
 * switches to Response and sets ResponseString. It returns false for unparsable JSON, for a
 * missing or empty type and for any other type, and those cases leave the dialogue state as it
 * was.
 */
using Evritra.Voice.Common;
using System;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public class DialogViewModel : VoiceViewModelBase
    {
        /// <summary>
        /// Starts as Response until a parsed message sets it.
        /// </summary>
        private DialogType _dialogType = DialogType.Response;

        bool includeTranscript;

        /// <summary>
        /// Constructor
        /// </summary>
        public DialogViewModel()
        {
            ModelServiceType = ServiceType.Dialogue;
        }

        /// <summary>
        /// Dialog Type
        /// </summary>
        public DialogType DialogType
        {
            get { return _dialogType; }
            set
            {
                _dialogType = value;
                // Raises the change notification so bindings reread the type; ParseMessage assigns
                // it on every asr or common message, even when the value is unchanged.
                OnPropertyChanged("DialogType");
            }
        }

        public bool IncludeTranscript
        {
            get { return includeTranscript; }
            set { includeTranscript = value;
                OnPropertyChanged("IncludeTranscript");
            }
        }

        /// <summary>
        /// Parse message
        /// </summary>
        /// <param name="content"></param>
        public override bool ParseMessage(string content)
        {
            var ret = true;
            try
            {
                Logger.Instance.Info("DialogViewModel", "ParseMessage", "Begin with content = {0}", new object[] { content });

                var contentObj = JObject.Parse(content);
                if (contentObj == null)
                {
                    ret = false;
                    return ret;
                }

                // A missing "type" becomes an empty string and fails the check below. ToLower
                // makes the match case-insensitive, so "ASR" and "Common" are accepted.
                var type = contentObj["type"] == null ? "" : contentObj["type"].ToString().ToLower();
                if (string.IsNullOrEmpty(type))
                {
                    ret = false;
                    return ret;
                }

                if (type == "asr")
                {
                    DialogType = DialogType.Recognize;
                    // A message without "text" shows the fixed text "Failed Message" instead of
                    // clearing the previous string.
                    RecognizeString = contentObj["text"] == null ? "Failed Message" : contentObj["text"].ToString();
                }
                else if (type == "common")
                {
                    DialogType = DialogType.Response;
                    ResponseString = contentObj["text"] == null ? "Failed Message" : contentObj["text"].ToString();
                }
                else
                {
                    ret = false;
                }
            }
            catch (Exception ex)
            {
                // Invalid JSON, or JSON whose root is not an object, makes JObject.Parse throw, so
                // the method ends here with false.
                Logger.Instance.Error("DialogViewModel", "ParseMessage", "Failed for {0}", new object[] { ex.Message });
                ret = false;
            }

            return ret;
        }
    }
}
