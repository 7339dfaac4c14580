namespace Evritra.Voice.Common
{
    /// <summary>
    /// OOBE相关
    /// </summary>
    public class OOBEInfoData
    {
        /// <summary>
        /// 是否具有小新
        /// </summary>
        public bool VoiceEnabled { get; set; }
        /// <summary>
        /// 地域
        /// </summary>
        public string Endpoint { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        public string Language { get; set; }
    }
}
