using System.Runtime.Serialization;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// UIInput界面需要显示的对话数据
    /// EventType => MsgKeySxxType.DialogData or ServiceMessageType.MsgDataRequestDialog
    /// </summary>
    [DataContract]
    public class DialogData
    {
        /// <summary>
        /// 是否本地语音事件
        /// </summary>
        [DataMember] public bool IsASR { get; set; }
        /// <summary>
        /// 是否对话中
        /// </summary>
        [DataMember] public bool IsMulti { get; set; }
        /// <summary>
        /// 对话是否完成
        /// </summary>
        [DataMember] public bool IsFinished { get; set; }
        /// <summary>
        /// 需要显示的文本
        /// </summary>
        [DataMember] public string Text { get; set; }
    }
}
