/*
 * Collects the string constants that name the sections and item keys of an INI settings file,
 * together with the folder and file name where that file sits under the machine-wide common
 * application data folder.
 */
using System;

namespace Evritra.Voice.Common.LUDP
{
    public class QUATAVIKLudpConfig
    {
        #region section setting
        /// <summary>
        /// Each item key below starts with its section name, for example
        /// Translator_Display_FirstTime belongs to Translator.
        /// </summary>
        public const string TranslatorSection = "Translator";
        public const string SubtitleSection = "Subtitle";
        public const string VoiceToTextSection = "VoiceToText";
        public const string VoiceServiceSection = "VoiceService";
        public const string SettingSection = "Setting";
        public const string InsufficientPopupSection = "InsufficientPopup";
        public const string AgreementPopupSection = "AgreementPopup";
        public const string CloseConfirmPopupSection = "CloseConfirmPopup";

        /// <summary>
        /// The three popup sections, Quit and WinEvent have no item keys declared here.
        /// </summary>
        public const string QuitSection = "Quit";
        public const string WinEventSection = "WinEvent";
        #endregion
        #region item setting
        /// <summary>
        /// These are static fields, not constants, so they can be reassigned at run time. With
        /// CommonApplicationData at C:\ProgramData this gives C:\ProgramData\Evritra\QUATAVIK with
        /// no trailing backslash, so joining it to the file name needs a separator.
        /// </summary>
        public static string LocalLudpConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Evritra\\QUATAVIK";
        public static string LocalLudpConfigFileName = "QUATAVIKLudpConfig.ini";        

        public const string Translator_Display_FirstTime = "Translator_Display_FirstTime";
        public const string Translator_TranslationStartClick_FirstTime = "Translator_TranslationStartClick_FirstTime";
        public const string Subtitle_Display_FirstTime = "Subtitle_Display_FirstTime";
        public const string Subtitle_TranslationStartClick_FirstTime = "Subtitle_TranslationStartClick_FirstTime";

        public const string VoiceToText_Display_FirstTime = "VoiceToText_Display_FirstTime";
        public const string VoiceToText_VoiceStartClick_FirstTime = "VoiceToText_VoiceStartClick_FirstTime";

        public const string VoiceService_Trigger_FirstTime = "VoiceService_Trigger_FirstTime";
        public const string VoiceService_Display_FirstTime = "VoiceService_Display_FirstTime";
        public const string VoiceService_VoiceStartClick_FirstTime = "VoiceService_VoiceStartClick_FirstTime";
        public const string VoiceService_InputTextClick_FirstTime = "VoiceService_InputTextClick_FirstTime";

        public const string Setting_Display_FirstTime = "Setting_Display_FirstTime";
        #endregion
    }
}
