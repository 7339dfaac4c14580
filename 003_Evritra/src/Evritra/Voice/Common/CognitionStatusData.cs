using Evritra.Voice.DataModels;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// 通知事件数据
    /// </summary>
    public class CognitionStatusData
    {
        /// <summary>
        /// 语音事件源
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// 语音事件
        /// </summary>
        public EngineCognitionStatus Event { get; set; }
        /// <summary>
        /// 最终识别的事件结果
        /// </summary>
        public string Result { get; set; }
        /// <summary>
        /// 事件错误码
        /// </summary>
        public int ErrorCode { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Starts at -1 rather than 0, so a reader can tell that no intensity was set apart from a
        /// reported 0.
        /// </summary>
        public int Intensity { get; set; } = -1;
    }
}
