/*
 * Scales UI values in two independent ways: by the screen's horizontal DPI relative to 96, and by
 * the primary screen's full width or height relative to a 1920 by 1080 reference.
 * GetValueToResolutionAndDPI divides by the width factor and ResetValueFromResolutionAndDPI
 * multiplies by it, so each undoes the other. Each DPI method opens and disposes its own screen
 * Graphics on every call.
 */
using System;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using SystemParameters = System.Windows.SystemParameters;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// adapt to Monitor
    /// </summary>
    public class MonitorScaleManager
    {
        public static double GetAdaptToDPIValue(double originalValue)
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                var dpiX = g.DpiX / 96;
                var dpiY = g.DpiY / 96;
                return originalValue * dpiX;
            }
        }

        public static double GetDPIValue(double originalValue)
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                var dpiX = g.DpiX / 96;
                var dpiY = g.DpiY / 96;
                return originalValue / dpiX;
            }
        }

        public static float GetDPIScale()
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                var dpiX = g.DpiX / 96;
                return dpiX;
            }
        }

        /// <summary>
        /// get the resoloution scale x
        /// </summary>
        /// <returns></returns>
        public static float GetResolutionScaleX()
        {
            // FullPrimaryScreenWidth is in WPF device-independent units, so the factor folds in
            // DPI as well as resolution: a 1920-pixel screen at 150% scaling reports 1280, giving
            // 1920 / 1280 = 1.5, while the same screen at 100% gives 1.
            return 1920 / (float)SystemParameters.FullPrimaryScreenWidth;
        }

        /// <summary>
        /// normalize the value to resolution and dpi
        /// </summary>
        /// <param name="originValue"></param>
        /// <returns></returns>
        public static double GetValueToResolutionAndDPI(double originValue)
        {
            try
            {
                var scale = GetResolutionScaleX();
                
                Logger.Instance.Info("MonitorScaleManager", nameof(GetValueToResolutionAndDPI), "scale is {0}", scale);
                // Example: with a scale of 1.5, 300 becomes 200. Any exception is logged and the
                // input is returned unchanged.
                return originValue / scale;
            }
            catch(Exception e)
            {
                Logger.Instance.Error("MonitorScaleManager", nameof(GetValueToResolutionAndDPI), "Failed for {0}", e.Message);
            }
            return originValue;
        }

        /// <summary>
        /// reset the value, apply resolution and dpi
        /// </summary>
        /// <param name="originValue"></param>
        /// <returns></returns>
        public static double ResetValueFromResolutionAndDPI(double originValue)
        {
            // Inverse of GetValueToResolutionAndDPI, so 200 * 1.5 gives 300 again. There is no
            // try/catch here, so exceptions from SystemParameters reach the caller.
            return originValue * GetResolutionScaleX();
        }

        /// <summary>
        /// get the resoloution scale y
        /// </summary>
        /// <returns></returns>
        public static double GetResolutionScaleY()
        {
            // Computed in float like the X factor and widened to double on return; a
            // 1080-pixel-high screen at 150% reports 720, giving 1.5.
            return 1080 / (float)SystemParameters.FullPrimaryScreenHeight;
        }
    }
}
