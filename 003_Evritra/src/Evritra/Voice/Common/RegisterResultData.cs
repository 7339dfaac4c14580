using System;
using System.Runtime.Serialization;
using Evritra.Voice.DataModels;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Client端发送的注册消息返回的数据的结构
    /// </summary>
    [DataContract]
    public class RegisterResultData
    {
        /// <summary>
        /// HUB版本
        /// 2.0
        /// </summary>
        [DataMember] public string Version { get; set; } = "2.0";
        /// <summary>
        /// 是否成功
        /// </summary>
        [DataMember] public bool Result { get; set; }
        /// <summary>
        /// 注册结果的返回值, 目前是:
        /// 1 - 成功
        /// 2 - 系统没有防病毒扫描应用(无法注册，因为无法进行防病毒扫描)
        /// </summary>
        [DataMember] public int ResultCode { get; set; }

        /// <summary>
        /// LVA投放信息
        /// </summary>
        [DataMember] public QUATAVIKLaunchConfigInfoData QUATAVIKLaunchConfigInfo { get; set; }
    }

    /// <summary>
    /// Both Json.NET and the DataContract serializers treat [DataContract] as opt-in. Only members
    /// marked [DataMember] are written or read, so a new property without the attribute is silently
    /// dropped. Absent fields come back as false or null.
    /// </summary>
    [DataContract]
    public class QUATAVIKLaunchConfigInfoData
    {
        /// <summary>
        /// 是否有小新
        /// </summary>
        [DataMember]
        public bool IsXiaoxin { get; set; }

        /// <summary>
        /// 是否有语音硬件开关、系统全局开关
        /// </summary>
        [DataMember]
        public bool VoiceEnable { get; set; }

        /// <summary>
        /// 快捷键是否有效
        /// </summary>
        [DataMember]
        public bool HWHotKeyEnabled { get; set; }

        /// <summary>
        /// 快捷键
        /// </summary>
        [DataMember]
        public string HWHotKeyName { get; set; }
        /// <summary>
        /// 地域字段
        /// </summary>
        [DataMember]
        public string ProductEndpoint { get; set; }
        /// <summary>
        /// 语言字段
        /// </summary>
        [DataMember]
        public string ProductLanguage { get; set; }
    }
}
