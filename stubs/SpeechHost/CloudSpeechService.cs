// Stand-in for the cloud speech service (recognition and translation). Recognition gives each
// sentence a device heard back as written; translation gives the sentence back tagged with the
// target language, "[english] text", and the sentence itself when source and target are one.
// Its token service is a sign-in service: it issues no token.
using System;
using System.Collections.Generic;

namespace Evritra.Voice.SpeechHost
{
    public class CloudSpeechService
    {
        /// <summary>
        /// The language IDs the service recognizes and translates.
        /// </summary>
        public static readonly IList<string> Languages = new List<string> { "chinese", "english" };

        public bool IsSupported(string language)
        {
            return language != null && Languages.Contains(language);
        }

        public string Recognize(string heard, string fromLanguage)
        {
            if (!IsSupported(fromLanguage))
            {
                throw new ArgumentException("Language is not supported: " + fromLanguage);
            }
            return heard;
        }

        public string Translate(string text, string fromLanguage, string toLanguage)
        {
            if (!IsSupported(fromLanguage) || !IsSupported(toLanguage))
            {
                throw new ArgumentException(string.Format("Translation {0} to {1} is not supported", fromLanguage, toLanguage));
            }
            return fromLanguage == toLanguage ? text : string.Format("[{0}] {1}", toLanguage, text);
        }

        /// <summary>
        /// The token service's token for a signed-in account: none is issued here.
        /// </summary>
        public string IssueToken(string accountToken)
        {
            return null;
        }
    }
}
