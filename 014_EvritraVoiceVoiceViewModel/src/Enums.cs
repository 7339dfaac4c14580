/*
 * Enumerations shared by the view models for dialogs, views, recognition and translator states,
 * hot keys, themes, payment and subtitle placement, plus the header layout of a channel package.
 * Members with explicit numbers keep those numbers if the members are reordered. The others are
 * numbered from zero in declaration order. Two enums carry data-contract attributes, so they
 * serialize by member name.
 */
using System.Runtime.Serialization;

namespace Evritra.Voice.VoiceViewModel
{

    public enum PositionRelativeToBall
    {
        TopRight = 0,
        TopLeft = 1,
        BottomRight = 2,
        BottomLeft = 3
    }

    /// <summary>
    /// Dialog 类型
    /// </summary>
    public enum Dialog_Type
    {
        Confirm = 0,
        Error = 1,
        Warning = 2,
        BalanceAlarmReminder = 3,
        Reconnection= 4,
        BalanceAlarmReminderForOffline=5,
        Connection=6,
        Translate_LangGap=7,
        Waitting=8,
        ClientRestart = 9,
        UWPUpgrade = 10,
    }
    public enum TranscrribeSessionStatus
    {
        /// <summary>
        /// The members take implicit values Start 0, End 1 and Pause 2, so inserting a member
        /// before Pause renumbers it.
        /// </summary>
        Start,
        End,
        Pause
    }
    /// <summary>
    /// Specified view in order to navigate it
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// None is 0, the value of an unset field. Every later member takes the next number, so
        /// inserting a member shifts the value of all the members after it.
        /// </summary>
        None,
        VoicePanelView,
        SettingView,
        Translator,
        VoiceInputMothed,
        MessageDialog,
        CustomToast,
        IndividualCenter,
        Translator_Account,
        EvritraIDLgonin,
        MediaCard,
        AudioTranslation,
        Subtitle,
        Feedback,
        StoreProduct,
        CustomDialog,
        MainSetting,
        AssistSetting,
        TVSSetting,
        AccountInfo,
        CustomizedTrigger,
        Menu,
        SourceLibrary,
        ActivationCode
    }
    public enum SettingItems
    {
        TriggerWord = 0,
        Speaker = 1,
        WakeOnVoice = 2,
        MultiTalk = 3,
        AutoStart = 4
    }
    public enum E_RecognizeButtonStatus
    {
        /// <summary>
        /// None is 5 rather than 0, so a default-initialized value reads as Ready, not None.
        /// </summary>
        Ready = 0,
        Editing = 1,
        Listening = 2,
        Analysing = 3,
        Standby = 4,
        None = 5
    }

    public enum E_TranslatorMode
    {
        /// <summary>
        /// None is 3, so a default-initialized value reads as Normal.
        /// </summary>
        Normal=0,
        Meeting =1,
        Subtitle =2,
        None = 3
    }
    public enum AlignType
    {
        Left = 0,
        Right = 1
    }
    public enum ChannelDisconnectEventType
    {
        ServerDisconnect = 0,
        ServerNotStarted = 1
    }

    internal struct ChannelPackageHeader
    {
        /// <summary>
        /// The field sizes are one, one, two and four bytes: flag and type first, then a 16-bit
        /// serial number and a 32-bit content length.
        /// </summary>
        public byte flag;
        public byte type;
        public ushort serialnum;
        public int contentLength;
    }

    internal enum PackageType
    {
        /// <summary>
        /// Each encrypted kind is its plain kind plus two: Request 0 pairs with RequestEncrypt 2,
        /// and Response 1 pairs with ResponseEncrypt 3.
        /// </summary>
        Request = 0,
        Response = 1,
        RequestEncrypt = 2,
        ResponseEncrypt = 3
    }

    public enum HotKeyType
    {
        None = 0,
        HardwareHotKey = 1,
        SoftwareHotKey = 2
    }
    public enum FloatPointStatus
    {
        Standby=0,
        Listening =1,
        Processing = 2
    }
    public enum VSIStatusType
    {
        VSIUnavailable = 0,
        VSIAvailable = 1,
        VSIAvailableMicrophoneMute = 2
    }

    public enum E_PaymentType
    {
        None,
        Alipay,
        WeChat
    }
    public enum ThemeType
    {
        Light =0,
        Dark = 1,
        HighConstrast = 2
    }
    public enum TranslateDisplayMode
    {
        Single_Source = 0,
        Single_Target = 1,
        Both = 2
    }
    public enum EM_Placement
    {
        Screen = 0,//主页面展示
        Ball = 1,//球旁边
        VoicePanel = 2,//tips
        BottomRightScreen = 3//右下角弹窗
    }
    /// <summary>
    /// On an enum marked DataContract, the data-contract serializer writes each member by name and
    /// only accepts members marked EnumMember.
    /// </summary>
    [DataContract]
    public enum E_SubtileFontColor
    {
        [EnumMember]
        SilverGray = 0,
        [EnumMember]
        Green = 1,
        [EnumMember]
        BlueSky = 2,
        [EnumMember]
        Red = 3,
        [EnumMember]
        Pink = 4,
        [EnumMember]
        Yellow = 5,
        // The subtitle window names two of the colours shorter; each name keeps the one value.
        [EnumMember]
        Sky = BlueSky,
        [EnumMember]
        Gray = SilverGray
    }

    [DataContract]
    public enum SpeechEngineStateEnum
    {
        /// <summary>
        /// Every member is marked, so any state serializes by its name. None, as the first member,
        /// is 0 and is the default.
        /// </summary>
        [EnumMember]
        None,
        [EnumMember]
        Begining,
        [EnumMember]
        Started,
        [EnumMember]
        Stopping,
        [EnumMember]
        Analysing,
        [EnumMember]
        Ready
    }
}
