/*
 * Converts the properties of a service response into an integer amount plus a flag saying whether
 * that amount is absolute (a level to set) or relative (a step to apply). ExtractNumericalValue
 * looks for a target value first, then a delta value, and only then falls back to
 * TryIntensityDefault. TryIntensityDefault maps a named intensity word to a fixed number. Both
 * methods are stateless, so no call order is needed.
 */
using System;
using System.Linq;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.DataModels.DCCS;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// 将服务端数据转换为Speaker端可识别的数据
    /// </summary>
    public static class ValueHelper
    {
        /// <summary>
        /// 粗略判断满足
        /// </summary>
        /// <param name="input"></param>
        /// <param name="value"></param>
        /// <param name="isAbsolute">true - 绝对值; false - 相对值</param>
        /// <returns></returns>
        public static bool TryIntensityDefault(string input, out int? value, out bool? isAbsolute)
        {
            // Parsing ignores case. Null, empty or unknown text fails here and leaves both outputs
            // null.
            if (!Enum.TryParse(input, true, out IntensityValues validInput))
            {
                value = null;
                isAbsolute = null;
                return false;
            }

            // Only "more" and "little" are relative. For example, "more" yields 10 with isAbsolute
            // false, meaning a step of 10 rather than a level of 10.
            switch (validInput)
            {
                case IntensityValues.max:
                    value = 100;
                    isAbsolute = true;
                    return true;
                case IntensityValues.more:
                    value = 10;
                    isAbsolute = false;
                    return true;
                case IntensityValues.over:
                    value = 20;
                    isAbsolute = true;
                    return true;
                case IntensityValues.little:
                    value = 30;
                    isAbsolute = false;
                    return true;
                case IntensityValues.much:
                case IntensityValues.normal:
                case IntensityValues.half:
                    value = 50;
                    isAbsolute = true;
                    return true;
                case IntensityValues.high:
                    value = 80;
                    isAbsolute = true;
                    return true;
                case IntensityValues.max2:
                case IntensityValues.hundredPercent:
                    value = 100;
                    isAbsolute = true;
                    return true;
                // Reached by enum members not listed above, and by numeric text that parses to a
                // number with no named member.
                default:
                    value = null;
                    isAbsolute = null;
                    return false;
            }
        }


        /// <summary>
        /// 从后端解析数据进行操作
        /// </summary>
        /// <param name="dccsData"></param>
        /// <param name="extractedValue"></param>
        /// <param name="isAbsolute"></param>
        /// <returns></returns>
        public static bool ExtractNumericalValue(DCCSResponseData dccsData, out int extractedValue, out bool isAbsolute)
        {
            // Missing data throws rather than returning false, so callers see it as an error, not
            // as "no value".
            if (dccsData == null || dccsData.Properties == null)
            {
                throw new ArgumentNullException(nameof(dccsData));
            }

            // Uses the last property whose key matches ignoring case, reads its first value and
            // strips "%". For example, "75%" becomes an absolute 75. A missing key or non-numeric
            // text falls through to the next check.
            if (int.TryParse(dccsData?.Properties?.LastOrDefault(p => p.Key.Equals(PropertyNames.TargetValue, StringComparison.OrdinalIgnoreCase))?.Values?[0]?.Replace("%", ""), out int value))
            {
                extractedValue = value;
                isAbsolute = true;
                return true;
            }
            else if (int.TryParse(dccsData?.Properties?.LastOrDefault(p => p.Key.Equals(PropertyNames.DeltaValue, StringComparison.OrdinalIgnoreCase))?.Values?[0]?.Replace("%", ""), out value))
            {
                // A delta such as "-10%" parses to -10 and is treated as relative.
                extractedValue = value;
                isAbsolute = false;
                return true;
            }
            else if (TryIntensityDefault(dccsData?.Properties?.LastOrDefault(p => p.Key.Equals(PropertyNames.IntensityValue, StringComparison.OrdinalIgnoreCase))?.Values?[0], out int? res, out bool? isabs))
            {
                // TryIntensityDefault sets both outputs whenever it returns true, so reading
                // .Value here cannot throw.
                extractedValue = res.Value;
                isAbsolute = isabs.Value;
                return true;
            }
            else
            {
                // int.MinValue stands for "no value", so callers must check the return value
                // before using extractedValue.
                extractedValue = int.MinValue;
                isAbsolute = false;
                return false;
            }
        }
    }
}
