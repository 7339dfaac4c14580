/*
 * Declares Win32 calls to find the foreground window and read screen pixels through a device
 * context, and converts colors between RGB, HLS and hex strings. A handle from GetDC is paired
 * with ReleaseDC on the same window handle once GetPixel reads finish. RgbToHls and HlsToRgb work
 * on 0–255 channels, with hue in degrees and lightness and saturation in 0–1, and HlsToRgb builds
 * each channel through QqhToRgb.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace VoiceAssistantSubtitle
{
    public class Win32APIHelper
    {
        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetForegroundWindow(); // 获得活动窗口句柄

        /// <summary>
        /// Returns a COLORREF, with red in the low byte, then green, then blue.
        /// </summary>
        [DllImport("gdi32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern uint GetPixel(IntPtr hDC, int nXPos, int nYPos);

        [DllImport("user32.dll")]// 获得设备上下文环境的句柄
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")] // 释放设备上下文环境的句柄
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
    }

    public class RGBConverterHelper
    {

        public static void RgbToHls(int r, int g, int b, out double h, out double l, out double s)
        {
            // Channels are scaled to 0–1. Pure red (255,0,0) gives max 1, min 0, l 0.5, s 1 and
            // hue 0.
            double _r = (double)r / 255;
            double _g = (double)g / 255;
            double _b = (double)b / 255;

            double _max = _r;
            if (_max < _g) _max = _g;
            if (_max < _b) _max = _b;

            double _min = _r;
            if (_min > _g) _min = _g;
            if (_min > _b) _min = _b;

            double _diff = _max - _min;
            l = (_max + _min) / 2.0;

            // A grey with a near-zero spread would divide by zero below, so hue and saturation are
            // set to 0.
            if (Math.Abs(_diff) < 0.00001)
            {
                s = 0; h = 0;
            }
            else
            {
                // For lightness above 0.5 the denominator becomes 2-max-min, which keeps
                // saturation within 0–1.
                if (l <= 0.5) s = _diff / (_max + _min);
                else s = _diff / (2.0 - _max - _min);

                double _Rdist = (_max - _r) / _diff;
                double _Gdist = (_max - _g) / _diff;
                double _Bdist = (_max - _b) / _diff;

                // The brightest channel picks the sector offset (0, 2 or 4), and times 60 gives
                // degrees. Magenta (255,0,255) gives -1, then -60, and wraps to 300.
                if (_r == _max) h = _Bdist - _Gdist;
                else if (_g == _max) h = 2.0 + _Rdist - _Bdist;
                else h = 4.0 + _Gdist - _Rdist;

                h = h * 60.0;
                if (h < 0.0) h = h + 360.00;
            }
        }

        public static void HlsToRgb(double h, double l, double s, out int r, out int g, out int b)
        {
            double p2;
            // p2 is the upper channel value and p1 the lower. Hue 0, l 0.5, s 1 gives p2 1 and p1
            // 0, and so (255,0,0).
            if (l <= 0.5) p2 = l * (1 + s);
            else p2 = l + s - l * s;

            double p1 = 2 * l - p2;
            double _r, _g, _b;
            if (s == 0)
            {
                _r = l;
                _g = l;
                _b = l;
            }
            else
            {
                _r = QqhToRgb(p1, p2, h + 120);
                _g = QqhToRgb(p1, p2, h);
                _b = QqhToRgb(p1, p2, h - 120);
            }

            // The cast truncates, so 0.999 times 255 (254.7) becomes 254.
            r = (int)(_r * 255.0);
            g = (int)(_g * 255.0);
            b = (int)(_b * 255.0);
        }

        private static double QqhToRgb(double q1, double q2, double hue)
        {
            // A single wrap is enough because callers add or subtract only 120 from a hue in the
            // 0–360 range. The value rises over 0–60, stays at q2 until 180, falls until 240 and
            // then stays at q1.
            if (hue > 360) hue -= 360;
            else if (hue < 0) hue += 360;

            if (hue < 60) return q1 + (q2 - q1) * hue / 60;
            else if (hue < 180) return q2;
            else if (hue < 240) return q1 + (q2 - q1) * (240 - hue) / 60;
            else return q1;
        }

        /// <summary>
        /// 将十六进制表示的颜色转化为RGB表示的颜色
        /// </summary>
        /// <param name="strHxColor">格式:#FFDFDFDF</param>
        public static System.Windows.Media.Color colorHex16toRGB(string strHxColor)
        {
            // A null string, a too-short string or bad hex digits throw here, and the catch turns
            // each into black.
            try
            {
                if (0 == strHxColor.Length)
                {
                    return System.Windows.Media.Color.FromRgb(0, 0, 0);
                }
                // Characters 1-2, 3-4 and 5-6 are read as R, G and B, or 3-4, 5-6 and 7-8 when a
                // leading alpha pair is present. Character 0 is skipped as the '#'.
                int offset = strHxColor.Length > 7 ? 2 : 0;
                return System.Windows.Media.Color.FromRgb(
                    System.Byte.Parse(strHxColor.Substring(1 + offset, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
                    System.Byte.Parse(strHxColor.Substring(3 + offset, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
                    System.Byte.Parse(strHxColor.Substring(5 + offset, 2), System.Globalization.NumberStyles.AllowHexSpecifier)
                    );
            }
            catch (Exception)
            {
                return System.Windows.Media.Color.FromRgb(0, 0, 0);
            }
        }

        /// <summary>
        /// 颜色转换为16进制
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private static string ToHexColor(System.Windows.Media.Color color)
        {
            // Hex digits come out lowercase and unpadded, so PadLeft turns 10 into "0a". Alpha is
            // dropped.
            string cR = System.Convert.ToString(color.R, 16).PadLeft(2, '0');
            string cG = System.Convert.ToString(color.G, 16).PadLeft(2, '0');
            string cB = System.Convert.ToString(color.B, 16).PadLeft(2, '0');
            return "#" + cR + cG + cB;

        }

    }
}
