using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Spells Chinese characters in pinyin without tones, so spoken and shown names can be matched.
    /// The reading of each character comes from the table Pinyin.txt shipped in this assembly
    /// (one "character reading" pair a line, the most common reading of the character).
    /// </summary>
    public static class PinyinConverter
    {
        private static readonly object _lock = new object();
        private static Dictionary<char, string> _table;

        /// <summary>
        /// Each Chinese character becomes its pinyin; any other character is kept as it is.
        /// "微信2" gives "weixin2". A null text gives null.
        /// </summary>
        public static string GetPinyin(string text)
        {
            if (text == null)
            {
                return null;
            }
            var table = Table;
            var sb = new StringBuilder(text.Length * 3);
            foreach (char c in text)
            {
                if (table.TryGetValue(c, out string reading))
                {
                    sb.Append(reading);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private static Dictionary<char, string> Table
        {
            get
            {
                lock (_lock)
                {
                    if (_table == null)
                    {
                        var table = new Dictionary<char, string>();
                        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Evritra.Voice.Common.Pinyin.txt"))
                        using (var reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (line.Length > 2 && line[1] == ' ')
                                {
                                    table[line[0]] = line.Substring(2);
                                }
                            }
                        }
                        _table = table;
                    }
                    return _table;
                }
            }
        }
    }
}
