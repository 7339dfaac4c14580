using System.Text;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// String helpers shared by the processes.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Percent-encodes, as UTF-8, every character of a URL that is not printable ASCII
        /// (a space too), and leaves the rest, the URL's own delimiters included, as it is.
        /// Example: "https://x.cn/s?q=天 气" gives "https://x.cn/s?q=%E5%A4%A9%20%E6%B0%94".
        /// </summary>
        public static string UrlEncodeUTF8(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < url.Length; i++)
            {
                char c = url[i];
                if (c > ' ' && c < 0x7f)
                {
                    sb.Append(c);
                    continue;
                }

                // A character outside the basic plane is two chars, encoded together.
                int count = char.IsHighSurrogate(c) && i + 1 < url.Length ? 2 : 1;
                foreach (byte b in Encoding.UTF8.GetBytes(url.Substring(i, count)))
                {
                    sb.AppendFormat("%{0:X2}", b);
                }
                i += count - 1;
            }
            return sb.ToString();
        }
    }
}
