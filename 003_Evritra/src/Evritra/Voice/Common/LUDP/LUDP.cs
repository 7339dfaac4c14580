using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common.LUDP
{
    /// <summary>
    /// struct LUDP_PARAM
    /// </summary>
    public struct ParamPair //定义接电器参数对
    {
        /// <summary>
        /// The struct has no StructLayout attribute, so it gets the default sequential layout; Key
        /// comes before Value in memory.
        /// </summary>
        public IntPtr Key;
        /// <summary>
        /// Both fields are raw native pointers; nothing in this struct owns or frees the memory
        /// they point to.
        /// </summary>
        public IntPtr Value;
    }
    /// <summary>
    /// struct LUDP_CONFIG
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct LUDP_CONFIG
    {
        /// <summary>
        /// ByValTStr with SizeConst 128 inlines a fixed 128-character buffer, and with
        /// CharSet.Unicode that is 256 bytes. Longer strings are truncated, and one slot is taken
        /// by the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string AppToken;// LTSL的AppToken值(Evritra Tracker分配)
        /// <summary>
        /// This is a fixed 128-character inline buffer; its position after AppToken must match the
        /// native struct's field order.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string AppVersionName;// LTSL的 AppVersionName
        /// <summary>
        /// Layout is Sequential with Pack = 1, so this 4-byte field follows the 256 bytes of
        /// AppVersionName directly, with no padding.
        /// </summary>
        public UInt32 AppVersionCode;// LTSL的 AppVersionCode
        /// <summary>
        /// This buffer is 256 characters, which is 512 bytes in Unicode. A cache path of 256
        /// characters or more is truncated when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string CacheDir;// LTSL的缓存目录,注:程序需要在此目录下写文件,需给此目录写权限。
        /// <summary>
        /// A null string marshals as an empty inline buffer, so the struct size stays fixed.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Channel;// 渠道信息,可为空
        /// <summary>
        /// This buffer holds 256 characters. The host, port and credentials must fit together,
        /// terminator included.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string ProxyServer;//使用代理服务器。示域名,端口号和密码时,用半角冒号和@,例如 localhost:8080:username@password
        /// <summary>
        /// A plain bool in a struct marshals as a 4-byte Win32 BOOL by default, not 1 byte. The
        /// native side must expect 4 bytes here, or every later field shifts.
        /// </summary>
        public bool CustomProxy;// 是否强制使用自定义代理服务器。
        /// <summary>
        /// This is a signed 32-bit value, so negative values can be marshalled; the comment above
        /// defines only 0 and values greater than 0.
        /// </summary>
        public Int32 LogLevel;// 错误的Log输出级别; LogLevel, 0: 关闭Log输出, 大于0: 数值越大，Log级别越高。
        /// <summary>
        /// This is an unsigned 32-bit value in MB, and 0 passes through unchanged. With Pack = 1
        /// the total size is 128*2+128*2+4+256*2+128*2+256*2+4+4+4 = 1764 bytes.
        /// </summary>
        public uint CacheMaxSize;// 缓存的Cahce最大Size(MB) 注:请商务与Lenovo Tracker商定后再进行设定。
    };


    /// <summary>
    /// When a delegate of this type is handed to native code as a callback, the managed instance
    /// must be kept referenced for as long as native code may call it, or it can be
    /// garbage-collected.
    /// </summary>
    public delegate void TRACKEVENT_CALLBACK(Int32 errorCode);//UpLoadEvent接口回调函数定义


    /// <summary>
    /// LVA工具库类型
    /// <remarks>Ludp_Toast_Template：Toast界面的标准模板，包括Template1-Template4，后面的数字代表不同的界面.</remarks>
    /// <remarks>Ludp_Toast_Template1：对应于Scenario设计稿的ToastMessage2.</remarks>
    /// <remarks>Ludp_Toast_Template2：对应于Scenario设计稿的ToastMessage3.</remarks>
    /// <remarks>Ludp_Toast_Template3：对应于Scenario设计稿的ToastMessage1.</remarks>
    /// <remarks>Ludp_Toast_Template4：对应于Scenario设计稿的ToastMessage4.</remarks>
    /// </summary>
    public interface ILVALudp
    {
        /// <summary>
        /// Each IsXxxFT flag pairs with the DateTimeOffset property of the same name below.
        /// Together they track whether and when a first-time event happened.
        /// </summary>
        bool IsTranslatorDisplayFT { get; set; }
        bool IsTranslatorTranslationStartClickFT { get; set; }

        bool IsSubtitleDisplayFT { get; set; }
        bool IsSubtitleTranslationStartClickFT { get; set; }

        bool IsVoiceToTextDisplayFT { get; set; }
        bool IsVoiceToTextVoiceStartClickFT { get; set; }

        /// <summary>
        /// The Voice Service has four first-time flags, one each for trigger, display, voice start
        /// and text input.
        /// </summary>
        bool IsVoiceServiceTriggerFT { get; set; }
        bool IsVoiceServiceDisplayFT { get; set; }
        bool IsVoiceServiceVoiceStartClickFT { get; set; }
        bool IsVoiceServiceInputTextClickFT { get; set; }
        /// <summary>
        /// The spelling "Seeting" here differs from the matching SettingDisplayFT below, so code
        /// that pairs the two by name will not find a match.
        /// </summary>
        bool IsSeetingDisplayFT { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the UTC offset, so times recorded in different time zones still
        /// compare correctly.
        /// </summary>
        DateTimeOffset TranslatorDisplayFT { get; set; }
        DateTimeOffset TranslatorTranslationStartClickFT { get; set; }

        DateTimeOffset SubtitleDisplayFT { get; set; }
        DateTimeOffset SubtitleTranslationStartClickFT { get; set; }

        DateTimeOffset VoiceToTextDisplayFT { get; set; }
        DateTimeOffset VoiceToTextVoiceStartClickFT { get; set; }

        /// <summary>
        /// The trigger time is also passed directly to Ludp_VoiceService_Trigger as currentTime.
        /// </summary>
        DateTimeOffset VoiceServiceTriggerFT { get; set; }
        DateTimeOffset VoiceServiceDisplayFT { get; set; }
        DateTimeOffset VoiceServiceVoiceStartClickFT { get; set; }
        DateTimeOffset VoiceServiceInputTextClickFT { get; set; }
        DateTimeOffset SettingDisplayFT { get; set; }
        /// <summary>
        /// Translator:On-Device Translator Tool界面显示
        /// </summary>
        void Ludp_Translator_Display();

        /// <summary>
        /// Translator:On-Device Translator Tool关闭按钮点击
        /// </summary>
        void Ludp_Translator_CloseClick();

        /// <summary>
        /// Translator:Source（Device Language）按钮点击
        /// </summary>
        void Ludp_Translator_SourceLanguageClick();

        /// <summary>
        /// Translator:Destination（Device Language）按钮点击
        /// </summary>
        void Ludp_Translator_DestinationLanguageClick();

        /// <summary>
        /// Translator:Output:选择Subtitle/Phone/Subtitle and Audio按钮点击
        /// <param name="outputStatus">说明当前选中Output项：subtitle/phone/subtitle and phone</param>
        /// </summary>
        void Ludp_Translator_OutputClick(string outputStatus);

        /// <summary>
        /// Translator:关闭mic音频按钮点击
        /// </summary>
        void Ludp_Translator_MicStopClick();

        /// <summary>
        /// Translator:开启mic音频按钮点击
        /// </summary>
        void Ludp_Translator_MicStartClick();

        /// <summary>
        /// Translator:设置置顶按钮点击
        /// </summary>
        void Ludp_Translator_StickOnClick();

        /// <summary>
        /// Translator:取消置顶按钮点击
        /// </summary>
        void Ludp_Translator_StickOffClick();

        /// <summary>
        /// Translator:设置按钮点击
        /// </summary>
        void Ludp_Translator_SettingClick();

        /// <summary>
        /// Translator:要显示的文本话题向右滚动
        /// </summary>
        void Ludp_Translator_ScreenClick();

        /// <summary>
        /// Translator:放大按钮的话题，使文本显示变大，便于阅读
        /// </summary>
        void Ludp_Translator_EnlargeClick();

        /// <summary>
        /// Translator:缩小按钮的话题，使文本显示变小，可以在界面上一屏显示更多的内容
        /// </summary>
        void Ludp_Translator_ReduceClick();

        /// <summary>
        /// Translator:Translation:Start按钮点击
        /// </summary>
        /// <param name="sourceConfigur">It is Device language</param>
        /// <param name="micConfigur">on/off</param>
        /// <param name="outputStatus">Subtitle,Phone,Subtitle and Phone</param>
        void Ludp_Translator_TranslationStartClick(string sourceConfigur, string destinationConfigur, bool micConfigur, string outputStatus);

        /// <summary>
        /// Translator: Translation:Pause按钮点击
        /// </summary>
        /// <param name="span">本次翻译的时间长度</param>
        void Ludp_Translator_TranslationPauseClick(double span);

        /// <summary>
        /// Translator: Translation:Stop按钮点击
        /// </summary>
        /// <param name="span">本次翻译的时间长度</param>
        void Ludp_Translator_TranslationStopClick(double span);

        /// <summary>
        /// Translator:弹出Toast text
        /// <param name="toast">当前弹出Toast的内容</param>
        /// </summary>
        void Ludp_Translator_ToastDisplay(string toast);

        /// <summary>
        /// 保存文本按钮点击
        /// </summary>
        /// <param name="isCheck">当前保存文本按钮的是否黑色滴选中状态</param>
        void Ludp_Translator_SaveText(Nullable<bool> isCheck);

        /// <summary>
        /// 保存音频按钮点击
        /// </summary>
        /// <param name="isCheck">当前保存音频按钮的是否黑色滴选中状态</param>
        void Ludp_Translator_SaveAudio(Nullable<bool> isCheck);

        #region Subtitle win
        /// <summary>
        /// Subtitle:Subtitle界面显示
        /// </summary>
        void Ludp_Subtitle_Display();

        /// <summary>
        /// Subtitle:Subtitle界面关闭按钮点击
        /// </summary>
        void Ludp_Subtitle_CloseClick();

        /// <summary>
        /// Subtitle:Source（Device Language）按钮点击
        /// </summary>
        void Ludp_Subtitle_SourceLanguageClick();

        /// <summary>
        /// Subtitle:Destination（Device Language）按钮点击
        /// </summary>
        void Ludp_Subtitle_DestinationLanguageClick();

        /// <summary>
        /// Subtitle:选择At Top或At Bottom按钮点击
        /// <param name="outputConfigur">当前选中Output项：top or bottom</param>
        /// </summary>
        void Ludp_Subtitle_OutputClick(string outputConfigur);

        /// <summary>
        /// Subtitle:字幕背景颜色点击
        /// </summary>
        void Ludp_Subtitle_ColourClick(string color);

        /// <summary>
        /// Subtitle:放大按钮点击，字体变大
        /// </summary>
        void Ludp_Subtitle_EnlargeClick();

        /// <summary>
        /// Subtitle:字体按钮点击，字体变小
        /// </summary>
        void Ludp_Subtitle_ReduceClick();

        /// <summary>
        /// Subtitle:设置按钮：跳转到设置界面，目前只支持修改字幕固定模式下的保存路径
        /// </summary>
        void Ludp_Subtitle_SettingClick();

        /// <summary>
        /// Subtitle:Subtitle界面中显示的内容向左滚动
        /// </summary>
        void Ludp_Subtitle_ScreenClick();

        /// <summary>
        /// Subtitle:开始翻译按钮点击
        /// </summary>
        /// <param name="sourceConfigur">device langaue</param>
        /// <param name="outputConfigur">at top or at buttom</param>
        void Ludp_Subtitle_TranslationStartClick(string sourceConfigur,string destinationConfigur,string outputConfigur);

        /// <summary>
        /// Subtitle:结束翻译按钮点击
        /// </summary>
        /// <param name="span">翻译持续时常</param>
        void Ludp_Subtitle_TranslationStopClick(double span);

        /// <summary>
        /// Subtitle:弹出Toast text
        /// <param name="toast">当前弹出Toast的内容</param>
        /// </summary>
        void Ludp_Subtitle_ToastDisplay(string toast);

        /// <summary>
        /// 保存文本按钮点击
        /// </summary>
        /// <param name="isCheck">当前保存文本按钮的是否黑色滴选中状态</param>
        void Ludp_Subtitle_SaveText(Nullable<bool> isCheck);

        /// <summary>
        /// 保存音频按钮点击
        /// </summary>
        /// <param name="isCheck">当前保存音频按钮的是否黑色滴选中状态</param>
        void Ludp_Subtitle_SaveAudio(Nullable<bool> isCheck);
        #endregion

        #region Voice To Text win
        /// <summary>
        /// VoiceToText:On-Device Voice-to-Text Tool界面显示
        /// </summary>
        void Ludp_VoiceToText_Display();

        /// <summary>
        /// VoiceToText:关闭按钮点击
        /// </summary>
        void Ludp_VoiceToText_CloseClick();

        /// <summary>
        /// VoiceToText:源头语言框点击
        /// </summary>
        void Ludp_VoiceToText_SourceLanguageClick();

        /// <summary>
        /// VoiceToText:目标语言框点击
        /// </summary>
        void Ludp_VoiceToText_DestinationLanguageClick();

        /// <summary>
        /// VoiceToText:设置按钮点击
        /// </summary>
        void Ludp_VoiceToText_SettingClick();

        /// <summary>
        /// VoiceToText:语音点击开始录音
        /// </summary>
        /// <param name="sourceConfigure">Device</param>
        void Ludp_VoiceToText_VoiceStartClick(string sourceConfigure,string destinationConfigur);

        /// <summary>
        /// VoiceToText:Stop按钮点击
        /// </summary>
        /// <param name="span">持续时长</param>
        void Ludp_VoiceToText_VoiceStopClick(double span);

        /// <summary>
        /// VoiceToText:弹出Toast text
        /// <param name="toast">当前弹出Toast的内容</param>
        /// </summary>
        void Ludp_VoiceToText_ToastDisplay(string toast);
        #endregion

        #region Voice Service win
        /// <summary>
        /// Voice Service:语音助手唤醒
        /// </summary>
        /// <param name="isFirstTime">是否是第一次唤醒</param>
        /// <param name="currentTime">当前时间</param>
        void Ludp_VoiceService_Trigger(bool isFirstTime, DateTimeOffset currentTime,string triggerMode);

        /// <summary>
        /// Voice Service:界面显示
        /// </summary>
        void Ludp_VoiceService_Display();

        /// <summary>
        /// Voice Service:关闭按钮点击
        /// </summary>
        void Ludp_VoiceService_CloseClick(double span);

        /// <summary>
        /// Voice Service:对话框返回，按下麦克图标，进行语音输入
        /// </summary>
        /// <param name="isFirstTime">是否是第一次唤醒</param>
        void Ludp_VoiceService_VoiceStartClick(bool isFirstTime);

        /// <summary>
        /// Voice Service:对话框返回，按下键盘图标，进行文本输入
        /// </summary>
        /// <param name="isFirstTime">是否是第一次唤醒</param>
        void Ludp_VoiceService_InputTextClick(bool isFirstTime);

        /// <summary>
        /// Voice Service:访问设置界面
        /// </summary>
        void Ludp_VoiceService_SettingClick();

        /// <summary>
        /// Voice Service:界面反馈点击
        /// </summary>
        void Ludp_VoiceService_FeedbackClick();

        /// <summary>
        /// Voice Service:点击背景信息访问对应界面或者功能
        /// </summary>
        /// <param name="type">text,image,button</param>
        /// <param name="url">web/action</param>
        void Ludp_VoiceService_BannerClick(string type, string url,string skillInfo);
        #endregion

        #region Setting
        /// <summary>
        /// Setting:进入Setting界面
        /// </summary>
        void Ludp_Setting_Display();

        /// <summary>
        /// Setting:关闭Setting界面
        /// </summary>
        void Ludp_Setting_CloseClick();

        /// <summary>
        /// Setting:检查更新
        /// </summary>
        void Ludp_Setting_UpdateClick();

        /// <summary>
        /// Setting:打开combox菜单，当前激活功能变化
        /// </summary>
        /// <param name="function">current selected menu:Relax/VoiceService/Translator/Subtitle/VoiceToText</param>
        void Ludp_Setting_ClickIconFunction(string function);

        /// <summary>
        /// Setting:Feedback
        /// </summary>
        void Ludp_Setting_FeedbackClick();

        /// <summary>
        /// Setting:开机启动变化
        /// </summary>
        /// <param name="isOn">开关状态开启/关闭</param>
        void Ludp_Setting_AutoLaunchClick(bool isOn);

        /// <summary>
        /// Setting:shortcut setting
        /// </summary>
        /// <param name="function">current selected menu:Relax/VoiceService/Translator/Subtitle/VoiceToText</param>
        void Ludp_Setting_KeyShortcut(string function);

        /// <summary>
        /// Setting:打开启动语音助手开关切换， 开关状态改变
        /// </summary>
        /// <param name="isOn">开关状态开启/关闭</param>
        void Ludp_Setting_VoiceTriggerClick(bool isOn);

        /// <summary>
        /// Setting:使用的语音唤醒词变化
        /// </summary>
        /// <param name="word">唤醒词</param>
        void Ludp_Setting_VoiceWord(string word);

        /// <summary>
        /// Setting:语音唤醒词设置
        /// </summary>
        void Ludp_Setting_VoiceWordSetting();

        /// <summary>
        /// Setting:选择男女语音播报选项
        /// </summary>
        /// <param name="tts">男/女</param>
        void Ludp_Setting_TTSSetting(string tts);

        /// <summary>
        /// Setting:使用者详细信息编辑
        /// </summary>
        void Ludp_Setting_DetailClick();

        /// <summary>
        /// Setting:使用者点击购买      
        /// </summary>
        void Ludp_Setting_BuyClick();

        /// <summary>
        /// Setting:Translator保存路径选择变化
        /// </summary>
        void Ludp_Setting_TranslatorSavePath();

        /// <summary>
        /// Setting:Subtitle保存路径选择变化
        /// </summary>
        void Ludp_Setting_SubtitleSavePath();

        /// <summary>
        /// Setting:Update设置选项变化
        /// </summary>
        /// <param name="type">自动更新/下载新版本Toast弹出</param>
        void Ludp_Setting_UpdateSetting(string type);

        /// <summary>
        /// Setting:自动定期检查更新选项变化
        /// </summary>
        /// <param name="isOn">开启/关闭自动更新</param>
        void Ludp_Setting_CheckUpdate(bool isOn);
        #endregion

        #region Insufficient Popup
        /// <summary>
        /// Insufficient Popup:Popup显示
        /// </summary>
        /// <param name="mode">periodMode/minutesMode/charactersMode</param>
        /// <param name="sourceConfigur">源语言设置：Device Language</param>
        /// <param name="destinationConfigur">目标语言设置：Device Language</param>
        void Ludp_InsufficientPopup_Popup(string mode, string sourceConfigur, string destinationConfigur);

        /// <summary>
        /// Insufficient Popup:purchase点击
        /// </summary>
        void Ludp_InsufficientPopup_PurchaseClick();

        /// <summary>
        /// Insufficient Popup:next点击
        /// </summary>
        void Ludp_InsufficientPopup_NextClick();

        /// <summary>
        /// Insufficient Popup:关闭popup界面
        /// </summary>
        void Ludp_InsufficientPopup_CloseClick();
        #endregion

        #region Winform Menu
        /// <summary>
        /// 选择退出菜单，Quit System Tray退出程序
        /// </summary>
        void Ludp_Quit_IconClick();
        /// <summary>
        /// 鼠标在System Tray 图标上滑动
        /// </summary>
        void Ludp_WinEvent_IconHover();
        /// <summary>
        /// 左键单击System Tray
        /// </summary>
        void Ludp_WinEvent_IconLeftClick(string menuItemName);
        /// <summary>
        /// 右键单击System Tray
        /// </summary>
        void Ludp_WinEvent_IconRightClick(string menuItemName);
        /// <summary>
        /// Display System Tray Menu
        /// </summary>
        void Ludp_WinEvent_Display();
        /// <summary>
        /// Voice Service Menu Item Click
        /// </summary>
        void Ludp_WinEvent_VoiceClick();
        /// <summary>
        /// Translator Menu Item Click
        /// </summary>
        void Ludp_WinEvent_TranslatorClick();
        /// <summary>
        /// Subtitle Menu Item Click
        /// </summary>
        void Ludp_WinEvent_SubtitleClick();
        /// <summary>
        /// Voice To Text Menu Item Click
        /// </summary>
        void Ludp_WinEvent_VoiceToTextClick();
        /// <summary>
        /// Setting Menu Item Click
        /// </summary>
        void Ludp_WinEvent_SettingClick();
        /// <summary>
        /// Quit Menu Item Click
        /// </summary>
        void Ludp_WinEvent_QuitClick();
        #endregion

        #region Toast Display
        /// <summary>
        /// Template1:Toast Message2
        /// </summary>
        void Ludp_Toast_Template1_Display(string id);

        /// <summary>
        /// Template1:Toast Message2 button A Click
        /// </summary>
        void Ludp_Toast_Template1_ButtonA_Click(string id);

        /// <summary>
        /// Template1:Toast Message2 button B Click
        /// </summary>
        void Ludp_Toast_Template1_ButtonB_Click(string id);

        /// <summary>
        /// Template2:Toast Message3
        /// </summary>
        void Ludp_Toast_Template2_Display(string id);

        /// <summary>
        /// Template2:click image
        /// </summary>
        void Ludp_Toast_Template2_Image_Click(string id);

        /// <summary>
        /// Template3:ToastMessage1
        /// </summary>
        void Ludp_Toast_Template3_Display(string id);

        /// <summary>
        /// Template3:ButtonA
        /// </summary>
        void Ludp_Toast_Template3_ButtonA_Click(string id);

        /// <summary>
        /// Template3:ButtonB
        /// </summary>
        void Ludp_Toast_Template3_ButtonB_Click(string id);

        /// <summary>
        /// Template4:ToastMessage4
        /// </summary>
        void Ludp_Toast_Template4_Display(string id);

        /// <summary>
        /// Template4:Button Click
        /// </summary>
        void Ludp_Toast_Template4_Button_Click(string id);
        #endregion

        /// <summary>
        /// OOBE界面显示
        /// </summary>
        /// <param name="pageNo">oobe display 界面编号</param>
        void Ludp_OOBE_PageDisplay(int pageNo);

        /// <summary>
        /// OOBE界面简介:关闭OOBE界面
        /// </summary>
        void Ludp_OOBE_PageCloseClick(int pageNo);

        /// <summary>
        /// 提示用户使用外接键盘时启动语音助手需要进行设置的界面
        /// </summary>
        void Ludp_OOBE_Page6ChangeSetting();

        /// <summary>
        /// 提示用户使用外接键盘时启动语音助手需要进行设置的界面，按下Don't Change
        /// </summary>
        void Ludp_OOBE_Page6NoConfirm();

        /// <summary>
        /// 提示用户使用外接键盘时启动语音助手需要进行设置的界面，按下Change Setting
        /// </summary>
        void Ludp_OOBE_Page6YesConfirm();

        /// <summary>
        /// OOBE:自动更新选项点击
        /// </summary>
        /// <param name="isOn">开关状态开启/关闭</param>
        void Ludp_OOBE_UpdateSetting(bool isOn);

        /// <summary>
        /// 通过status的变化来监听登陆状态的变化
        /// </summary>
        /// <param name="evritraId">返回唯一标识用户ID的字符串, “Empty”为空值，“Unknown”字符串为ID不可知</param>
        void Ludp_VSIEvent_StatusChange(string evritraId);

        /// <summary>
        /// winStore页面显示
        /// </summary>
        void Ludp_WinStore_Display();
        /// <summary>
        /// winStore页面关闭
        /// </summary>
        void Ludp_WinStore_CloseClick();
        /// <summary>
        /// winStore页面购买点击
        /// </summary>
        void Ludp_WinStore_BuyClick();

        /// <summary>
        /// CUI身份鉴权无sign， REQUEST失败
        /// </summary>
        void Ludp_CUIRequest_RequestData(string name);

        #region 启动不上报 

        /// <summary>
        /// 服务启动的时候的次数必须大于等于客户端的启动次数
        /// </summary>
        void Ludp_Launch_ServiceLaunch();

        /// <summary>
        /// 客户端启动的次数，启动不上报，客户端启动时暂存启动的次数，切换语言后上报
        /// </summary>
        void Ludp_Launch_ClientLaunch();

        #endregion

        #region 升级上报 
        /// <summary>
        /// 自动更新下载安装
        /// </summary>
        void Ludp_Update_AutoUpdate();

        /// <summary>
        /// 检查更新的Toast
        /// </summary>
        void Ludp_Update_UpdateToastDisplay();

        /// <summary>
        /// 显示检查SP32位结果
        /// </summary>
        void Ludp_Update_Check32Display();

        /// <summary>
        /// 显示检查SPUwp结果
        /// </summary>
        void Ludp_Update_CheckUwpDisplay();

        #region CheckUpdateResult

        /// <summary>
        /// Check32结果确认
        /// </summary>
        void Ludp_Update_Check32Confirm();

        /// <summary>
        /// Check32结果取消
        /// </summary>
        void Ludp_Update_Check32Close();

        /// <summary>
        /// CheckUwp结果关闭
        /// </summary>
        void Ludp_Update_CheckUwpClose();
        
        /// <summary>
        /// CheckUwp结果确认
        /// </summary>
        void Ludp_Update_CheckUwpConfirm();

        /// <summary>
        /// CheckUwp详细信息
        /// </summary>
        void Ludp_Update_CheckUwpDetail();

        #endregion 

        /// <summary>
        /// 升级窗口打开
        /// </summary>
        void Ludp_Update_UpdateDisplay();

        /// <summary>
        /// 升级窗口关闭
        /// </summary>
        void Ludp_Update_UpdateClose();


        /// <summary>
        /// 下载完成窗口打开
        /// </summary>
        void Ludp_Update_CompleteDisplay();

        /// <summary>
        /// 下载完成窗口－立即安装
        /// </summary>
        void Ludp_Update_CompleteInstall();


        /// <summary>
        /// 下载完成窗口－取消安装
        /// </summary>
        void Ludp_Update_CompleteCancle();
        #endregion

    }
}
