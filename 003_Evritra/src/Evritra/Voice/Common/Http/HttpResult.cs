/*
 * Carries the outcome of an HTTP request as either a stored exception or a result string. Reading
 * Result rethrows the stored exception when one is set, so callers check IsHasError first to read
 * the outcome without catching anything.
 */
using System;

namespace Evritra.Voice.Common.Http
{
    /// <summary>
    /// HTTP请求的返回结果。
    /// </summary>
    public class HttpResult
    {
        /// <summary>
        /// 用于存储返回的错误信息。
        /// </summary>
        private Exception _error;
        /// <summary>
        /// 用于存储返回的数据结果。 
        /// </summary>
        private string _result;

        /// <summary>
        /// 获取或设置返回结果的错误特征.
        /// </summary>
        public Exception Error
        {
            get { return _error; }
            set { _error = value; }
        }

        /// <summary>
        /// 获取或设置 HTTP GET请求操作返回的数据.
        /// </summary>
        public string Result
        {
            get
            {
                // Error takes precedence: a stored result stays hidden whenever an error is also
                // set.
                if (_error != null)
                    throw _error;
                return _result;
            }
            set
            {
                _result = value;
            }
        }

        /// <summary>
        /// 获取或设置是否含有错误
        /// </summary>
        public bool IsHasError
        {
            get
            {
                return Error != null;
            }
        }
    }
}
