/*
 * Synthesizes keyboard and mouse input for the current desktop through the Win32 SendInput and
 * keybd_event calls. Text goes through SendString as Unicode character events batched into a
 * single SendInput call. Named keys and shortcuts go through KeyDown and KeyUp, which KeyPress,
 * SendBackspace and both KeyCombination overloads build on. A combination holds the requested
 * modifiers down, pauses briefly, taps the main keys and then releases the modifiers. No state is
 * kept between calls, and apart from KeyDown and KeyUp each method sends both the press and the
 * release events it needs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using static Evritra.Voice.ActionEngine.Native;
using Vlog = Evritra.Voice.Common.Logger;

namespace Evritra.Voice.ActionEngine
{
    // ref: http://www.codeproject.com/Articles/3652/Using-SendInput-to-Selective-Play-or-pause-Winamp
    // https://www.codeproject.com/Tips/5255355/How-to-Stop-Windows-Logs-in-C
    public static class SendKeyInput
    {
        public static void SendString(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return;
            }
            // Each UTF-16 code unit becomes two entries, key down then key up, so "hi" yields four
            // INPUT records. A character outside the BMP is sent as its two surrogate halves, each
            // with its own down/up pair.
            List<INPUT> inputs = new List<INPUT>();
            foreach (char c in s)
            {
                foreach (bool keyup in new[] { false, true })
                {
                    // With the UNICODE flag, wVk must be 0 and wScan carries the character itself,
                    // so the text arrives independent of keyboard layout and of any modifier being
                    // held.
                    INPUT input = new INPUT
                    {
                        type = (uint)InputType.INPUT_KEYBOARD,
                        u = new InputUnion
                        {
                            ki = new KEYBDINPUT
                            {
                                wVk = 0,
                                wScan = c,
                                dwFlags = (uint)((KeyEventFlags.UNICODE) |
                                                (keyup ? KeyEventFlags.KEYUP : KeyEventFlags.KEYDOWN)),
                                dwExtraInfo = Native.GetMessageExtraInfo(),

                            }
                        }
                    };
                    inputs.Add(input);
                }
            }
            // Sending the whole list in one call keeps the events contiguous, so other input
            // cannot interleave between the characters.
            SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf(typeof(INPUT)));
        }

        /// <summary>
        /// Batches a left button press, a relative move of 100 by 100 with no ABSOLUTE flag, and a
        /// left release, which drags from the current pointer position.
        /// </summary>
        public static void SendMouseInput(int x, int y)
        {
            List<INPUT> inputs = new List<INPUT>();

            var INPUT_Down = new INPUT
            {
                type = (uint)InputType.INPUT_MOUSE,
                u = new InputUnion
                {
                    mi = new MOUSEINPUT
                    {
                        dwFlags = (uint)MouseEventFlags.LEFTDOWN,
                    }
                }
            };
            var INPUT_Move = new INPUT
            {
                type = (uint)InputType.INPUT_MOUSE,
                u = new InputUnion
                {
                    mi = new MOUSEINPUT
                    {
                        dx = 100,
                        dy = 100,
                        dwFlags = (uint)MouseEventFlags.MOVE,
                    }
                }
            };
            var INPUT_Up = new INPUT
            {
                type = (uint)InputType.INPUT_MOUSE,
                u = new InputUnion
                {
                    mi = new MOUSEINPUT
                    {
                        dwFlags = (uint)MouseEventFlags.LEFTUP,
                    }
                }
            };

            inputs.Add(INPUT_Down);
            inputs.Add(INPUT_Move);
            inputs.Add(INPUT_Up);

            SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf(typeof(INPUT)));
        }

        /// <summary>
        /// Holds the left Windows key while F19 is pressed and released, and releases in reverse
        /// order so Windows is still down when F19 arrives. SendWinF20 does the same with F20.
        /// </summary>
        public static void SendWinF19()
        {
            keybd_event(VK_LWIN, 0, KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
            keybd_event(VK_F19, 0, KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
            keybd_event(VK_F19, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event(VK_LWIN, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, UIntPtr.Zero);
        }

        public static void SendWinF20()
        {
            keybd_event(VK_LWIN, 0, KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
            keybd_event(VK_F20, 0, KEYEVENTF_EXTENDEDKEY, UIntPtr.Zero);
            keybd_event(VK_F20, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event(VK_LWIN, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, UIntPtr.Zero);
        }

        /// <summary>
        /// Only the low byte of the Keys value, the virtual-key code, reaches keybd_event. Modifier
        /// bits such as Keys.Shift are cut off by the cast, so modifiers must be pressed
        /// separately, as KeyCombination does.
        /// </summary>
        public static void KeyDown(Keys key)
        {
            keybd_event((byte)key, 0, 0, default);
        }

        public static void KeyUp(Keys key)
        {
            keybd_event((byte)key, 0, KEYEVENTF_KEYUP, default);
        }

        public static void KeyPress(Keys key)
        {
            KeyDown(key);
            KeyUp(key);
        }

        public static void SendBackspace()
        {
            KeyPress(Keys.Back);
        }

        /// <summary>
        /// Modifiers go down in the order Ctrl, Alt, Shift, Windows and come up in that same order
        /// after the key. The modifierDelay value is in milliseconds and is applied once, between
        /// the last modifier and the key.
        /// </summary>
        public static void KeyCombination(Keys key, bool ctrl = false, bool alt = false, bool shift = false, bool windows = false, int modifierDelay = 1)
        {
            if (ctrl)
            {
                KeyDown(Keys.LControlKey);
            }
            if (alt)
            {
                KeyDown(Keys.LMenu);
            }
            if (shift)
            {
                KeyDown(Keys.LShiftKey);
            }
            if (windows)
            {
                KeyDown(Keys.LWin);
            }

            // In case some computers will lose record for modifier key after 
            // sending the modifier key and main key event together very quickly.
            Thread.Sleep(modifierDelay);
            KeyPress(key);

            if (ctrl)
            {
                KeyUp(Keys.LControlKey);
            }
            if (alt)
            {
                KeyUp(Keys.LMenu);
            }
            if (shift)
            {
                KeyUp(Keys.LShiftKey);
            }
            if (windows)
            {
                KeyUp(Keys.LWin);
            }
        }

        /// <summary>
        /// Each modifier is pressed in list order, then each key is tapped in turn while all
        /// modifiers stay held, and the modifiers are released in list order. An empty modifiers
        /// list still waits modifierDelay before the keys, and a null list throws at its foreach.
        /// </summary>
        public static void KeyCombination(List<Keys> modifiers, List<Keys> keys, int modifierDelay = 1)
        {
            foreach (Keys modifier in modifiers)
            {
                KeyDown(modifier);
            }

            // In case some computers will lose record for modifier key after 
            // sending the modifier key and main key event together very quickly.
            Thread.Sleep(modifierDelay);
            foreach (Keys key in keys)
            {
                KeyPress(key);
            }

            foreach (Keys modifier in modifiers)
            {
                KeyUp(modifier);
            }
        }
    }
}
