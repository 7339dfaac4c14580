/*
 * Loads and saves the translator window's position, size, font size, input source, IsStick flag
 * and language choices, plus the voice-input languages. These live in two INI files in a fixed
 * folder under the common application data folder. A single lazily created instance reads both
 * files once in its constructor and keeps defaults for anything missing or unparsable. The
 * subtitle languages come from the client config rather than an INI file. Callers change the
 * public properties and then call SaveTranslatorStateToLocal or SaveVoiceInputWindowStateToLocal,
 * which create the folder and file if needed and write each key through the Win32 profile-string
 * functions.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public class WindowStateManager
    {
        /// <summary>
        /// Guards creation of _instance so two threads can't both construct it.
        /// </summary>
        private static object _sLock = new object();
        private static WindowStateManager _instance;
        // 翻译窗口大小
        public const double TranslatorMinWidth = 1400;
        public const double TranslatorMinHeight = 800;
        public const double TranslatorDefaultWidth = 1495;
        public const double TranslatorDefaultHeight = 800;
        /// <summary>
        /// Set once in the constructor; both file names are combined with it on every read and
        /// write.
        /// </summary>
        private string LocalConfigFilePath = "";
        private string LocalConfigFileName = "TranslatorWindowState.ini";
        private string LocalVoiceInputConfigFileName = "VoiceInputWindowState.ini";
        const string TranslatorSection = "Translator";
        const string VoiceInputSection = "VoiceInput";
        private const string _normalLeftKey = "NormalLeft";
        private const string _normalTopKey = "NormalTop";
        private const string size_Width = "Width";
        private const string size_Height = "Height";
        private const string InputSourceKey = "VoiceInputType";
        private const string FromLanguageKey = "FromLanguage";
        private const string ToLanguageKey = "ToLanguage";
        private const string IsTranslateStickingKey = "IsSticking";
        private const string TranslatorFontSizeKey = "FontSize";

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops a thread that waited on the lock from creating a second instance.
        /// </summary>
        public static WindowStateManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new WindowStateManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// With a null value the Win32 call deletes the key instead of writing it, so a null
        /// language property removes its entry from the file.
        /// </summary>
        [DllImport("kernel32")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern long WritePrivateProfileString(string section, string key,
                                                                string val, string filePath);

        /// <summary>
        /// Copies the value into retVal, truncated to fit the size passed; a missing key or file
        /// yields the given default instead.
        /// </summary>
        [DllImport("kernel32")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal,
                                                            int size, string filePath);

        /// <summary>
        /// Fills the buffer with key=value strings, each ending in a zero byte, with an extra zero
        /// after the last one.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern int GetPrivateProfileSection(string lpAppName,
                                                            byte[] lpReturnedString,
                                                            //the character array that receives the returned strings
                                                            int nSize,
                                                            //the size of the return array
                                                            string lpFileName);
                                                                  //initialization file name



        public double PositionLeft { get; set; }

        /// <summary>
        /// Position and size are loaded once at construction and written back only by
        /// SaveTranslatorStateToLocal; setting them does not touch the file.
        /// </summary>
        public double PositionTop { get; set; }

        /// <summary>
        /// Width and height are each 0 when the file or key is missing or not a number, so a 0 by 0
        /// size can mean nothing usable was saved.
        /// </summary>
        public Size WindowSize { get; set; }

        /// <summary>
        /// 当前的语音输入类型（语音输入或者语音转文字）
        /// </summary>
        public string InputSourceType { get; set; }

        /// <summary>
        /// 是否在输入的时候禁止toggle托扫盘
        /// </summary>
        public bool IsStick { get; set; }

        /// <summary>
        /// 上一次的翻译窗口源语言
        /// </summary>
        public string TranslatorFromLanguage { get; set; }
        /// <summary>
        /// 上一次的翻译窗口目标语言
        /// </summary>
        public string TranslatorToLanguage { get; set; }
        /// <summary>
        /// 上一次的字幕窗口源语言
        /// </summary>
        public string SubtitleFromLanguage { get; set; }
        /// <summary>
        /// 上一次的字幕窗口目标语言
        /// </summary>
        public string SubtitleToLanguage { get; set; }

        /// <summary>
        /// 上一次的语音输入窗口源语言
        /// </summary>
        public string VoiceInputFromLanguage { get; set; }
        /// <summary>
        /// 上一次的语音输入窗口目标语言
        /// </summary>
        public string VoiceInputToLanguage { get; set; }

        /// <summary>
        /// Starts at 16 in the constructor and is raised to 16 when a smaller or unreadable value
        /// is loaded.
        /// </summary>
        public int TranslatorFontSize { get; set; }



        /// <summary>
        /// INI方式GetPrivateProfileSection 枚举所有段
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <param name="section">节点名</param>
        /// <returns>赋值集合</returns>
        private StringCollection GetINISection(System.String filename, System.String section)
        {
            // Walks the returned bytes and adds each non-empty run when a zero byte ends it, so
            // "a=1", zero, "b=2", zero gives two entries; the empty run at a double zero is
            // skipped. Bytes are cast straight to char, so only single-byte text comes through
            // unchanged.
            StringCollection hcoll = new StringCollection();
            byte[] buffer = new byte[32768];
            int bufLen = 0;
            // The size passed is 32767, one less than the buffer length; a return of 0 leaves the
            // collection empty.
            bufLen = GetPrivateProfileSection(section, buffer, buffer.GetUpperBound(0), filename);
            if (bufLen > 0)
            {
                StringBuilder tmp = new StringBuilder();
                for (int i = 0; i < bufLen; i++)
                {
                    if (buffer[i] != 0x00)
                        tmp.Append((Char)buffer[i]);
                    else if (tmp.Length > 0)
                    {
                        hcoll.Add(tmp.ToString());
                        tmp = new StringBuilder();
                    }
                }
            }
            return hcoll;
        }

        private WindowStateManager()
        {
            // The folder comes from the common application data path, not the user's profile, so
            // every user on the machine shares these files.
            LocalConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\QUATAVIK\Translator";
            var FilePath = Path.Combine(LocalConfigFilePath, LocalConfigFileName);
            // Set before loading so the value holds when the file is missing or loading throws
            // early.
            TranslatorFontSize = 16;
            //先从本地获取窗口状态配置
            this.GetWindowStateFromLocal();
        }
#region local window state functions

        /// <summary>
        /// 从本地文件读取窗口设置
        /// </summary>
        private void GetWindowStateFromLocal()
        {
            try
            {
                // Translator values are read only when this file exists. Otherwise the properties
                // keep their defaults: position 0, size 0 by 0, font 16, and null strings,
                // including InputSourceType.
                var configFile = Path.Combine(LocalConfigFilePath, LocalConfigFileName);
                if (File.Exists(configFile))
                {
                    GetINISection(configFile, "Common");
                    //获取位置
                    double value = 0;
                    string valueStr = this.ContentValue(LocalConfigFileName, TranslatorSection, _normalLeftKey);
                    // A failed TryParse leaves the property untouched, so a missing or garbled key
                    // keeps the earlier value rather than 0.
                    if (double.TryParse(valueStr, out value))
                    {
                        PositionLeft = value;
                    }
                    valueStr = this.ContentValue(LocalConfigFileName, TranslatorSection, _normalTopKey);
                    if (double.TryParse(valueStr, out value))
                    {
                        PositionTop = value;
                    }

                    //获取尺寸
                    valueStr = this.ContentValue(LocalConfigFileName, TranslatorSection, size_Width);
                    double width = 0;
                    if (double.TryParse(valueStr, out value))
                    {
                        width = value;
                    }
                    valueStr = this.ContentValue(LocalConfigFileName, TranslatorSection, size_Height);
                    double height = 0;
                    if (double.TryParse(valueStr, out value))
                    {
                        height = value;
                    }
                    WindowSize = new Size(width, height);
                    //字体放大尺寸
                    valueStr = this.ContentValue(LocalConfigFileName, TranslatorSection, TranslatorFontSizeKey);
                    int fontSize = 16;
                    // A failed TryParse sets fontSize to 0, which the clamp below raises to 16.
                    // Likewise "12" becomes 16 and "20" stays 20.
                    int.TryParse(valueStr, out fontSize);
                    if (fontSize < 16)
                    {
                        fontSize = 16;
                    }
                    TranslatorFontSize = fontSize;
                    //input source
                    valueStr = this.ContentValue(LocalConfigFileName, TranslatorSection, InputSourceKey);
                    // A blank value becomes "Both", so InputSourceType is not blank once this line
                    // runs.
                    var fromVoiceInput = string.IsNullOrWhiteSpace(valueStr.ToString()) ? "Both" : valueStr;
                    InputSourceType = fromVoiceInput;
                    //stick condition
                    valueStr = this.ContentValue(LocalConfigFileName, TranslatorSection, IsTranslateStickingKey);
                    bool isStick = false;
                    // bool.TryParse is case-insensitive; anything other than true or false leaves
                    // isStick false.
                    bool.TryParse(valueStr, out isStick);
                    IsStick = isStick;
                    //language
                    valueStr = this.ContentValue(LocalConfigFileName, TranslatorSection, FromLanguageKey);
                    // Language keys are stored exactly as read, so a missing key gives an empty
                    // string, not null.
                    this.TranslatorFromLanguage = valueStr;
                    valueStr = this.ContentValue(LocalConfigFileName, TranslatorSection, ToLanguageKey);
                    this.TranslatorToLanguage = valueStr;
                }
                //字幕源与目标语言
                SubtitleFromLanguage = Evritra.Voice.Common.ClientConfigManager.Instance.Read("subtitle", "Subtitle_SourceLanguage");
                // Both subtitle languages are read from the shared client config whether or not
                // the INI file exists.
                SubtitleToLanguage = Evritra.Voice.Common.ClientConfigManager.Instance.Read("subtitle", "Subtitle_TargetLanguage");
                //VoiceInput source and target lanuage
                if (File.Exists(Path.Combine(LocalConfigFilePath, LocalVoiceInputConfigFileName)))
                {
                    // The voice-input languages live in their own file and are read only when it
                    // exists; an exception earlier in the method skips this part too.
                    var valueStr = this.ContentValue(LocalVoiceInputConfigFileName, VoiceInputSection, FromLanguageKey);
                    this.VoiceInputFromLanguage = valueStr;
                    valueStr = this.ContentValue(LocalVoiceInputConfigFileName, VoiceInputSection, ToLanguageKey);
                    this.VoiceInputToLanguage = valueStr;
                }
            }
            catch (Exception ex)
            {
                Evritra.Voice.Common.Logger.Instance.Error("WindowStateManager", "GetWindowStateFromLocal", "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// 获取配置文件值
        /// </summary>
        /// <param name="localConfigFileName"></param>
        /// <param name="Section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string ContentValue(string localConfigFileName, string Section, string key)
        {
            // GetPrivateProfileString is given a full path because with a bare file name Windows
            // looks in its own directory.
            var FilePath = Path.Combine(LocalConfigFilePath, localConfigFileName);
            StringBuilder temp = new StringBuilder(1024);
            // A missing key or file gives the empty default, and values longer than 1023
            // characters are cut.
            WindowStateManager.GetPrivateProfileString(Section, key, "", temp, 1024, FilePath);
            return temp.ToString();
        }

        /// <summary>
        /// 保存语音识别窗口状态
        /// </summary>
        public void SaveVoiceInputWindowStateToLocal()
        {
            try
            {
                Evritra.Voice.Common.Logger.Instance.Info("WindowStateManager", "SaveVoiceInputWindowStateToLocal", "Begin");
                var FilePath = Path.Combine(LocalConfigFilePath, LocalVoiceInputConfigFileName);
                // The folder and an empty file are created first; Close releases the handle
                // File.Create returns so it isn't left open.
                if (!System.IO.Directory.Exists(LocalConfigFilePath))
                {
                    System.IO.Directory.CreateDirectory(LocalConfigFilePath);
                }
                if (!File.Exists(FilePath))
                {
                    File.Create(FilePath).Close();
                }
                //language
                WritePrivateProfileString(VoiceInputSection, FromLanguageKey, VoiceInputFromLanguage, FilePath);


                WritePrivateProfileString(VoiceInputSection, ToLanguageKey, VoiceInputToLanguage, FilePath);

            }
            catch
            {
            }
            // Failures in the block above are swallowed without logging, and End is logged either
            // way.
            Evritra.Voice.Common.Logger.Instance.Info("WindowStateManager", "SaveVoiceInputWindowStateToLocal", "End");
        }

         public void SaveTranslatorStateToLocal(bool isMaximized)
         {
             try
             {
                 Evritra.Voice.Common.Logger.Instance.Info("WindowStateManager", "SaveTranslatorStateToLocal", "Begin");
                 var FilePath = Path.Combine(LocalConfigFilePath, LocalConfigFileName);
                 if (!System.IO.Directory.Exists(LocalConfigFilePath))
                 {
                     System.IO.Directory.CreateDirectory(LocalConfigFilePath);
                 }
                 if (!File.Exists(FilePath))
                 {
                     File.Create(FilePath).Close();
                 }
                 // While maximized the position isn't written, so the file keeps the position last
                 // saved in the normal state.
                 if (!isMaximized)
                 {
                     PositionLeft = PositionLeft;
                     WritePrivateProfileString(TranslatorSection, _normalLeftKey, PositionLeft.ToString(), FilePath);

                     PositionTop = PositionTop;
                     WritePrivateProfileString(TranslatorSection, _normalTopKey, PositionTop.ToString(), FilePath);

                 }

                 var size = WindowSize;
                 // Size and the remaining keys are written in every window state. Numbers go out
                 // through ToString in the current culture and are read back with TryParse in that
                 // same culture.
                 WritePrivateProfileString(TranslatorSection, size_Width, WindowSize.Width.ToString(), FilePath);

                 WritePrivateProfileString(TranslatorSection, size_Height, WindowSize.Height.ToString(), FilePath);

                 WritePrivateProfileString(TranslatorSection, InputSourceKey, InputSourceType, FilePath);

                 // bool.ToString writes "True" or "False", which bool.TryParse reads back on load.
                 WritePrivateProfileString(TranslatorSection, IsTranslateStickingKey, IsStick.ToString(), FilePath);
                 //language
                 WritePrivateProfileString(TranslatorSection, FromLanguageKey, TranslatorFromLanguage, FilePath);
                 WritePrivateProfileString(TranslatorSection, ToLanguageKey, TranslatorToLanguage, FilePath);

                 WritePrivateProfileString(TranslatorSection, TranslatorFontSizeKey, TranslatorFontSize.ToString(), FilePath);

             }
             catch (Exception ex)
             {
                 // A failure stops the remaining writes, so keys after the failing one keep their
                 // old values in the file.
                 Evritra.Voice.Common.Logger.Instance.Error("WindowStateManager", "SaveTranslatorStateToLocal", ex.Message);
             }
             Evritra.Voice.Common.Logger.Instance.Info("WindowStateManager", "SaveTranslatorStateToLocal", "End");
         }
 

#endregion
     }
}
