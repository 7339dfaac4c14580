/*
 * Performs a left click through SendInput, optionally after moving the pointer to given screen
 * coordinates and optionally moving it back afterwards. SendClick first makes sure the calling
 * thread is DPI aware, so that cursor and virtual-screen values share physical pixels. It then
 * reads the cursor position and converts target pixels into the 0–65535 range that absolute
 * virtual-desktop moves expect. The move, down, up and restore events are queued into one batch,
 * and the thread DPI context is put back after the batch is sent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using static Evritra.Voice.ActionEngine.Native;
using Vlog = Evritra.Voice.Common.Logger;


namespace Evritra.Voice.ActionEngine
{
    public static class SendMouseInput
    {
        // Ref: https://plainenglish.io/blog/simulating-mouse-clicks-and-key-presses-in-c-net
        private static readonly string className = "SendMouseInput";

        /// <summary>
        /// Either coordinate may be null, and a missing one is taken from the current cursor
        /// position. With both null, no move is queued and the click happens where the pointer
        /// already is.
        /// </summary>
        public static void SendClick(int? newX = null, int? newY = null, bool restorePosition = false)
        {
            IntPtr oldThreadDpiAwarenessContext = Native.GetThreadDpiAwarenessContext();
            DPI_AWARENESS oldDpiAwareness = Native.GetAwarenessFromDpiAwarenessContext(oldThreadDpiAwarenessContext);

            bool changedThreadDpiAwareness = false;
            // DPI_AWARENESS values below 1 are invalid (-1) and unaware (0). System-aware and
            // per-monitor contexts are left as they are.
            if ((int)oldDpiAwareness < 1)
            {
                // Required for this operation to be carried out in the same coordinates as mouse.current.
                Vlog.Instance.Error(className, "SendClick", $"Thread DPI awareness ({oldDpiAwareness}) is insufficient for this to work correctly... Adjusting temporarily...");
                // The change applies to the calling thread only and is undone at the end of the
                // method using the saved context.
                Native.SetThreadDpiAwarenessContext(Native.SET_THREAD_DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
                changedThreadDpiAwareness = true;
            }
            else
            {
                Vlog.Instance.Debug(className, "SendClick", $"Thread DPI awareness is {oldDpiAwareness}");
            }

            List<INPUT> inputs = new List<INPUT>();

            Native.POINT preMousePosition;
            // If the read fails the method carries on, and any fallback coordinate and the restore
            // move then use whatever preMousePosition holds.
            if (!Native.GetPhysicalCursorPos(out preMousePosition))
            {
                // We should carry on anyway...
                Vlog.Instance.Warn(className, "SendClick", $"Error getting current mouse position...");
            }
            else
            {
                Vlog.Instance.Debug(className, "SendClick", $"Current mouse position is ({preMousePosition.x},{preMousePosition.y})");
            }

            // The virtual screen spans all monitors, and its origin can be negative when a monitor
            // sits left of or above the primary one.
            int vdX = GetSystemMetrics(SM_XVIRTUALSCREEN);
            int vdY = GetSystemMetrics(SM_YVIRTUALSCREEN);
            int vdWidth = GetSystemMetrics(SM_CXVIRTUALSCREEN);
            int vdHeight = GetSystemMetrics(SM_CYVIRTUALSCREEN);

            Vlog.Instance.Debug(className, "SendClick", $"VirtualDesktop: ({vdX},{vdY},{vdWidth},{vdHeight})");

            // ABSOLUTE requires that the dX and dY values be given in a normalized space
            // with the 0-point being the virtual screen.
            if (newX != null || newY != null)
            {
                // NOTE: We can't use SM_CXSCREEN/SM_CYSCREEN here because they are incorrect unless
                // the user has enabled the Local Group Policy "Turn off Display Scaling on high DPI settings",
                // which is a registry setting under HKLM\Software\Microsoft\Windows\CurrentVersion\Policies\System - DpiSettingsDisabled
                
                int dx = Convert.ToInt32(65535d * ((newX ?? preMousePosition.x) - vdX) / vdWidth); // dx is a value [0...0xFFFF] (i.e., [0...65535])
                // Worked example for both axes: with the virtual screen at x = -1920 and width
                // 3840, a target x of 0 gives 65535 × 1920 / 3840 = 32767.5, which Convert.ToInt32
                // rounds to the even 32768. The y value follows the same formula with the vertical
                // metrics.
                int dy = Convert.ToInt32(65535d * ((newY ?? preMousePosition.y) - vdY) / vdHeight); // dy is a value [0...0xFFFF] (i.e., [0...65535])
               
                Vlog.Instance.Info(className, "SendClick", $"Preparing input: move mouse position to ({newX},{newY}) => ({dx},{dy})");

                // ABSOLUTE together with VIRTUALDESK maps 0–65535 across the whole virtual screen
                // rather than only the primary monitor.
                INPUT preInput = new INPUT
                {
                    type = (uint)InputType.INPUT_MOUSE,
                    u = new InputUnion
                    {
                        mi = new MOUSEINPUT
                        {
                            dx = dx,
                            dy = dy,
                            mouseData = 0,
                            dwFlags = (uint)(MouseEventFlags.MOVE | MouseEventFlags.ABSOLUTE | MouseEventFlags.VIRTUALDESK),
                            time = 0,
                            dwExtraInfo = Native.GetMessageExtraInfo()
                        }
                    }
                };
                inputs.Add(preInput);
            }

            // Down and up carry no MOVE flag, so their zero dx/dy are ignored and the click lands
            // wherever the preceding move left the pointer.
            MouseEventFlags[] mouseClickFlags = new[] { MouseEventFlags.LEFTDOWN, MouseEventFlags.LEFTUP };

            Vlog.Instance.Info(className, "SendClick", $"Preparing input: click mouse");
            foreach (MouseEventFlags flag in mouseClickFlags)
            {
                INPUT input = new INPUT
                {
                    type = (uint)InputType.INPUT_MOUSE,
                    u = new InputUnion
                    {
                        mi = new MOUSEINPUT
                        {
                            dx = 0, // 0 is a valid neutral value - required for UP/DOWN events.
                            dy = 0, // 0 is a valid neutral value - required for UP/DOWN events.
                            mouseData = 0,
                            dwFlags = (uint)flag,
                            time = 0,
                            dwExtraInfo = Native.GetMessageExtraInfo(),
                        }
                    }
                };

                inputs.Add(input);
            }

            // The return move applies the same normalization to the position read at the start,
            // and it is queued after the button release.
            if (restorePosition)
            {
                int playbackX = Convert.ToInt32(65535d * (preMousePosition.x - vdX) / vdWidth); // dx is a value [0...0xFFFF] (i.e., [0...65535])
                int playbackY = Convert.ToInt32(65535d * (preMousePosition.y - vdY) / vdHeight); // dy is a value [0...0xFFFF] (i.e., [0...65535])
                Vlog.Instance.Info(className, "SendClick", $"Preparing input: move mouse position back to ({preMousePosition.x},{preMousePosition.y}) => ({playbackX},{playbackY})");
                
                INPUT playbackInput = new INPUT
                {
                    type = (uint)InputType.INPUT_MOUSE,
                    u = new InputUnion
                    {
                        mi = new MOUSEINPUT
                        {
                            dx = playbackX,
                            dy = playbackY,
                            mouseData = 0,
                            dwFlags = (uint)(MouseEventFlags.MOVE | MouseEventFlags.ABSOLUTE | MouseEventFlags.VIRTUALDESK),
                            time = 0,
                            dwExtraInfo = Native.GetMessageExtraInfo()
                        }
                    }
                };
                inputs.Add(playbackInput);
            }

            Vlog.Instance.Info(className, "SendClick", $"Sending inputs...");
            // All queued events, between two and four, go out in one call, so no other input can
            // be inserted between the move, the click and the return.
            SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf(typeof(INPUT)));

            // Restore our ponderous brethren
            if (changedThreadDpiAwareness)
            {
                // Only a context this method changed is restored, and a thread that was already
                // aware is never touched.
                Native.SetThreadDpiAwarenessContext(oldThreadDpiAwarenessContext);
            }
        }
    }
}
