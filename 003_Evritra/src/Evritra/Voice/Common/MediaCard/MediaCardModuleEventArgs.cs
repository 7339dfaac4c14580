/*
 * Data carriers for media card messages, with no logic of their own. The event args wrap a
 * MediaCardMessageInfo, whose MessageInfoType tag sits beside a plain-text command result and a
 * card description. MCProcessResponse supplies fixed reply texts, and MCProcessResultInfo pairs a
 * processing result with its message type and reply.
 */
using System;

namespace Evritra.Voice.Common.MediaCard
{
    public class MediaCardModuleEventArgs : EventArgs
    {
        /// <summary>
        /// Null unless the raiser sets it, so readers must check it before reaching into
        /// CommonCmdInfo or MediaCardInfo.
        /// </summary>
        public MediaCardMessageInfo Info { get; set; }

        /// <summary>
        /// 条目序列号，显示gv条目可以用到
        /// </summary>
        public ushort SerialNum { get; set; }
    }

    public class MediaCardMessageInfo
    {
        public MessageInfoType Type { get; set; }

        public CommonCommandInfo CommonCmdInfo { get; set; }

        public MediaCardInfo MediaCardInfo { get; set; }
    }

    /// <summary>
    /// 小卡信息
    /// </summary>
    public class MediaCardInfo
    {
        public string Type { get; set; }

        public ActionType ActionType { get; set; }

        /// <summary>
        /// web脚本加载，从外部webserver获取数据加载
        /// </summary>
        public bool IsWebScriptAvailable { get; set; }

        /// <summary>
        /// 小卡主页面地址
        /// </summary>
        public string WebUrl { get; set; }


        public double WebWidth { get; set; }

        public double WebHeight { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Typed as object, so consumers must cast it to whatever type the producer stored.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// dpi比例调整序列， 0->4
        /// </summary>
        public int DPIAdaptationIndex { get; set; }

        public bool IsXiaoxin { get; set; }
    }

    /// <summary>
    /// 通用命令结果，文本显示在小卡上
    /// </summary>
    public class CommonCommandInfo
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// These are const fields, so their text is copied into each referencing assembly at compile
    /// time; changing one means rebuilding those callers.
    /// </summary>
    public class MCProcessResponse
    {
        /// <summary>
        /// 无效指令
        /// </summary>
        public const string INVALID = "无效指令，换个说法试试";

        /// <summary>
        /// 成功响应
        /// </summary>
        public const string SUCCESS = "已打开";

        /// <summary>
        /// 成功响应
        /// </summary>
        public const string SUCCESS_COMMON = "已完成";

        public const string FAIL = "处理失败";

        public const string NOTSUPPORT = "暂不支持该指令，换个说法试试";
    }

    public class MCProcessResultInfo
    {
        public MCProcessResult Result { get; set; }

        public MessageInfoType MsgType { get; set; }

        public string Response { get; set; }
    }
}
