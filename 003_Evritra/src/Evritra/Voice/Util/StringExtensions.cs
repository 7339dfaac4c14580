using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Evritra.Voice.Util.Extensions
{
    public static class StringExtensions
    {
        public enum CharacterCase
        {
            CamelCase,
        }

        /// <summary>
        /// The words of text (split at spaces, '_', '-' and lower-to-upper case changes) joined in
        /// the given case: "show the ribbon" in CamelCase gives "showTheRibbon".
        /// </summary>
        public static string ToNamingConvention(this string text, CharacterCase characterCase)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var words = Regex.Replace(text, "([a-z0-9])([A-Z])", "$1 $2")
                .Split(new[] { ' ', '_', '-' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.ToLowerInvariant())
                .ToArray();
            return words.Length == 0 ? string.Empty
                : words[0] + string.Concat(words.Skip(1).Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
        }
    }
}
