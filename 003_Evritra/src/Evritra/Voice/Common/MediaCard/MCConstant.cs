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
        Multiple
    }

    /// <summary>
    /// Unknown is 0, which is also the default value of this enum, so an uninitialized field reads
    /// as Unknown.
    /// </summary>
    public enum MessageInfoType
    {
        Unknown = 0,
        MediaCardInfo,
        CommonCmdInfo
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

        Invalid
    }
}
