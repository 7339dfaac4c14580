/*
 * Holds the subtitle source and target language choices, and the lists they are picked from, and
 * raises PropertyChanged on each change so bound UI updates. Initial fills both lists from the
 * speech service's language capability info and gives each item a localized name. It then restores
 * the saved choices from WindowStateManager, falling back to English, the UI culture or the first
 * item. Setting either current language writes its ID back to WindowStateManager, looks up the
 * matching translation service description and pushes it to the subtitle view model's command.
 * Capability info must be loaded in SpeechServiceManager before Initial runs, or both lists stay
 * empty.
 */
using Evritra.Voice.VoiceSpeechService;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay.OOBE;

namespace Evritra.Voice.VoiceViewModel.ViewModel.Subtitle
{
    using Common = Evritra.Voice.Common;
    /// <summary>
    /// this class is used to store the setting
    /// </summary>
    public class SubtitleConfigLocal : INotifyPropertyChanged
    {
        #region private members
        /// <summary>
        /// Both current languages start as empty items rather than null, so
        /// SelectLanguagePreferences treats a blank ID, not only null, as "nothing chosen yet".
        /// </summary>
        private Common.LanguagesConfigItem _currentSourceLanguage = new Common.LanguagesConfigItem();
        private Common.LanguagesConfigItem _currentTargetLanguage = new Common.LanguagesConfigItem();
        private ObservableCollection<Common.LanguagesConfigItem> _supportedSourceLanguages = new ObservableCollection<Common.LanguagesConfigItem>();
        private ObservableCollection<Common.LanguagesConfigItem> _supportedTargetLanguages = new ObservableCollection<Common.LanguagesConfigItem>();
        private string _languageDesc;
        private string ClassName = "SubtitleConfigLocal";
        #endregion
        #region public members

        /// <summary>
        /// after config the setting changed ,notify the ui layer changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region private methods
        /// <summary>
        /// after configure change notify the ui layer changed
        /// </summary>
        /// <param name="propertyName">the name of the property which has changed</param>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region public properties
        [DataMember]
        public Common.LanguagesConfigItem CurrentSourceLanguage
        {
            get { return _currentSourceLanguage; }
            set
            {
                // The field is stored before LanguageDesConfig runs because that method reads the
                // fields, not the value. A null value is still stored, but it is not written to
                // window state and makes LanguageDesConfig return early.
                _currentSourceLanguage = value;
                if (value != null)
                {
                    // SelectLanguagePreferences reads this saved ID back through
                    // SubtitleFromLanguage to restore the choice.
                    WindowStateManager.Instance.SubtitleFromLanguage = value.ID;
                }
                LanguageDesConfig();
                OnPropertyChanged("CurrentSourceLanguage");
            }
        }

        [DataMember]
        public Common.LanguagesConfigItem CurrentTargetLanguage
        {
            get { return _currentTargetLanguage; }
            set
            {
                _currentTargetLanguage = value;

                if (value != null)
                {
                    // SelectLanguagePreferences reads this saved ID back through
                    // SubtitleToLanguage, before it tries the UI culture fallback.
                    WindowStateManager.Instance.SubtitleToLanguage = value.ID;
                }
                LanguageDesConfig();
                OnPropertyChanged("CurrentTargetLanguage");
            }
        }


        [DataMember]
        public ObservableCollection<Common.LanguagesConfigItem> SupportedSourceLanguages
        {
            get
            {
                return _supportedSourceLanguages;
            }
            set
            {
                // The whole collection is swapped, not merged, so the notification lets bindings
                // pick up the new instance; SetSupportedLanguageList assigns through this setter
                // for that reason.
                _supportedSourceLanguages = value;
                OnPropertyChanged("SupportedSourceLanguages");
            }
        }

        [DataMember]
        public ObservableCollection<Common.LanguagesConfigItem> SupportedTargetLanguages
        {
            get
            {
                return _supportedTargetLanguages;
            }
            set
            {
                _supportedTargetLanguages = value;
                OnPropertyChanged("SupportedTargetLanguages");
            }
        }

        [DataMember]
        public string LanguageDesc
        {
            get { return _languageDesc; }
            set
            {
                _languageDesc = value;
                OnPropertyChanged("LanguageDesc");
            }
        }
        /// <summary>
        /// Recomputes LanguageDesc from the translation service entry for the current pair. For
        /// example, source "english" and target "chinese" pick the first TransServices item whose
        /// srcLang is "english" and dstlang is "chinese". With no match, the description becomes
        /// null and that null is still sent to the command.
        /// </summary>
        private void LanguageDesConfig()
        {
            // When the capability info or its service list is absent, LanguageDesc keeps its
            // previous value and the command is not executed.
            if (SpeechServiceManager.Instance.LanguageCapabilityInfo == null || SpeechServiceManager.Instance.LanguageCapabilityInfo.TransServices == null)
            {
                return;
            }
            if (_currentSourceLanguage == null || _currentTargetLanguage == null)
            {
                return;
            }
            // If several services share the same pair, FirstOrDefault keeps the first one.
            TranscribeServItem transInfo = SpeechServiceManager.Instance.LanguageCapabilityInfo.TransServices.Where(serviceItem => (serviceItem.srcLang == _currentSourceLanguage.ID) && (serviceItem.dstlang == _currentTargetLanguage.ID)).FirstOrDefault();
            LanguageDesc = transInfo?.description;
            // SubtitleViewModelInstance must already exist here, because this runs on every change
            // to either current language.
            ViewModelManager.Instance.SubtitleViewModelInstance.ChageLanguageDescCommand.Execute(LanguageDesc);
        }
        #endregion

        #region public method

        /// <summary>
        /// Entry point for filling the lists and selecting the defaults.
        /// </summary>
        public void Initial()
        {
            SetSupportedLanguageList();
        }

        public void SetSupportedLanguageList()
        {
            // Without capability info, the lists are left as they are and no defaults are
            // selected.
            if (SpeechServiceManager.Instance.LanguageCapabilityInfo == null)
            {
                return;
            }

            try
            {
                Logger.Instance.Info(ClassName, "SetSupportedLanguageList", "begin");
                //set the supported languages
                if (SpeechServiceManager.Instance.LanguageCapabilityInfo != null)
                {
                    // The new collections hold the same item objects as FromLanguages and
                    // ToLanguages, so the renaming below also changes those source items. A null
                    // sequence makes the constructor throw, and that exception is caught below.
                    SupportedSourceLanguages = new ObservableCollection<Common.LanguagesConfigItem>(SpeechServiceManager.Instance.LanguageCapabilityInfo.FromLanguages);
                    SupportedTargetLanguages = new ObservableCollection<Common.LanguagesConfigItem>(SpeechServiceManager.Instance.LanguageCapabilityInfo.ToLanguages);
                    foreach (Common.LanguagesConfigItem item in _supportedSourceLanguages)
                    {
                        // Name and NativeName both get the localized display string; an
                        // unrecognised ID gets an empty string.
                        item.Name = LanguageParser(item.ID); 
                        item.NativeName = item.Name;
                    }
                    foreach (Common.LanguagesConfigItem item in _supportedTargetLanguages)
                    {
                        item.Name = LanguageParser(item.ID);
                        item.NativeName = item.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged, under the method name "Initial". Default selection
                // below still runs on whatever lists were set.
                Logger.Instance.Info(ClassName, "Initial", "TranslationFromLanguages Failed for {0}", ex.Message);
            }

            //select default languages
            SelectLanguagePreferences();
            Logger.Instance.Info(ClassName, "SetSupportedLanguageList", "end");
        }

        private string LanguageParser(string languageId)
        {
            Logger.Instance.Debug("SubtitleConfigLocal.cs", "LanguageParser", "Language id: " + languageId);
            if (string.IsNullOrWhiteSpace(languageId))
            {
                return string.Empty;
            }
            string returnValue = string.Empty;
            // The IDs mix plain words ("chinese", "english") and culture codes; any other ID falls
            // through and returns an empty string.
            switch (languageId)
            {
                case "chinese":
                    returnValue = StringResources.Language_Chinese;
                    break;
                case "english":
                    returnValue = StringResources.Language_English;
                    break;
                case "ja-JP":
                    returnValue = StringResources.Language_Japanese;
                    break;
                case "de-DE":
                    returnValue = StringResources.Language_German;
                    break;
                case "es-ES":
                    returnValue = StringResources.Language_Spanish;
                    break;
                case "it-IT":
                    returnValue = StringResources.Language_Italian;
                    break;
                case "fr-FR":
                    returnValue = StringResources.Language_French;
                    break;
                case "ar-EG":
                    returnValue = StringResources.Language_Arabic;
                    break;
                case "hi-IN":
                    returnValue = StringResources.Language_Hindi;
                    break;
                case "pt-PT":
                    returnValue = StringResources.Language_Portuguese;
                    break;
                case "ru-RU":
                    returnValue = StringResources.Language_Russian;
                    break;
            }
            return returnValue;
        }

        private void SelectLanguagePreferences()
        {
            try
            {
                string fromLanguage = WindowStateManager.Instance.SubtitleFromLanguage;
                if (SupportedSourceLanguages != null)
                {
                    foreach (var item in SupportedSourceLanguages)
                    {
                        if (item.ID == fromLanguage)
                        {
                            // Assigning through the property saves the ID and refreshes the
                            // description on every selection, not just the final one.
                            CurrentSourceLanguage = item;
                            break;
                        }
                    }
                }
                
                // Falls back to English if the list has it, otherwise to the first item, or to
                // null for an empty list. A duplicate "english" entry makes Single throw, and an
                // item with a null ID makes Equals throw; the catch below logs either case.
                if (CurrentSourceLanguage == null || String.IsNullOrWhiteSpace(CurrentSourceLanguage.ID))
                {
                    if (_supportedSourceLanguages.Any(p => p.ID.Equals("english")))
                    {
                        CurrentSourceLanguage = _supportedSourceLanguages.Single(p => p.ID.Equals("english"));
                    }
                    else
                    {
                        CurrentSourceLanguage = _supportedSourceLanguages.FirstOrDefault();
                    }
                }

                string toLanguage = WindowStateManager.Instance.SubtitleToLanguage;
                // Only zh-CN and en-US are mapped to the plain-word IDs used in the lists. Other
                // cultures keep their culture name, so "ja-JP" can match an item ID directly.
                string currentLanguage = CultureInfoManager.CurrentUICulture.Name;
                if ("zh-CN".Equals(currentLanguage))
                {
                    currentLanguage = "chinese";
                }
                else if ("en-US".Equals(currentLanguage))
                {
                    currentLanguage = "english";
                }
                if (SupportedTargetLanguages != null)
                {
                    foreach (var item in SupportedTargetLanguages)
                    {
                        if (item.ID == toLanguage)
                        {
                            CurrentTargetLanguage = item;
                            break;
                        }
                    }
                    // The target order is the saved ID first, then the UI culture.
                    if (CurrentTargetLanguage == null || String.IsNullOrWhiteSpace(CurrentTargetLanguage.ID))
                    {
                        foreach (var item in SupportedTargetLanguages)
                        {                               
                            if (item.ID == currentLanguage)
                            {
                                CurrentTargetLanguage = item;
                                break;
                            }
                        }
                    }
               }

                if (CurrentTargetLanguage == null || String.IsNullOrWhiteSpace(CurrentTargetLanguage.ID))
                {
                    // This is the last fallback, used even when SupportedTargetLanguages is null,
                    // in which case FirstOrDefault throws into the catch. An empty list yields
                    // null, which is stored without being saved to window state.
                    CurrentTargetLanguage = SupportedTargetLanguages.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so any selections made before the failure
                // remain in place.
                Logger.Instance.Info(ClassName, "SelectLanguagePreferences", "Failed for {0}", ex.Message);
            } 
        }
        #endregion
    }
}
