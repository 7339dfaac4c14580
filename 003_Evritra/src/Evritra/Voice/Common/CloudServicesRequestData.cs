namespace Evritra.Voice.Common
{
    /// <summary>
    /// Request data for translation. SaveingPathName is where the image is stored when the input is
    /// OCR.
    /// </summary>
    public class TranslationRequestData
    {
        public InputSourceType Source { get; set; }

        /// <summary>
        /// Languages travel as plain strings. Nothing here checks them against a supported list.
        /// </summary>
        public string FromLanguage { get; set; }
        public string ToLanguage { get; set; }

        /// <summary>
        /// OCR时候的图片存储地址
        /// </summary>
        public string SaveingPathName { get; set; }
    }

    /// <summary>
    /// Same shape as TranslationRequestData, but SaveingPathName here holds the speech synthesis
    /// path.
    /// </summary>
    public class SubtitleRequestData
    {
        public InputSourceType Source { get; set; }

        public string FromLanguage { get; set; }
        public string ToLanguage { get; set; }

        /// <summary>
        /// 语音合成地址
        /// </summary>
        public string SaveingPathName { get; set; }
    }

    /// <summary>
    /// Carries only the language pair, with no source type and no path.
    /// </summary>
    public class VoiceInputRequestData
    {
        public string FromLanguage { get; set; }
        public string ToLanguage { get; set; }
    }

    public class ElementSelectRequestData
    {
        /// <summary>
        /// 模板Token
        /// </summary>
        public string TemplateToken { get; set; }
        /// <summary>
        /// 元素Token
        /// </summary>
        public string ElementToken { get; set; }
    }

    /// <summary>
    /// Call element json process
    /// </summary>
    public class ElementSelectJsonRequestData
    {
        /// <summary>
        /// 模板Token
        /// </summary>
        public string TemplateToken { get; set; }

        /// <summary>
        /// 终端元素类型
        /// </summary>
        public string ElementType { get; set; }

        /// <summary>
        /// 终端元素数据(Json格式)
        /// </summary>
        public string ElementJson { get; set; }
    }

    /// <summary>
    /// Call query process
    /// </summary>
    public class QueryElementSelectRequestData
    {
        /// <summary>
        /// 模板Token
        /// </summary>
        public string TemplateToken { get; set; }

        /// <summary>
        /// Query string
        /// </summary>
        public string Query { get; set; }
    }

    /// <summary>
    /// Both tokens are template ids held as strings. Nothing here requires them to differ or be
    /// non-null.
    /// </summary>
    public class SwitchTemplateRequestData
    {
        /// <summary>
        /// 原模板id
        /// </summary>
        public string FromToken { get; set; }

        /// <summary>
        /// 目的模板id
        /// </summary>
        public string ToToken { get; set; }
    }
}
