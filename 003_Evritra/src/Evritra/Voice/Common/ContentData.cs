using System;
using System.Runtime.Serialization;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Base of ClientMessage and ServiceMessage. Content is typed as ContentData, so MessageParser
    /// can run the second-stage decode on it through IContentData.
    /// </summary>
    [DataContract]
    public class MessageBase
    {
        [DataMember] public ContentData Content { get; set; }
    }

    /// <summary>
    /// 消息数据模型
    /// </summary>
    [DataContract]
    public class ContentData : IContentData
    {
        /// <summary>
        /// 命名
        /// </summary>
        [DataMember] public string Name { get; set; } = null;

        /// <summary>
        /// 执行结果
        /// </summary>
        [DataMember] public bool CommandResult { get; set; }

        /// <summary>
        /// 内容数据类型, 只允许三种: string, JObject和 JArray
        /// </summary>
        [DataMember] public Type ContentType { get; set; }

        /// <summary>
        /// 具体数据内容
        /// </summary>
        [DataMember] public object Content { get; set; }

        /// <summary>
        /// 是否不序列化传进来的消息内容, 即Client端或者Service端会直接将这个Content作为处理输入，不会进行任何处理
        /// </summary>
        [DataMember] public bool UnSerializable { get; set; }
    }
}
