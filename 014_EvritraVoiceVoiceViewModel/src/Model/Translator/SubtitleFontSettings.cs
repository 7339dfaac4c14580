/*
 * Subtitle font size and color settings that persist on every set. Each setter stores the value,
 * writes it as a string into the "setting" section through ClientConfigManager.Instance, and then
 * raises PropertyChanged. Both properties are DataMembers, so DataContract deserialization calls
 * these setters and writes to config too.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceViewModel.Model.Translator
{
    [DataContract]
    public class SubtitleFontSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Defaults to 40 for constructed instances. DataContract deserialization skips field
        /// initializers, so a payload without this member leaves it at 0.
        /// </summary>
        private double _subtitle_FontSize = 40;
        [DataMember]
        public double Subtitle_FontSize
        {
            get { return _subtitle_FontSize; }
            set
            {
                _subtitle_FontSize = value;
                // Written even when the value is unchanged. double.ToString uses the current
                // culture, so 40.5 may be stored as "40,5" under some cultures.
                ClientConfigManager.Instance.Write("setting", "Subtitle_FontSize", value.ToString());
                OnPropertyChanged("Subtitle_FontSize");
            }
        }

        private E_SubtileFontColor _subtitle_FontColor = E_SubtileFontColor.BlueSky;
        [DataMember]
        public E_SubtileFontColor Subtitle_FontColor
        {
            get { return _subtitle_FontColor; }
            set
            {
                _subtitle_FontColor = value;
                // Enum ToString stores the member name, for example "BlueSky", not its number.
                ClientConfigManager.Instance.Write("setting", "Subtitle_FontColor", value.ToString());
                OnPropertyChanged("Subtitle_FontColor");
            }
        }
    }
}
