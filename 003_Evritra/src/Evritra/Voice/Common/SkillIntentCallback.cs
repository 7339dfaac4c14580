using System;
using System.Runtime.Serialization;
using Evritra.Voice.DataModels;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// OnSkillIntentChanged回调中的Content字段中的数据结构
    /// </summary>
    [DataContract]
    [Serializable]
    public class SkillIntentCallback
    {
        /// <summary>
        /// 本次识别的结果
        /// </summary>
        [DataMember]
        public ProcessResult Result { get; set; }

        /// <summary>
        /// 播报的内容
        /// </summary>
        [DataMember]
        public string Response { get; set; }
        /// <summary>
        /// 是否直接唤醒VA
        /// </summary>
        [DataMember]
        public bool Wakeup { get; set; }
        /// <summary>
        /// 是否隐藏UI
        /// 一般不会设置这个字段为false, 相对于UIExecute那边的AppConfig中的HoldOn字段
        /// </summary>
        [DataMember]
        public bool HidePanel { get; set; }
        /// <summary>
        /// 需要播报的内容类型(文本/SSML内容)
        /// </summary>
        [DataMember]
        public SkillTTSType TTSType { get; set; }

        /// <summary>
        /// 需要处理的操作
        /// </summary>
        [DataMember]
        public SkillResultActionData Action { get; set; }

        /// <summary>
        /// 表示当前Skill结果需要手动进入UIInput界面
        /// </summary>
        [DataMember]
        public bool UIInputProcessSkillResult { get; set; }
    }
}
