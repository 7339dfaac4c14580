/*
 * Holds the translator's language, input-source and font-size settings for data binding, and
 * writes each choice back to WindowStateManager so it can be restored later. The constructor
 * restores the input type and font size. SetSupportedLanguageList, usually reached through
 * Initial, copies the language lists from SpeechServiceManager on the UI dispatcher and gives them
 * localized names. It then restores the last-used source and target languages, with fallbacks.
 * Each change of either language re-runs LanguageDesConfig, which looks up the matching
 * translation service description and forwards it to the subtitle view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceSpeechService;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Translator
{
    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization, so the two short
    /// conversion dictionaries, IsCanExchangeLang and ContentFontSize are left out.
    /// </summary>
    [DataContract]
    public class TranslateConfigLocal : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Bindings match on these literal names, so each string passed here must equal its
        /// property name exactly.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private Dictionary<string, string> _shortSourceConverLanguages;
        private Dictionary<string, string> _shortTargetConverLanguages;
        private string _languageDesc;

        /// <summary>
        /// Only the input type and font size are loaded here; the language lists stay empty until
        /// SetSupportedLanguageList runs with capability info available.
        /// </summary>
        public TranslateConfigLocal()
        {
            LoadTranslatorSettings();
        }

        [DataMember]
        public LanguagesConfigItem CurrentSourceLanguage
        {
            get { return _currentSourceLanguage; }
            // Null is accepted and stored, but only a non-null item's ID is persisted;
            // LanguageDesConfig reads both current fields, so it uses whatever target is selected
            // at this moment.
            set
            {
                _currentSourceLanguage = value;
                if (value != null)
                {
                    WindowStateManager.Instance.TranslatorFromLanguage = value.ID;
                }
                LanguageDesConfig();
                OnPropertyChanged("CurrentSourceLanguage");
            }
        }

        /// <summary>
        /// Both selections start as new items rather than null. SelectLanguagePreferences treats an
        /// item whose ID is blank as no selection and replaces it.
        /// </summary>
        private LanguagesConfigItem _currentSourceLanguage = new LanguagesConfigItem();
        private LanguagesConfigItem _currentTargetLanguage = new LanguagesConfigItem();
        [DataMember]
        public LanguagesConfigItem CurrentTargetLanguage
        {
            get { return _currentTargetLanguage; }
            set
            {
                _currentTargetLanguage = value;
                if (value != null)
                {
                    WindowStateManager.Instance.TranslatorToLanguage = value.ID;
                }
                LanguageDesConfig();
                OnPropertyChanged("CurrentTargetLanguage");
            }
        }

        private ObservableCollection<LanguagesConfigItem> _supportedSourceLanguages = new ObservableCollection<LanguagesConfigItem>();
        private ObservableCollection<LanguagesConfigItem> _supportedTargetLanguages = new ObservableCollection<LanguagesConfigItem>();
        [DataMember]
        public ObservableCollection<LanguagesConfigItem> SupportedSourceLanguages
        {
            get { return _supportedSourceLanguages; }
            set
            {
                _supportedSourceLanguages = value;
                OnPropertyChanged("SupportedSourceLanguages");
            }
        }
        [DataMember]
        public ObservableCollection<LanguagesConfigItem> SupportedTargetLanguages
        {
            get { return _supportedTargetLanguages; }
            set
            {
                _supportedTargetLanguages = value;
                OnPropertyChanged("SupportedTargetLanguages");
            }
        }

        public Dictionary<string, string> ShortSourceConverLanguages
        {
            get
            {
                return _shortSourceConverLanguages;
            }
            set
            {
                _shortSourceConverLanguages = value;
                OnPropertyChanged("ShortSourceConverLanguages");
            }
        }

        public Dictionary<string, string> ShortTargetConverLanguages
        {
            get
            {
                return _shortTargetConverLanguages;
            }
            set
            {
                _shortTargetConverLanguages = value;
                OnPropertyChanged("ShortTargetConverLanguages");
            }
        }
        [DataMember]
        public string LanguageDesc
        {
            get
            {
                return _languageDesc;
            }
            set
            {
                _languageDesc = value;
                OnPropertyChanged("LanguageDesc");
            }
        }

        private VoiceSourceType _translatorVoiceSourceType = VoiceSourceType.Both;

        [DataMember]
        public VoiceSourceType TranslatorVoiceInputType
        {
            get
            {
                return _translatorVoiceSourceType;
            }
            set
            {
                // None is ignored entirely: the previous value stays, nothing is persisted and no
                // change is raised.
                if (value == VoiceSourceType.None)
                    return;
                _translatorVoiceSourceType = value;
                // Stored as the enum name; LoadTranslatorSettings reads back "Speaker" and maps
                // every other string to Both.
                WindowStateManager.Instance.InputSourceType = _translatorVoiceSourceType.ToString();
                OnPropertyChanged("TranslatorVoiceInputType");
            }
        }

        /// <summary>
        /// Plain bindable flag; unlike the other settings, it is neither persisted nor serialized.
        /// </summary>
        private bool _isCanExChangeLang = true;
        public bool IsCanExchangeLang
        {
            get
            {
                return _isCanExChangeLang;
            }
            set
            {
                _isCanExChangeLang = value;
                OnPropertyChanged("IsCanExchangeLang");
            }
        }

        private int _contentFontSize = 16;

        public int ContentFontSize
        {
            get
            {
                return _contentFontSize;
            }
            set
            {
                _contentFontSize = value;
                // Persists the value just assigned, read back through the getter; there is no
                // range check, so any int is stored.
                WindowStateManager.Instance.TranslatorFontSize = ContentFontSize;
                OnPropertyChanged("ContentFontSize");
            }
        }
        /// <summary>
        /// Finds the first TransServices entry whose srcLang and dstlang equal the current source
        /// and target IDs, e.g. source "english" with target "chinese" picks that pair's
        /// description. If no entry matches, LanguageDesc becomes null and null is still sent to
        /// the subtitle command. The early returns leave the previous description untouched.
        /// </summary>
        private void LanguageDesConfig()
        {
            if (SpeechServiceManager.Instance.LanguageCapabilityInfo == null
              || SpeechServiceManager.Instance.LanguageCapabilityInfo.TransServices == null)
            {
                return;
            }
            if (_currentSourceLanguage == null || _currentTargetLanguage == null)
            {
                return;
            }
            var equelItem = SpeechServiceManager.Instance.LanguageCapabilityInfo.TransServices.Where(serviceItem => serviceItem.srcLang == _currentSourceLanguage.ID && serviceItem.dstlang == _currentTargetLanguage.ID).FirstOrDefault();
            LanguageDesc = equelItem?.description;
            ViewModelManager.Instance.SubtitleViewModelInstance.ChageLanguageDescCommand.Execute(LanguageDesc);
        }

        public void Initial()
        {
            SetSupportedLanguageList();
        }
        /// <summary>
        /// After the first null check, the work is queued with BeginInvoke, so this method returns
        /// before the lists change. The collections are replaced on the UI thread, where their
        /// bindings live.
        /// </summary>
        public void SetSupportedLanguageList()
        {
            if (SpeechServiceManager.Instance.LanguageCapabilityInfo == null)
            {
                return;
            }

            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>         
            {
                try
                {
                    // Checked again because capability info may change between queueing and
                    // running.
                    if (SpeechServiceManager.Instance.LanguageCapabilityInfo != null)
                    {
                        // The new collections hold the same item objects as the capability lists,
                        // so the renaming below also changes those shared items.
                        SupportedSourceLanguages = new ObservableCollection<LanguagesConfigItem>(SpeechServiceManager.Instance.LanguageCapabilityInfo.FromLanguages);
                        SupportedTargetLanguages =
                            new ObservableCollection<LanguagesConfigItem>(SpeechServiceManager.Instance.LanguageCapabilityInfo.ToLanguages);

                        foreach (LanguagesConfigItem item in _supportedSourceLanguages)
                        {
                            // Name and NativeName both get the localized name; an unrecognized ID
                            // leaves both empty.
                            item.Name = LanguageParser(item.ID);
                            item.NativeName = item.Name;
                        }

                        foreach (var item in _supportedTargetLanguages)
                        {
                            item.Name = LanguageParser(item.ID);
                            item.NativeName = item.Name;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged at Info level only, and selection still runs afterwards
                    // with whatever lists were assigned.
                    Logger.Instance.Info("TranslateConfigLocal.cs", "Initial", "TranslationFromLanguages Failed for {0}", e.Message);
                }

                SelectLanguagePreferences();
            }));            
        }

        /// <summary>
        /// Maps a service language ID to a localized display name. Two IDs are plain words
        /// ("chinese", "english") and the rest are culture codes. Blank or unknown IDs return an
        /// empty string.
        /// </summary>
        private string LanguageParser(string languageId)
        {
            Logger.Instance.Debug("TranslateConfigLocal.cs", "LanguageParser", "Language id: " + languageId);
            if (string.IsNullOrWhiteSpace(languageId))
            {
                return string.Empty;
            }
            string languageName = string.Empty;
            switch (languageId)
            {
                case "chinese":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_Chinese;
                    break;
                case "english":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_English;
                    break;
                case "ja-JP":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_Japanese;
                    break;
                case "de-DE":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_German;
                    break;
                case "es-ES":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_Spanish;
                    break;
                case "it-IT":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_Italian;
                    break;
                case "fr-FR":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_French;
                    break;
                case "ar-EG":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_Arabic;
                    break;
                case "hi-IN":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_Hindi;
                    break;
                case "pt-PT":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_Portuguese;
                    break;
                case "ru-RU":
                    languageName = Localization.PresenterDisplay.OOBE.StringResources.Language_Russian;
                    break;
            }
            return languageName;
        }

        /// <summary>
        /// Chooses the source as the last saved ID, else "english", else the first entry. It
        /// chooses the target as the last saved ID, else the mapped UI culture, else the first
        /// entry. Every assignment goes through a setter, so it is persisted again and recomputes
        /// the description.
        /// </summary>
        private void SelectLanguagePreferences()
        {
            try
            {
                // Set last select language to the correct control
                var lastFromLanguage = WindowStateManager.Instance.TranslatorFromLanguage;
                if (_supportedSourceLanguages != null)
                {
                    foreach (LanguagesConfigItem sourceItem in _supportedSourceLanguages)
                    {
                        if (sourceItem.ID == lastFromLanguage)
                        {
                            CurrentSourceLanguage = sourceItem;
                            break;
                        }
                    }
                }

                if (_currentSourceLanguage == null || string.IsNullOrWhiteSpace(_currentSourceLanguage.ID))
                {
                    // Single throws if "english" appears more than once; the outer catch then logs
                    // the error and skips the rest of the selection.
                    if (_supportedSourceLanguages.Any(p => p.ID.Equals("english")))
                    {
                        CurrentSourceLanguage = _supportedSourceLanguages.Single(p => p.ID.Equals("english"));
                    }
                    else
                    {
                        // On an empty list this yields null; the setter stores null without
                        // persisting anything.
                        CurrentSourceLanguage = _supportedSourceLanguages.FirstOrDefault();
                    }

                }

                string lastToLanguage = WindowStateManager.Instance.TranslatorToLanguage;
                // Only zh-CN and en-US are renamed to match the word-style IDs; any other culture
                // name is compared as-is, so "ja-JP" can match directly while "zh-TW" matches
                // nothing.
                string ui_locale = CultureInfoManager.CurrentUICulture.Name;
                if ("zh-CN".Equals(ui_locale))
                {
                    ui_locale = "chinese";
                }
                else if ("en-US".Equals(ui_locale))
                {
                    ui_locale = "english";
                }

                if (_supportedTargetLanguages != null)
                {
                    foreach (LanguagesConfigItem targetItem in _supportedTargetLanguages)
                    {
                        if (targetItem.ID == lastToLanguage)
                        {
                            CurrentTargetLanguage = targetItem;
                            break;
                        }
                    }

                    if (_currentTargetLanguage == null || string.IsNullOrWhiteSpace(_currentTargetLanguage.ID))
                    {
                        foreach (LanguagesConfigItem targetItem in _supportedTargetLanguages)
                        {
                            if (targetItem.ID == ui_locale)
                            {
                                CurrentTargetLanguage = targetItem;
                                break;
                            }
                        }
                    }
                }

                // Runs even when the target list is null. In that case FirstOrDefault throws, and
                // the catch below handles the exception.
                if (_currentTargetLanguage == null || string.IsNullOrWhiteSpace(_currentTargetLanguage.ID))
                {
                    CurrentTargetLanguage = _supportedTargetLanguages.FirstOrDefault();
                }

                // Setting the source earlier computed the description against the old target, so
                // it is recomputed once both selections are final.
                LanguageDesConfig();
            }
            catch (Exception exception)
            {
                Logger.Instance.Info("TranslateConfigLocal.cs", "Initial", "Failed for {0}", exception.Message);
            }
        }

        /// <summary>
        /// Assigns through the properties, so both values are written straight back to
        /// WindowStateManager. A "Mic" value is normalized to Both.
        /// </summary>
        private void LoadTranslatorSettings()
        {
            Logger.Instance.Info("TranslateConfigLocal.cs", "LoadVoiceInputType", "Begin");
            var inputType = WindowStateManager.Instance.InputSourceType;
            switch (inputType)
            {
                case "Speaker":
                    TranslatorVoiceInputType = VoiceSourceType.Speaker;
                    break;
                case "Mic":
                case "Both":
                default:
                    TranslatorVoiceInputType = VoiceSourceType.Both;
                    break;
            }

            // Reading and re-assigning the saved size passes it through the setter, which persists
            // it unchanged.
            ContentFontSize = WindowStateManager.Instance.TranslatorFontSize;
            Logger.Instance.Info("TranslateConfigLocal.cs", "LoadVoiceInputType", "End and VoiceInputType is {0}", TranslatorVoiceInputType);
        }
    }

}
