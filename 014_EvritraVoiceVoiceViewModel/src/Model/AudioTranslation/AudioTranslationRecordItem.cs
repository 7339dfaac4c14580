/*
 * Plain record of a name, path, date, TimeSpan and double for one entry; setters do no validation
 * and raise no change notifications.
 */
using System;

namespace Evritra.Voice.VoiceViewModel.Model.AudioTranslation
{
    public class AudioTranslationRecordItem
    {
        public string Name
        {
            get; set;
        }

        public TimeSpan TranslationTime
        {
            get; set;
        }

        public double Process
        {
            get; set;
        }

        /// <summary>
        /// DateTimeOffset keeps the UTC offset along with the moment.
        /// </summary>
        public DateTimeOffset Date
        {
            get; set;
        }

        public string Path
        {
            get; set;
        }
    }
}
