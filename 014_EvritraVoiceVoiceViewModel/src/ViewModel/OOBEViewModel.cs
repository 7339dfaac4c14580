/*
 * Drives the region and language choice of the first-run setup screen. Setting CurrentArea
 * cascades: it sets IsChecked, rebuilds Langs for that area and sets IsCN. The Langs setter then
 * keeps CurrentLang on the same language code if the new list has it, or falls back to the list's
 * first entry. The constructor loads a region list holding only cn, which through that cascade
 * leaves Langs holding only zh-CN and selects it. LoadData offers cn and na and restores a saved
 * endpoint and language from the LVA configuration, falling back to the UI culture.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay.OOBE;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public class OOBEViewModel : VoiceViewModelBase
    {
        /// <summary>
        ///  Region Begin
        /// </summary>
        private List<Tuple<string, string>> _areas;

        /// <summary>
        /// Item1 is the region code that the lookups below match on, and Item2 is the localized
        /// name.
        /// </summary>
        public List<Tuple<string, string>> Areas
        {
            get { return _areas; }
            set { _areas = value; OnPropertyChanged("Areas"); }
        }

        /// <summary>
        /// Region End
        /// </summary>
        #region Language Begin

        private List<Tuple<string, string>> _langs;

        public List<Tuple<string, string>> Langs
        {
            get { return _langs; }
            // Assigning Langs picks CurrentLang again before notifying, so bindings see a list and
            // a selection that agree.
            set { _langs = value; UpdateCurrentLangWhenLangsChange(); OnPropertyChanged("Langs"); }
        }

        private Tuple<string, string> _currentArea;

        public Tuple<string, string> CurrentArea
        {
            get { return _currentArea; }
            set
            {
                _currentArea= value;
                // IsChecked is false only for the eu code; cn, na and a null area all set it true.
                if ("eu".Equals(value?.Item1))
                {
                    IsChecked = false;
                }
                else
                {
                    IsChecked = true;
                }
                // Langs is rebuilt after the field is stored because the rebuild reads
                // CurrentArea.
                UpdataLangsWhenCurrenAreaChange();
                OnPropertyChanged("CurrentArea");
            }
        }

        private Tuple<string, string> _currentLang;

        public Tuple<string, string> CurrentLang
        {
            get { return _currentLang; }
            set { _currentLang = value; OnPropertyChanged("CurrentLang"); }
        }

        public bool VoiceEnable { get; set; }

        private bool _isChecked;
        

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        private bool _isCN;

        public bool IsCN
        {
            get { return _isCN; }
            set { _isCN = value;OnPropertyChanged("IsCN"); }
        }

        #endregion Language End


        public OOBEViewModel()
        {
            //Regoin Data Loading
            LoadDataPRC();
        }

        private void LoadDataPRC()
        {
            Areas = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>("cn",StringResources.OOBE_Area_CN),
            };
            // Selecting the only area rebuilds Langs to zh-CN alone and already selects it, so the
            // next line selects the same entry again.
            CurrentArea = Areas.FirstOrDefault();
            CurrentLang = Langs?.FirstOrDefault();
        }
        private void LoadData()
        {
            Areas = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>("cn",StringResources.OOBE_Area_CN),
                new Tuple<string, string>("na",StringResources.OOBE_Area_NA)
            };
            String sEndpoint = NativeWrapper.ClientReadProfileFromLVAconf("setting", "EndPoint", null);
            String sLang = NativeWrapper.ClientReadProfileFromLVAconf("setting", "Language", null);
            bool isLoaded = false;
            // Both saved values must be non-empty. The area is applied before the language lookup
            // so Langs already holds that area's languages. Example: saved na and fr-FR finds
            // both; saved cn and en-US fails the language lookup and falls through to the culture
            // path below.
            if (!String.IsNullOrEmpty(sEndpoint) && !String.IsNullOrEmpty(sLang))
            {
                var AreaItem = Areas?.FirstOrDefault(s => !String.IsNullOrEmpty(s?.Item1) && s.Item1.Equals(sEndpoint, StringComparison.OrdinalIgnoreCase));
                if (AreaItem != null)
                {
                    this.CurrentArea = AreaItem;
                    var LangItem = Langs?.FirstOrDefault(s => !String.IsNullOrEmpty(s?.Item1) && s.Item1.Equals(sLang, StringComparison.OrdinalIgnoreCase));
                    if (LangItem != null)
                    {
                        this.CurrentLang = LangItem;
                        // Setting the area again rebuilds Langs, and the Langs setter keeps the
                        // chosen language because the rebuilt list holds the same code.
                        this.CurrentArea = AreaItem;
                        isLoaded = true;
                    }
                }
            }
            if (!isLoaded)
            {
                string uiLang = CultureInfo.CurrentUICulture.ToString();
                string endpoint = "";
                // The zh-CN culture maps to cn and any other culture to na. Example: de-DE gives
                // na and selects de-DE, while en-GB gives na, finds no exact code and falls back
                // to the first entry, zh-CN.
                if (uiLang.Equals("zh-CN", StringComparison.OrdinalIgnoreCase))
                {
                    endpoint = "cn";
                }
                else
                {
                    endpoint = "na";
                }
                var AreaItem = Areas?.FirstOrDefault(s => !String.IsNullOrEmpty(s?.Item1) && s.Item1.Equals(endpoint, StringComparison.OrdinalIgnoreCase));
                if (AreaItem != null)
                {
                    this.CurrentArea = AreaItem;
                }
                else
                {
                    this.CurrentArea = Areas?.FirstOrDefault();
                }

                var LangItem = Langs?.FirstOrDefault(s => !String.IsNullOrEmpty(s?.Item1) && s.Item1.Equals(uiLang, StringComparison.OrdinalIgnoreCase));
                if (LangItem != null)
                {
                    this.CurrentLang = LangItem;
                }
                else
                {
                    this.CurrentLang = Langs?.FirstOrDefault();
                }
            }
        }
        private void UpdataLangsWhenCurrenAreaChange()
        {
            // Area codes other than cn and na leave Langs and IsCN as they were. The na list
            // starts with zh-CN, which every fallback to the first entry selects there.
            if (CurrentArea.Item1.Equals("cn", StringComparison.OrdinalIgnoreCase))
            {
                Langs = new List<Tuple<string, string>>()
                {
                    new Tuple<string, string>("zh-CN",StringResources.Language_Chinese),
                };

                IsCN = true;
            }
            else if (CurrentArea.Item1.Equals("na", StringComparison.OrdinalIgnoreCase))
            {
                Langs = new List<Tuple<string, string>>()
                {
                    new Tuple<string, string>("zh-CN",StringResources.Language_Chinese),
                    new Tuple<string, string>("en-US",StringResources.Language_English),
                    new Tuple<string, string>("de-DE",StringResources.Language_German),
                    new Tuple<string, string>("es-MX",StringResources.Language_Spanish),
                    new Tuple<string, string>("fr-FR",StringResources.Language_French),
                    new Tuple<string, string>("it-IT",StringResources.Language_Italian),
                    new Tuple<string, string>("ja-JP",StringResources.Language_Japanese),
                    new Tuple<string, string>("pt-PT",StringResources.Language_Portuguese)
                };

                IsCN = false;
            }
        }

        private void UpdateCurrentLangWhenLangsChange()
        {
            // Compares codes ignoring case. A null CurrentLang, or a code missing from the new
            // list, selects the first entry, and a null Langs leaves CurrentLang null.
            var LangItem = Langs?.FirstOrDefault(s => !String.IsNullOrEmpty(s?.Item1) && s.Item1.Equals(this.CurrentLang?.Item1, StringComparison.OrdinalIgnoreCase));
            if (LangItem != null)
            {
                this.CurrentLang = LangItem;
            }
            else
            {
                this.CurrentLang = Langs?.FirstOrDefault();
            }
        }

    }
}
