using System.Runtime.Serialization;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// VSI事件
    /// </summary>
    [DataContract]
    public class VSIStatusData
    {
        /// <summary>
        /// Token服务提供的Token
        /// </summary>
        [DataMember]
        public string Token { get; set; }
        /// <summary>
        /// 统一登录的Id
        /// </summary>
        [DataMember]
        public string EvritraId { get; set; }
    }
}
