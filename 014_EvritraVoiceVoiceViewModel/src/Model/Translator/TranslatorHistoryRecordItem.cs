/*
 * Plain holder pairing a text name and path with an audio name and path, plus an IsSupportVoice
 * flag; it has no validation or change notifications.
 */
namespace Evritra.Voice.VoiceViewModel.Model.Translator
{
    public class TranslatorHistoryRecordItem
    {
        public string TextName
        {
            get;
            set;
        }

        public string TextNamePath
        {
            get; set;
        }

        public string AudioName
        {
            get;
            set;
        }

        public string AudioNamePath
        {
            get; set;
        }

        public bool IsSupportVoice
        {
            get;
            set;
        }
    }
}
