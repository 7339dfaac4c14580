using System;
using FuzzySharp;
using FuzzySharp.PreProcess;

namespace Evritra.StandardFuzz
{
    public enum RatioMethod
    {
        Simple,
        Partial,
        Tokenized,
        TokenSetRatio,
        TokenSortRatio,
    }

    /// <summary>
    /// A score from 0 to 100 of how alike two strings are; Target names what was compared.
    /// </summary>
    public class FuzzyResult
    {
        public double Ratio { get; set; }
        public string Target { get; set; }
    }

    /// <summary>
    /// Fuzzy string scores (Levenshtein based) through FuzzySharp.
    /// </summary>
    public static class FuzzyCompare
    {
        /// <summary>
        /// Scores source against target. Tokenized takes the best of the token sort and token set
        /// scores, so word order and extra words count less. preprocess lowers case and drops
        /// punctuation first. A null string scores 0.
        /// </summary>
        public static FuzzyResult Ratio(string source, string target, RatioMethod method, bool preprocess)
        {
            var result = new FuzzyResult { Target = target };
            if (source == null || target == null)
            {
                return result;
            }
            var mode = preprocess ? PreprocessMode.Full : PreprocessMode.None;
            switch (method)
            {
                case RatioMethod.Partial:
                    result.Ratio = Fuzz.PartialRatio(source, target, mode);
                    break;
                case RatioMethod.Tokenized:
                    result.Ratio = Math.Max(Fuzz.TokenSortRatio(source, target, mode), Fuzz.TokenSetRatio(source, target, mode));
                    break;
                case RatioMethod.TokenSetRatio:
                    result.Ratio = Fuzz.TokenSetRatio(source, target, mode);
                    break;
                case RatioMethod.TokenSortRatio:
                    result.Ratio = Fuzz.TokenSortRatio(source, target, mode);
                    break;
                default:
                    result.Ratio = Fuzz.Ratio(source, target, mode);
                    break;
            }
            return result;
        }
    }
}
