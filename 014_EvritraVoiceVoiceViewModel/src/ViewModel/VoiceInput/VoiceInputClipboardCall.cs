/*
 * Types recognized text into whichever window has focus by putting it on the clipboard and sending
 * Ctrl+V, and keeps a copy of the user's clipboard so it can be put back. Init copies every native
 * format of the current clipboard into a private DataObject. CaretTextEnterClip then overwrites
 * the clipboard and pastes. Recovery writes the saved copy back and drops it, so a saved state is
 * restored at most once. isRegHotKey tests whether a hotkey combination is free and records the
 * answer in the shared IsUseHotKey flag. All state is static and shared by every caller.
 */
using System;
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceViewModel.ViewModel.VoiceInput
{
    public static class VoiceInputClipboardCall
    {
       
        /// <summary>
        /// Set only by isRegHotKey: true when the last tested combination could be registered,
        /// false when it could not.
        /// </summary>
        public static bool IsUseHotKey = false;
        /// <summary>
        /// Mirrors the Win32 GUITHREADINFO layout field for field, so field order and types must
        /// stay as they are; cbSize must hold the struct's size before GetGUIThreadInfo is called.
        /// </summary>
        private struct GUITHREADINFO
        {
            public int cbSize;
            public int flags;
            public IntPtr hwndActive;
            public IntPtr hwndFocus;
            public IntPtr hwndCapture;
            public IntPtr hwndMenuOwner;
            public IntPtr hwndMoveSize;
            public IntPtr hwndCaret;
            public RECT rectCaret;
        }
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }


        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern void ClientToScreen(IntPtr hWnd, ref System.Drawing.Point p);

        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool GetGUIThreadInfo(uint idThread, ref GUITHREADINFO lpgui);


        /// <summary>
        /// The clipboard copy taken by Init. It is null when nothing was saved or after Recovery
        /// has restored it.
        /// </summary>
        private static System.Windows.IDataObject ClipboardData;

        [DllImport("user32.dll")]  
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int SendMessage(IntPtr hWnd, int Msg, uint wParam, uint lParam);

        const int WM_CHAR = 0x0102;
        const int WM_SETTEXT = 0x000C;

        public static void Init()
        {
            try
            {
                //do clipboard recovery when restore chinese sush as "初始化"
                System.Windows.IDataObject source = System.Windows.Clipboard.GetDataObject();
                // copy stays null when the clipboard has no data object, which leaves Recovery
                // with nothing to restore.
                System.Windows.DataObject copy = null;
                if (source != null)
                {
                    copy = new System.Windows.DataObject();
                    // Only native formats are listed, and each is read without conversion, so the
                    // copy holds what the owning program placed there and no derived formats.
                    foreach (string format in source.GetFormats(false))
                    {
                        // A format that can't be read is logged and skipped, so one failing format
                        // does not lose the others.
                        try
                        {
                            object data = source.GetData(format, false);
                            if (data != null)
                            {
                                copy.SetData(format, data, false);
                            }
                        }
                        catch (Exception formatEx)
                        {
                            Logger.Instance.Error("VoiceInputClipboardCall", "Init", "Format {0} Exception:{1}", format, formatEx.Message);
                        }
                    }
                }
                ClipboardData = copy;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VoiceInputClipboardCall", "Init", "Exception:{0}", ex.Message);
            }
        }

        public static Type GetCurrentClipboardDataType()
        {
            Logger.Instance.Info("VoiceInputClipboardCall", "GetCurrentClipboardDataType", "Begin");

            // Returns the runtime type of the data object itself, not the type of the data inside
            // it; any exception here reaches the caller.
            Type clipboardDataType = System.Windows.Clipboard.GetDataObject().GetType();

            Logger.Instance.Info("VoiceInputClipboardCall", "GetCurrentClipboardDataType", "End and clipboard data type is {0}", clipboardDataType);

            return clipboardDataType;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers fsModifiers, Keys vk);
        [DllImport("user32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Bit values match the Win32 MOD_ flags, so they combine with |; Ctrl | Shift gives 6.
        /// </summary>
        [Flags()]
        public enum KeyModifiers : int
        {
            None = 0,
            Alt = 1,
            Ctrl = 2,
            Shift = 4,
            WindowsKey = 8
        }

        /// <summary>
        /// Clearing ClipboardData after a restore means a second call does nothing until Init runs
        /// again. If SetDataObject throws, the copy is kept and the error is logged.
        /// </summary>
        public static void Recovery()
        {
            try
            {
                if (ClipboardData != null)
                {
                    System.Windows.Clipboard.SetDataObject(ClipboardData);
                    ClipboardData = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VoiceInputClipboardCall", "StartRecovery", "Exception:{0}", ex.Message);
            }

        }

        /// <summary>
        /// set value and send ctrl+v to simulate paste on specific window.
        /// </summary>
        /// <param name="param"></param>
        public static void CaretTextEnterClip(string param)
        {
   
            // The text replaces whatever was on the clipboard, so callers keep the user's
            // clipboard by calling Init before this and Recovery after it. SendWait returns only
            // after the keystrokes have been processed.
            try
            {
                System.Windows.Clipboard.SetDataObject(param);
                SendKeys.SendWait("^v");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("VoiceInputClipboardCall", "StartCaretTextEnterClip", "Exception:{0}", ex.Message);
            }

            
        }

        #region dead stop

        /// <summary>
        /// invoke win message api
        /// </summary>
        /// <param name="param"></param>
        public static void CaretTextEnterSendMsg(string param)
        {
            // Thread id 0 asks for the foreground thread's GUI state, so hwndFocus is the control
            // with keyboard focus in the foreground window.
            GUITHREADINFO gui_thread_info = new GUITHREADINFO();

            gui_thread_info.cbSize = Marshal.SizeOf(gui_thread_info);
            GetGUIThreadInfo(0, ref gui_thread_info);
            if (gui_thread_info.hwndFocus != IntPtr.Zero)
            {
                // Each byte of the GB2312 encoding goes out as its own WM_CHAR, so a character
                // encoded in two bytes arrives as two messages.
                var by = Encoding.GetEncoding("GB2312").GetBytes(param);
               
                foreach (var item in by)
                {
                    SendMessage(gui_thread_info.hwndFocus, WM_CHAR, item, 0);
                }
                
            }
        }
        #endregion

        /// <summary>
        /// Works as a test: on success the hotkey is unregistered at once, so nothing stays
        /// registered and only IsUseHotKey records that the combination is free.
        /// </summary>
        public static void isRegHotKey(IntPtr hwnd, int hotKeyId, KeyModifiers keyModifiers, Keys key)
        {
            if (!RegisterHotKey(hwnd, hotKeyId, keyModifiers, key))
            {
                // GetLastWin32Error gives a meaningful code here because the import declares
                // SetLastError = true.
                int errorCode = Marshal.GetLastWin32Error();
                if (errorCode == 1409)//1409 The hotkey has already been registered.
                {
                    Logger.Instance.Error("VoiceInputClipboard", "isRegHotKey", "the hotkey has been occupied.");
                }
                else
                {
                    Logger.Instance.Error("VoiceInputClipboard", "isRegHotKey", "Regist hotkey failed and errorcode is {0}.", errorCode);
                }

                IsUseHotKey = false;
                
            }
           
            else
            {
               UnRegHotKey(hwnd, hotKeyId);
               IsUseHotKey = true;
            }
        }

        private static void UnRegHotKey(IntPtr hwnd, int hotKeyId)
        {
            UnregisterHotKey(hwnd, hotKeyId);
        }
    }

}
