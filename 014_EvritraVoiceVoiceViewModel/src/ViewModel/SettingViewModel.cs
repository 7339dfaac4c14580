using System;
using System.IO;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    /// <summary>
    /// The main client's settings that the view models read. The save paths and the product
    /// language are kept in the client's settings file (section "setting"); the VSI authorisation
    /// comes from the service at run time and starts as unavailable.
    /// </summary>
    public class SettingViewModel : ViewModelBase
    {
        private const string Section = "setting";

        /// <summary>
        /// Where translator transcripts and recordings go when the setting was never written.
        /// </summary>
        public static readonly string DefaultSavePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Evritra", "QUATAVIK");

        public string TranslateSavePath
        {
            get { return Read("Setting_TranslateSavePath", DefaultSavePath); }
            set { ClientConfigManager.Instance.Write(Section, "Setting_TranslateSavePath", value); OnPropertyChanged("TranslateSavePath"); }
        }

        public string SubtitleSavePath
        {
            get { return Read("Setting_SubtitleSavePath", DefaultSavePath); }
            set { ClientConfigManager.Instance.Write(Section, "Setting_SubtitleSavePath", value); OnPropertyChanged("SubtitleSavePath"); }
        }

        /// <summary>
        /// The product language the service reported at registration, e.g. "zh-CN" or "en-US".
        /// </summary>
        public string ProductLanguage
        {
            get { return Read("ProductLanguage", CultureInfoManager.CurrentUICulture.Name); }
            set { ClientConfigManager.Instance.Write(Section, "ProductLanguage", value); OnPropertyChanged("ProductLanguage"); }
        }

        private bool _isVsiAvailable;
        public bool IsVsiAvailable
        {
            get { return _isVsiAvailable; }
            set { _isVsiAvailable = value; OnPropertyChanged("IsVsiAvailable"); }
        }

        private static string Read(string key, string defaultValue)
        {
            string value = ClientConfigManager.Instance.Read(Section, key, null);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
