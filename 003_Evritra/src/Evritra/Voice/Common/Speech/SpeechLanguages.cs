using System.Collections.Generic;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The language pair of one speech session, by language ID.
    /// </summary>
    public class LanguageInfo
    {
        public string FromLanguage { get; set; }
        public string ToLanguage { get; set; }
    }

    /// <summary>
    /// The languages a speech feature offers, and the translation services between them.
    /// </summary>
    public class LanguagesConfigData
    {
        public List<LanguagesConfigItem> FromLanguages { get; set; }
        public List<LanguagesConfigItem> ToLanguages { get; set; }
        public List<TranscribeServItem> TransServices { get; set; }
    }

    public class LanguagesConfigItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string NativeName { get; set; }
    }

    /// <summary>
    /// One translation service: its source and target language IDs and what it says of itself.
    /// </summary>
    public class TranscribeServItem
    {
        public string srcLang { get; set; }
        public string dstlang { get; set; }
        public string description { get; set; }
    }
}
