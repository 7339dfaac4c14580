/*
 * Holds the voice-input source and target language choices for UI binding. Initial queues work on
 * the application dispatcher that copies the speech service's from/to lists, fills each item's
 * display names, then picks the current pair. Setting either current language writes its ID to
 * WindowStateManager, and SelectLanguagePreferences reads that shared state first when choosing.
 * Every setter raises PropertyChanged even when the value is unchanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay.OOBE;
using Evritra.Voice.VoiceSpeechService;

namespace Evritra.Voice.VoiceViewModel.ViewModel.VoiceInput
{
    public class VoiceInputConfigLocal : INotifyPropertyChanged
    {
        #region private member
        /// <summary>
        /// Starts as an empty item rather than null, so the ID checks in SelectLanguagePreferences
        /// look at this placeholder's ID until a real selection is made.
        /// </summary>
        private LanguagesConfigItem _currentSourceLanguage = new LanguagesConfigItem();
        private LanguagesConfigItem _currentTargetLanguage = new LanguagesConfigItem();
        private ObservableCollection<LanguagesConfigItem> _supportedSourceLanguages;
        private ObservableCollection<LanguagesConfigItem> _supportedTargetLanguages;
        /// <summary>
        /// Only stored and announced here; nothing in this class changes it.
        /// </summary>
        private bool _isCanExChangeLang = true;
        #endregion
        #region event
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region private func
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region public parameter
        public LanguagesConfigItem CurrentSourceLanguage
        {
            get => _currentSourceLanguage;
            set
            {
                _currentSourceLanguage = value;
                // A null value is still stored and announced, but the window state keeps the
                // previously saved ID.
                if (value != null)
                {
                    WindowStateManager.Instance.VoiceInputFromLanguage = value.ID;
                }
                OnPropertyChanged("CurrentSourceLanguage");
            }
        }

        public LanguagesConfigItem CurrentTargetLanguage
        {
            get => _currentTargetLanguage;
            set
            {
                _currentTargetLanguage = value;
                if (value != null)
                {
                    WindowStateManager.Instance.VoiceInputToLanguage = value.ID;
                }
                OnPropertyChanged("CurrentTargetLanguage");
            }
        }

        public ObservableCollection<LanguagesConfigItem> SupportedSourceLanguages
        {
            get => _supportedSourceLanguages;
            set
            {
                _supportedSourceLanguages = value;
                OnPropertyChanged("SupportedSourceLanguages");
            }
        }

        public ObservableCollection<LanguagesConfigItem> SupportedTargetLanguages
        {
            get => _supportedTargetLanguages;
            set
            {
                _supportedTargetLanguages = value;
                OnPropertyChanged("SupportedTargetLanguages");
            }
        }

        public bool IsCanExchangeLang
        {
            get => _isCanExChangeLang;
            set
            {
                _isCanExChangeLang = value;
                OnPropertyChanged("IsCanExchangeLang");
            }
        }
        #endregion
        public VoiceInputConfigLocal()
        {

        }
        /// <summary>
        /// Returns before any language is loaded, because LoadLanguage only queues its work.
        /// </summary>
        public void Initial()
        {
            LoadLanguage();
        }

        //get and parse language config
        private void LoadLanguage()
        {
            // BeginInvoke runs the body later on the UI thread, so the bound collections are
            // created and raised there.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Without a config the lists stay null and nothing is selected;
                // SelectLanguagePreferences would also bail out on the null lists.
                if(SpeechServiceManager.Instance.VoiceinputConfigInfo == null)
                {
                    return;
                }
                //Init the SupportedSources list & SupportedTargets List
                SupportedSourceLanguages = new ObservableCollection<LanguagesConfigItem>(SpeechServiceManager.Instance.VoiceinputConfigInfo?.FromLanguages);
                SupportedTargetLanguages = new ObservableCollection<LanguagesConfigItem>(SpeechServiceManager.Instance.VoiceinputConfigInfo?.ToLanguages);

                //init name and natived name of SupportedSources list & SupportedTargets List
                foreach (var sourceTemp in _supportedSourceLanguages)
                {
                    // IDs that LanguageParser does not know get an empty Name, and NativeName
                    // simply repeats the localized name.
                    sourceTemp.Name = LanguageParser(sourceTemp.ID);
                    sourceTemp.NativeName = sourceTemp.Name;
                }
                foreach (var targetTemp in _supportedTargetLanguages)
                {
                    targetTemp.Name = LanguageParser(targetTemp.ID);
                    targetTemp.NativeName = targetTemp.Name;
                }

                //select the language for preference
                SelectLanguagePreferences();
            }));
        }

        //get language name
        private string LanguageParser(string languageId)
        {
            // Logs each ID before the lookup, including blank ones.
            Logger.Instance.Debug("VoiceInputConfigLocal.cs", "LanguageParser", "Language id: " + languageId);
            if (string.IsNullOrWhiteSpace(languageId))
                return string.Empty;
            string languageName = string.Empty;
            // The config uses the words "chinese" and "english" for two languages and culture tags
            // for the rest; any other ID, such as "zh-TW", falls through and returns an empty
            // string.
            switch (languageId)
            {
                case @"chinese":
                    languageName = StringResources.Language_Chinese;
                    break;
                case @"english":
                    languageName = StringResources.Language_English;
                    break;
                case @"ja-JP":
                    languageName = StringResources.Language_Japanese;
                    break;
                case @"de-DE":
                    languageName = StringResources.Language_German;
                    break;
                case @"es-ES":
                    languageName = StringResources.Language_Spanish;
                    break;
                case @"it-IT":
                    languageName = StringResources.Language_Italian;
                    break;
                case @"fr-FR":
                    languageName = StringResources.Language_French;
                    break;
                case @"ar-EG":
                    languageName = StringResources.Language_Arabic;
                    break;
                case @"hi-IN":
                    languageName = StringResources.Language_Hindi;
                    break;
                case @"pt-PT":
                    languageName = StringResources.Language_Portuguese;
                    break;
                case @"ru-RU":
                    languageName = StringResources.Language_Russian;
                    break;
            }
            return languageName;
        }

        //select the language for preference
        private void SelectLanguagePreferences()
        {
            // Guards direct calls; from LoadLanguage both lists are already set.
            if (_supportedSourceLanguages == null || _supportedTargetLanguages == null)
                return;

            // Only zh-CN and en-US are translated to the config's word IDs; any other culture
            // name, such as "de-DE", is compared as it is.
            var uiLanguage = CultureInfoManager.CurrentUICulture.Name;
            if ("zh-CN".Equals(uiLanguage))
            {
                uiLanguage = "chinese";
            }
            else if ("en-US".Equals(uiLanguage))
            {
                uiLanguage = "english";
            }

            // Source priority is the saved ID, then the UI language, then the first item. For
            // example, saved "fr-FR" absent from the list with a zh-CN UI selects the "chinese"
            // item, and the setter then saves "chinese".
            var fromLanguage = WindowStateManager.Instance.VoiceInputFromLanguage;
            foreach (var t in _supportedSourceLanguages)
            {
                if (t.ID == fromLanguage)
                {
                    CurrentSourceLanguage = t;
                    break;
                }
            }
            // Still empty here means the saved ID matched nothing (or was empty) and the
            // placeholder or an item without an ID remains.
            if (string.IsNullOrEmpty(_currentSourceLanguage?.ID))
            {
                foreach (var t in _supportedSourceLanguages)
                {
                    if (t.ID == uiLanguage)
                    {
                        CurrentSourceLanguage = t;
                        break;
                    }
                }
            }
            //Get defoult Source Language
            if (string.IsNullOrWhiteSpace(_currentSourceLanguage?.ID))
            {
                // An empty list leaves the placeholder as the source.
                if (_supportedSourceLanguages.Count > 0)
                {
                    CurrentSourceLanguage = _supportedSourceLanguages.FirstOrDefault();
                }
            }
            // Target priority is the saved ID, then the same ID as the source, then the first
            // item; the UI language is not consulted for the target.
            var toLanguage = WindowStateManager.Instance.VoiceInputToLanguage;
            foreach (var t in _supportedTargetLanguages)
            {
                if (t.ID == toLanguage)
                {
                    CurrentTargetLanguage = t;
                    break;
                }
            }
            //Get defoult Target Language
            if (string.IsNullOrWhiteSpace(_currentTargetLanguage?.ID))
            {
                if (_supportedTargetLanguages?.Count > 0)
                {
                    //Set Default Para : Target=Source;
                    if (_supportedTargetLanguages.Any(p => p.ID.Equals(_currentSourceLanguage.ID)))
                    {
                        CurrentTargetLanguage = _supportedTargetLanguages.SingleOrDefault(p => p.ID.Equals(_currentSourceLanguage.ID));
                    }
                    else
                    {
                        // Falls back when the source ID is absent from the target list, for
                        // example source "hi-IN" with targets that lack it.
                        CurrentTargetLanguage = _supportedTargetLanguages.FirstOrDefault();
                    }
                }
            }
        }
    }
}
