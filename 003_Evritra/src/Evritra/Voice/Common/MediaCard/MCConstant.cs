namespace Evritra.Voice.Common.MediaCard
{
    /// <summary>
    /// 消息类型枚举
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Values are explicit from 0. Members without an explicit value follow in order, so
        /// Multiple is 1.
        /// </summary>
        Single = 0,
        Multiple,

        // The module client's names: a static card, a card that plays (runs its web script).
        ActionStatic = Single,
        ActionActive = Multiple,

        // The view model's answer when it holds no card.
        NONE = -1
    }

    /// <summary>
    /// Unknown is 0, which is also the default value of this enum, so an uninitialized field reads
    /// as Unknown.
    /// </summary>
    public enum MessageInfoType
    {
        Unknown = 0,
        MediaCardInfo,
        CommonCmdInfo,

        // The names the module client and the view model use.
        MediaCard = MediaCardInfo,
        MEDIACARD = MediaCardInfo,
        CommonCommand = CommonCmdInfo,
        COMMAND = CommonCmdInfo
    }

    /// <summary>
    /// 结果枚举
    /// </summary>
    public enum MCProcessResult
    {
        /// <summary>
        /// Success is 0, the enum default, so an unassigned result reads as success.
        /// </summary>
        Success = 0,

        Fail,

        NotSupport,

        Invalid,

        /// <summary>
        /// The card page has not answered yet.
        /// </summary>
        WAITING,

        // The view model's names.
        COMPELETED = Success,
        FAILED = Fail
    }
}
