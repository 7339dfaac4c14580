/*
 * Holds one lazily created object with four fixed tables that map lowercase language names to
 * language tags. There is one table each for the source side and the target side of translation
 * and of voice input. The constructor fills all four tables before Instance hands the object out,
 * and the public getters expose only the names.
 */
using Evritra.Voice.Common;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Voice.VoiceSpeechService.LCUIService
{
    class LCUIServiceConfig
    {
        const string ClassName = nameof(LCUIServiceConfig);
        /// <summary>
        /// Set once by Instance and never cleared in this class.
        /// </summary>
        static LCUIServiceConfig _sInstance = null;
        static object _sLock = new object();

        Dictionary<string, string> _translationFromLanguage;
        Dictionary<string, string> _translationToLanguage;
        Dictionary<string, string> _voiceinputFromLanguage;
        Dictionary<string, string> _voiceinputToLanguage;

        /// <summary>
        /// Private, so Instance is the only way to get an object; all four tables are built here,
        /// so no getter ever reads a null dictionary.
        /// </summary>
        private LCUIServiceConfig()
        {
            InitTranslationFromLanguage();
            InitTranslationToLanguage();
            InitVoiceinputFromLanguage();
            InitVoiceinputToLanguage();
        }

        public static LCUIServiceConfig Instance
        {
            get
            {
                // The outer check skips the lock once the object exists; the inner check stops a
                // second thread that passed the outer check at the same moment from building
                // another copy.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new LCUIServiceConfig();
                        }
                    }
                }
                return _sInstance;
            }
        }


        /// <summary>
        /// Returns a new list of the keys (chinese and english), so a caller can change it without
        /// touching the table; the tags themselves are not returned.
        /// </summary>
        public List<string> GetTranslationFromLanguages()
        {
            return _translationFromLanguage.Keys.ToList();
        }

        public List<string> GetTranslationToLanguages()
        {
            return _translationToLanguage.Keys.ToList();
        }

        public List<string> GetVoiceinputFromLanguages()
        {
            return _voiceinputFromLanguage.Keys.ToList();
        }

        public List<string> GetVoiceinputToLanguages()
        {
            return _voiceinputToLanguage.Keys.ToList();
        }

        private void InitTranslationFromLanguage()
        {
            // Dictionary.Add throws on a duplicate key, so repeating a name in any of these Init
            // methods would make the constructor, and with it Instance, throw.
            _translationFromLanguage = new Dictionary<string, string>();

            _translationFromLanguage.Add("chinese", "zh-CN");
            _translationFromLanguage.Add("english", "en-US");
        }

        private void InitTranslationToLanguage()
        {
            _translationToLanguage = new Dictionary<string, string>();

            _translationToLanguage.Add("chinese", "zh-Hans");
            _translationToLanguage.Add("english", "en");
        }

        private void InitVoiceinputFromLanguage()
        {
            _voiceinputFromLanguage = new Dictionary<string, string>();

            _voiceinputFromLanguage.Add("chinese", "zh-CN");
            _voiceinputFromLanguage.Add("english", "en-US");
        }

        private void InitVoiceinputToLanguage()
        {
            _voiceinputToLanguage = new Dictionary<string, string>();

            _voiceinputToLanguage.Add("chinese", "zh-Hans");
            _voiceinputToLanguage.Add("english", "en");
        }

    }
}
