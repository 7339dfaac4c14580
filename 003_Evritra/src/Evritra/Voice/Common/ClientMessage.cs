using Evritra.Voice.DataModels;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Evritra.Voice.Common
{
    #region Client端发送消息和回调消息的数据结构

    /// <summary>
    /// Client端发送的消息数据结构
    /// </summary>
    [DataContract]
    [Serializable]
    public class ClientMessage : MessageBase
    {
        /// <summary>
        /// 消息的版本
        /// 2.0
        /// </summary>
        [DataMember] public string Version { get; set; } = "2.0";

        /// <summary>
        /// 发送的消息
        /// </summary>
        [DataMember] public string Msg { get; set; }

        /// <summary>
        /// 发送的指令
        /// </summary>
        [DataMember] public string Command { get; set; }
    }

    /// <summary>
    /// Client端回调的消息数据结构
    /// </summary>
    [DataContract]
    public class ClientMessageCallback : IContentData
    {
        #region 与Service端公用的属性
        /// <summary>
        /// 回调的名称
        /// AddNotifyCallback: 添加消息回调
        /// PushServiceMessage: Service端主动推送的消息
        /// InvokeServiceCommand: 触发Service端某个命令执行后的反馈, 消息中带有处理结果
        /// </summary>
        [DataMember] public string Name { get; set; }

        /// <summary>
        /// 处理结果
        /// </summary>
        [DataMember] public bool Result { get; set; }

        /// <summary>
        /// 回调的内容数据类型, 目前仅支持两个值: string 或 ContentData
        /// </summary>
        [DataMember] public Type ContentType { get; set; }

        /// <summary>
        /// 回调的消息字符串, 这里是表示UW端希望Native端处理的消息
        /// 如果是ContentType是String, 直接解析，否则转换成ContentData再解析
        /// </summary>
        [DataMember] public object Content { get; set; }
        #endregion

        #region Native Only私有属性
        /// <summary>
        /// 响应
        /// </summary>
        [DataMember] public string Response { get; set; }
        /// <summary>
        /// 是否不序列化消息内容
        /// 不序列化消息内容并不代表Content属性为null, 而是为string.Empty
        /// 对于UWP过来的包，UnSerializable属性依然是false，反序列化不受影响
        /// 现在处理这个属性的地方: AddNotifyCallback
        /// </summary>
        [DataMember] public bool UnSerializable { get; set; }
        #endregion
    }
    #endregion
}
