using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.StandardFuzz.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The word shingles of a text: every run of minSize to maxSize consecutive words (all
        /// lengths from minSize up when maxSize is 0 or less), each once, in order of first
        /// appearance. "paint 3d app" with (1, 0) gives "paint", "paint 3d", "paint 3d app", "3d",
        /// "3d app", "app".
        /// </summary>
        public static IEnumerable<string> ShingleFilter(this string text, int minSize, int maxSize)
        {
            var words = (text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int max = maxSize <= 0 ? words.Length : Math.Min(maxSize, words.Length);
            var shingles = new List<string>();
            for (int start = 0; start < words.Length; start++)
            {
                for (int size = Math.Max(1, minSize); size <= max && start + size <= words.Length; size++)
                {
                    shingles.Add(string.Join(" ", words, start, size));
                }
            }
            return shingles.Distinct();
        }
    }
}
