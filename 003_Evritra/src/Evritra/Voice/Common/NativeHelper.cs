/*
 * Wraps the Win32 calls the voice component needs. It reads one string from the 64-bit registry
 * view to tell whether a given program is installed, and it launches or uninstalls desktop and UWP
 * apps by writing a command line to the command interpreter. It also exchanges strings between
 * windows with WM_COPYDATA, reports whether the console session is locked, finds monitor DPI and
 * converts between native and WPF rectangles. The launch and uninstall helpers screen their input
 * for shell metacharacters and then pass it to CommandLineExcute, which runs the ComSpec
 * interpreter with redirected streams. For a 32-bit process on 64-bit Windows it turns file system
 * redirection off around the run. The class holds no mutable state beyond its constants, the
 * predefined registry root handles and the class name used as the log source.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows;
using Microsoft.Win32;

using Newtonsoft.Json.Linq;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Sequential layout that mirrors the native structure carried by WM_COPYDATA. lpData is
    /// marshalled as a pointer to a null-terminated single-byte string, so the receiver sees text
    /// rather than raw bytes.
    /// </summary>
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        /// <summary>
        /// SendMessage(int, string) always sets this to zero.
        /// </summary>
        public IntPtr dwData;
        /// <summary>
        /// Byte count of the payload including its terminator. SendMessage(int, string) fills it
        /// with the UTF-8 byte length plus one, and PraseMessage treats zero or less as no message.
        /// </summary>
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }

    public static class NativeHelper
    {
        /// <summary>
        /// Synthesizes a single key press or release for the given virtual key. dwFlags selects key
        /// up or key down.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", EntryPoint = "keybd_event")]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        /// <summary>
        /// Index that GetWindowLong and SetWindowLong use to reach a window's style bits.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int WS_MAXIMIZEBOX = 0x10000;
        /// <summary>
        /// Extended window style bit, kept next to the style constants.
        /// </summary>
        public const int WS_EX_TOOLWINDOW = 0x00000080;

        public const int WM_COPYDATA = 0x004A;//Messaging

        /// <summary>
        /// Modifier flags for RegisterHotKey's controlKey argument. They are combined with OR, so
        /// Ctrl+Alt is MOD_CONTROL | MOD_ALT = 3.
        /// </summary>
        public const int MOD_ALT = 1;
        public const int MOD_CONTROL = 2;
        public const int MOD_SHIFT = 4;
        public const int MOD_WIN = 8;
        /// <summary>
        /// Added to the modifiers so that holding the hotkey down does not post repeated WM_HOTKEY
        /// messages.
        /// </summary>
        public const int MOD_NOREPEAT = 0x4000;
        /// <summary>
        /// Message posted to the window passed to RegisterHotKey, with wParam carrying the id it
        /// was registered under.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;

        public const int WM_DPICHANGED = 0x02E0;//https://msdn.microsoft.com/en-us/library/windows/desktop/dn312080(v=vs.85).aspx
        /// <summary>
        /// Sent to top-level windows when the display resolution changes.
        /// </summary>
        public const int WM_DISPLAYCHANGE = 0x007E;       

        /// <summary>
        /// Source name passed to every Logger call in this class.
        /// </summary>
        static string ClassName = typeof(NativeHelper).Name;

        /// <summary>
        /// Characters that cmd or PowerShell treat as syntax, quoting, variable expansion or a line
        /// end. UninstallUWP refuses any package name containing one of them.
        /// </summary>
        private static readonly char[] UnsafeCommandChars = { '&', '|', '<', '>', '^', '"', '%', '(', ')', ';', '`', '$', '\'', '\r', '\n' };

        /// <summary>
        /// Fixed handle values for the predefined registry roots. TransferKeyName maps a root name
        /// to one of these, and RegOpenKeyEx accepts them as its parent key.
        /// </summary>
        private static UIntPtr HKEY_CLASSES_ROOT = (UIntPtr)(0x80000000);
        private static UIntPtr HKEY_CURRENT_USER = (UIntPtr)(0x80000001);
        private static UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)(0x80000002);
        private static UIntPtr HKEY_USERS = (UIntPtr)(0x80000003);
        private static UIntPtr HKEY_CURRENT_CONFIG = (UIntPtr)(0x80000005);

        /// <summary>
        /// Turns off WOW64 file system redirection for the calling thread. ptr receives the
        /// previous state, which must be handed back to Wow64RevertWow64FsRedirection on the same
        /// thread.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "Wow64DisableWow64FsRedirection")]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "Wow64RevertWow64FsRedirection")]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        /// <summary>
        /// Returns a Win32 status code, where 0 means success. samDesired is the access mask, and
        /// phkResult receives the opened key handle.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegOpenKeyEx(
            UIntPtr hKey,
            string lpSubKey,
            uint ulOptions,
            int samDesired,
            out IntPtr phkResult);

        /// <summary>
        /// Stops registry reflection for the given key. Get64BitRegistryKey pairs it with
        /// RegEnableReflectionKey around the value read.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Advapi32.dll", EntryPoint = "RegDisableReflectionKey", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern long RegDisableReflectionKey(IntPtr hKey);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Advapi32.dll", EntryPoint = "RegEnableReflectionKey", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern long RegEnableReflectionKey(IntPtr hKey);

        /// <summary>
        /// lpcbData is the buffer size in bytes on input and receives the number of bytes written.
        /// lpType receives the registry value type.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto, SetLastError = true)]
        // ref Microsoft.Win32.UnsafeNativeMethods.RegQueryValueEx(SafeRegistryHandle hKey, String lpValueName, Int32[] lpReserved, ref Int32 lpType, Byte[] lpData, ref Int32 lpcbData)
        static extern int RegQueryValueEx(IntPtr hKey,
           string lpValueName, int lpReserved, out uint lpType,
           StringBuilder lpData, ref uint lpcbData);

        /// <summary>
        /// Reads one value as a string from the 64-bit registry view, even in a 32-bit process, and
        /// returns it trimmed. An exception is logged and yields null. Callers test the result with
        /// string.IsNullOrEmpty.
        /// </summary>
        public static string Get64BitRegistryKey(string parentKeyName, string subKeyName, string keyName)
        {
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Begin");
			
			// The mask combines query access with the WOW64 flag (0x0001 | 0x0100 = 0x0101). The
			// flag makes a 32-bit process open the native 64-bit view instead of the redirected
			// one.
			int KEY_QUERY_VALUE = 0x0001;
            int KEY_WOW64_64KEY = 0x0100;

            int quatavikOption = KEY_QUERY_VALUE | KEY_WOW64_64KEY;
            try
            {
                // Any name other than the five exact root names, including a different case, falls
                // back to HKEY_CLASSES_ROOT.
                UIntPtr quatavikParentKeyName = TransferKeyName(parentKeyName);
                IntPtr hkey = IntPtr.Zero;

                // The buffer starts as 1024 spaces and the same count is passed as its size. Trim
                // at the end strips whatever padding is left.
                StringBuilder outKeyName = new StringBuilder("".PadLeft(1024));
                uint outKeyNameLength = 1024;
                uint type = 0;

                IntPtr ptr = IntPtr.Zero;
                // The open and query run only when disabling redirection succeeds. If that call
                // fails, nothing is read and the padded buffer trims away.
                if (Wow64DisableWow64FsRedirection(ref ptr))
                {
                    RegOpenKeyEx(quatavikParentKeyName, subKeyName, 0, quatavikOption, out hkey);
                    // Reflection stays off only for the duration of the query and is switched back
                    // on right after it.
                    RegDisableReflectionKey(hkey);
                    RegQueryValueEx(hkey, keyName, 0, out type, outKeyName, ref outKeyNameLength);
                    RegEnableReflectionKey(hkey);
                }
                // This runs whether or not the disable succeeded. In the failed case it receives
                // the unchanged zero value.
                Wow64RevertWow64FsRedirection(ptr);

                return outKeyName.ToString().Trim();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Failed for {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns true when a DisplayVersion string is found under a fixed uninstall entry. The
        /// 64-bit key is checked first, then the 32-bit copy under WOW6432Node.
        /// </summary>
        public static bool GetIsQuatavikInstalled()
        {
            Logger.Instance.Info(ClassName, MethodBase.GetCurrentMethod().Name, "Begin");

            string quatavikParent = "HKEY_LOCAL_MACHINE";
            string quatavikSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{48965890-800B-4F49-B999-73CB55D82936}";
            string quatavikKeyName = "DisplayVersion";
            string quatavikVersion = NativeHelper.Get64BitRegistryKey(quatavikParent, quatavikSubKey, quatavikKeyName);
            if (string.IsNullOrEmpty(quatavikVersion))
            {
                // This fallback is reached when the first lookup returns null or empty. It looks
                // in the registry branch where 32-bit installers place their uninstall entries.
                string quatavikSubKey2 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{48965890-800B-4F49-B999-73CB55D82936}";
                quatavikVersion = NativeHelper.Get64BitRegistryKey(quatavikParent, quatavikSubKey2, quatavikKeyName);
            }

            Logger.Instance.Info(ClassName, MethodBase.GetCurrentMethod().Name, "End and lvaversion is {0}", quatavikVersion);
            // Any non-empty version string counts as installed. The version's value is not
            // otherwise checked.
            if (string.IsNullOrEmpty(quatavikVersion))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds a top-level window by class name, title or both. The call returns a zero handle
        /// when no window matches.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Returns the id of the thread that created the window and writes the owning process id to
        /// ID.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", EntryPoint = "GetWindowThreadProcessId", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// Overload used for WM_COPYDATA. The structure is passed by reference so lParam points at
        /// it for the duration of the synchronous call.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);        

        /// <summary>
        /// General overload for messages whose parameters are plain integers.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr handle, UInt32 message, int wParam, int lParam);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("shlwapi.dll", BestFitMapping = false, CharSet = CharSet.Unicode, ExactSpelling = true, ThrowOnUnmappableChar = true)]
        public static extern int SHLoadIndirectString([MarshalAs(UnmanagedType.LPWStr)] string pszSource, StringBuilder pszOutBuf, int cchOutBuf, IntPtr ppvReserved);

        /// <summary>
        /// Registers a system-wide hotkey. controlKey takes the MOD_* flags and virtualKey the key
        /// code, and WM_HOTKEY is then posted to hwnd with this id.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", EntryPoint = "RegisterHotKey")]
        public static extern bool RegisterHotKey(IntPtr hwnd, int id, uint controlKey, uint virtualKey);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", EntryPoint = "UnregisterHotKey")]
        public static extern bool UnregisterHotKey(IntPtr hwnd, int id);

        /// <summary>
        /// Reads the window attribute selected by nIndex, for example the style bits through
        /// GWL_STYLE.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Returns the id of the session attached to the physical console.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", EntryPoint = "WTSGetActiveConsoleSessionId")]
        private static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// On success, ppBuffer points to memory allocated by the system, which must be released
        /// with WTSFreeMemory.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Wtsapi32.dll", EntryPoint = "WTSQuerySessionInformationW")]
        private static extern bool WTSQuerySessionInformationW(
             IntPtr hServer,
             uint sessionId,
             WTSInfoClass wtsInfoClass,
             out IntPtr ppBuffer,
             out uint pBytesReturned);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Wtsapi32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern void WTSFreeMemory(
            IntPtr memory);

        /// <summary>
        /// A zero server handle means the local machine.
        /// </summary>
        static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        /// <summary>
        /// GetDpi uses DEFAULTTONEAREST, so a point outside every screen still resolves to the
        /// closest monitor instead of a zero handle.
        /// </summary>
        public enum MonitorOptions : uint
        {
            MONITOR_DEFAULTTONULL = 0x00000000,
            MONITOR_DEFAULTTOPRIMARY = 0x00000001,
            MONITOR_DEFAULTTONEAREST = 0x00000002
        }

        public enum MONITOR_DPI_TYPE : int
        {
            MDT_Effective_DPI = 0,
            MDT_Angular_DPI = 1,
            MDT_Raw_DPI = 2,
            MDT_Default = MDT_Effective_DPI
        }

        /// <summary>
        /// Field order x then y matches the native POINT, which MonitorFromPoint receives by value.
        /// </summary>
        public struct POINT
        {
            public int x, y;
        }

        /// <summary>
        /// Unicode layout of the extended session information. Each fixed-length string field is
        /// sized one above its length constant to hold the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WTSINFOEX_LEVEL1_W
        {
            public const int WINSTATIONNAME_LENGTH = 32;
            public const int DOMAIN_LENGTH = 17;
            public const int USERNAME_LENGTH = 20;

            public uint SessionId;
            public WTS_CONNECTSTATE_CLASS SessionState;
            /// <summary>
            /// GetLogonState compares this against WTS_SESSIONSTATE_LOCK to decide whether the
            /// session is locked.
            /// </summary>
            public WtsInfoSessionFlags SessionFlags;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NativeHelper.WTSINFOEX_LEVEL1_W.WINSTATIONNAME_LENGTH + 1)]
            public string WinStationName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NativeHelper.WTSINFOEX_LEVEL1_W.USERNAME_LENGTH + 1)]
            public string UserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NativeHelper.WTSINFOEX_LEVEL1_W.DOMAIN_LENGTH + 1)]
            public string DomainName;
            /// <summary>
            /// Raw FILETIME values, counting 100-nanosecond intervals since 1601 UTC. The
            /// properties below convert them to DateTime.
            /// </summary>
            public long LogonTimeUTCRaw;
            public long ConnectTimeUTCRaw;
            public long DisconnectTimeUTCRaw;
            public long LastInputTimeUTCRaw;
            public long CurrentTimeUTCRaw;

            public int IncomingBytes;
            public int OutgoingBytes;
            public int IncomingFrames;
            public int OutgoingFrames;
            public int IncomingCompressedBytes;
            public int OutgoingCompressedBytes;

            public DateTime ConnectTimeUTC => System.DateTime.FromFileTimeUtc(this.ConnectTimeUTCRaw);
            public DateTime DisconnectTimeUTC => System.DateTime.FromFileTimeUtc(this.DisconnectTimeUTCRaw);
            public DateTime LastInputTimeUTC => System.DateTime.FromFileTimeUtc(this.LastInputTimeUTCRaw);
            public DateTime LogonTimeUTC => System.DateTime.FromFileTimeUtc(this.LogonTimeUTCRaw);
            public DateTime CurrentTimeUTC => System.DateTime.FromFileTimeUtc(this.CurrentTimeUTCRaw);
        }

        /// <summary>
        /// The level number is followed by the union of level-specific data. Level1 is the only
        /// level defined here.
        /// </summary>
        private struct WTSINFOEXW
        {
            public const int Level1 = 1;
            public int Level;
            public WTSINFOEX_LEVEL_W Data;
        }

        /// <summary>
        /// Explicit layout at offset zero reproduces a native union that has a single member.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct WTSINFOEX_LEVEL_W
        {
            [FieldOffset(0)]
            public WTSINFOEX_LEVEL1_W WTSInfoExLevel1;
        }

        /// <summary>
        /// The values come from declaration order starting at zero, so members must not be
        /// reordered. WTSSessionInfoEx, used by GetLogonState, is 25.
        /// </summary>
        private enum WTSInfoClass
        {
            WTSInitialProgram,  //A null-terminated string that contains the name of the initial program that Remote Desktop Services runs when the user logs on.
            WTSApplicationName, //A null-terminated string that contains the published name of the application that the session is running.
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,       //A 32-bit unsigned integer that contains the session identifier.
            WTSUserName,        //A null-terminated string that contains the name of the user associated with the session.
            WTSWinStationName,  //A null-terminated string that contains the name of the Remote Desktop Services session.
            WTSDomainName,      //A null-terminated string that contains the name of the domain to which the logged-on user belongs.
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,     //The time at which a user logged on, in FILETIME format.
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession
        }

        /// <summary>
        /// Declaration order gives WTSActive the value 0, which GetLogonState compares against.
        /// </summary>
        private enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,          //A user is logged on to the WinStation and the WinStation is not disconnected.
            WTSConnected,       //A WinStation is in the process of connecting to a client (see the following Remarks section).
            WTSConnectQuery,    //The WinStation is in the process of connecting to a client (see the following Remarks section).
            WTSShadow,          //The WinStation is shadowing another WinStation.
            WTSDisconnected,    //The WinStation is active but the client is disconnected.
            WTSIdle,            //The WinStation is waiting for a client to connect.
            WTSListen,          //The WinStation is listening for a connection.
            WTSReset,           //The WinStation is being reset.
            WTSDown,            //The WinStation is down due to an error.
            WTSInit             //The WinStation is initializing.
        }

        /// <summary>
        /// Here the lock state is 0 and the unlock state is 1, so a zero flag value reads as
        /// locked.
        /// </summary>
        private enum WtsInfoSessionFlags : uint
        {
            WTS_SESSIONSTATE_UNKNOWN = 0xFFFFFFFF,
            WTS_SESSIONSTATE_LOCK = 0,
            WTS_SESSIONSTATE_UNLOCK = 1
        }

        /// <summary>
        /// Screen edge for an app bar, numbered 0 to 3 in declaration order.
        /// </summary>
        public enum ABE_Edge : uint
        {
            ABE_LEFT,
            ABE_TOP,
            ABE_RIGHT,
            ABE_BOTTOM
        }

        /// <summary>
        /// Message codes for SHAppBarMessage, numbered 0 to 9 in declaration order.
        /// </summary>
        public enum ABM_Message : uint
        {
            New,
            Remove,
            QueryPos,
            SetPos,
            GetState,
            GetTaskbarPos,
            Activate,
            GetAutoHideBar,
            SetAutoHideBar,
            WindowPosChanged
        }

        /// <summary>
        /// The match is exact and case-sensitive. A null or unknown name takes the default branch
        /// and yields HKEY_CLASSES_ROOT.
        /// </summary>
        private static UIntPtr TransferKeyName(string keyName)
        {
            switch (keyName)
            {
                case "HKEY_CLASSES_ROOT":
                    return HKEY_CLASSES_ROOT;
                case "HKEY_CURRENT_USER":
                    return HKEY_CURRENT_USER;
                case "HKEY_LOCAL_MACHINE":
                    return HKEY_LOCAL_MACHINE;
                case "HKEY_USERS":
                    return HKEY_USERS;
                case "HKEY_CURRENT_CONFIG":
                    return HKEY_CURRENT_CONFIG;
                default:
                    return HKEY_CLASSES_ROOT;
            }
        }

        /// <summary>
        /// 启动Desktop类型的程序
        /// </summary>
        /// <param name="lnkPath">lnk path</param>
        /// <returns>bool</returns>
        public static bool LaunchDesktopApp(string lnkPath, string param = null)
        {
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Begin, lnkPath is: {0}, param is: {1}", lnkPath, param);

            bool result = false;
            try
            {
                // Each part is wrapped in quotes below. An embedded quote would close that quoted
                // token and let the rest be parsed by cmd, and a line break would end the line
                // written to cmd's input, so either one causes a refusal.
                if ((lnkPath != null && lnkPath.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
                    || (param != null && param.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0))
                {
                    Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "End, error as lnkPath or param contains invalid characters");
                    return false;
                }

                // For lnkPath C:\a b.lnk and param -x, the command becomes "C:\a b.lnk" "-x". cmd
                // then opens the shortcut through its file association.
                string lnkPathCmd = string.Format("\"{0}\"", lnkPath);
                if (!string.IsNullOrEmpty(param))
                {
                    lnkPathCmd = string.Format("{0} \"{1}\"", lnkPathCmd, param);
                }

                Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "cmd Command is: {0}", lnkPathCmd);

                string output = "";
                // The captured output is discarded. The result only reports whether the
                // interpreter wrote anything to standard error.
                result = NativeHelper.CommandLineExcute(lnkPathCmd, ref output);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occur, Message is: {0}", e.Message);
                result = false;
            }

            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "End, result is {0}", result);
            return result;
        }

        /// <summary>
        /// 卸载Desktop类型的程序
        /// </summary>
        /// <param name="uninstallPath">"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Microsoft Visual Studio 2015\Uninstall Microsoft Visual Studio 2015"</param>
        /// <returns>bool</returns>
        public static bool UninstallDesktopApp(string uninstallPath, string param = null)
        {
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Begin, Uninstall Path is: {0}, param is: {1}", uninstallPath, param);   
			
            bool result = false;
            try
            {
                string realCommand = uninstallPath;
                if (!uninstallPath.StartsWith("\""))
                {
                    int pathStart = uninstallPath.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                    if (pathStart >= 0)
                    {
                        string executePath = uninstallPath.Substring(0, pathStart + 4);
                        realCommand = uninstallPath.Replace(executePath, string.Format("\"{0}\"", executePath));
                    }
                }

                if (!string.IsNullOrEmpty(param))
                {
                    // The parameter is appended as is, without quotes, so it is screened together
                    // with the path by the check below.
                    realCommand = string.Format("{0} {1}", realCommand, param);
                }

                // The check runs on the assembled command so that the parameter is screened too,
                // while metacharacters inside the quoted executable path are still allowed.
                if (HasUnquotedCommandChars(realCommand))
                {
                    Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "End, error as uninstallPath or param contains invalid characters");
                    return false;
                }

                Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "cmd Command is: {0}", realCommand);

                string output = "";
                result = NativeHelper.CommandLineExcute(realCommand, ref output);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occur, Message is: {0}", e.Message);
                result = false;
            }

            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "End, result is {0}", result);
            return result;
        }

        /// <summary>
        /// Scans left to right and toggles a quoted state at each double quote. &amp;, |, &lt;,
        /// &gt; and ^ outside quotes make the command unsafe, and so does a line break anywhere.
        /// For example, "a&amp;b.exe" /S passes, while a.exe &amp; del x fails. After an unmatched
        /// quote, the rest of the string counts as quoted.
        /// </summary>
        private static bool HasUnquotedCommandChars(string command)
        {
            bool inQuotes = false;
            foreach (char c in command)
            {
                if (c == '\r' || c == '\n')
                {
                    return true;
                }
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes && (c == '&' || c == '|' || c == '<' || c == '>' || c == '^'))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 卸载UWP程序
        /// </summary>
        /// <param name="packageFullName">The package to remove. This parameter specifies the full name of the package. To obtain an app's full name, use the Get-AppxPackage cmdlet. Wildcards are permitted.</param>
        /// <returns>bool</returns>
        public static bool UninstallUWP(string packageFullName)
        {
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Begin, packageFullName={0}", packageFullName);

            bool result = false;
            try
            {
                // A null or empty name skips the check, which leaves Remove-AppxPackage with no
                // argument.
                if (!string.IsNullOrEmpty(packageFullName) && packageFullName.IndexOfAny(UnsafeCommandChars) >= 0)
                {
                    Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "End, error as packageFullName contains invalid characters");
                    return false;
                }

                string command = string.Format("PowerShell Remove-AppxPackage {0}", packageFullName);

                string output = "";
                result = CommandLineExcute(command, ref output);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occur, Message is: {0}", e.Message);
                result = false;
            }

            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "End, result={0}", result);
            return result;
        }

        /// <summary>
        /// Runs one command line in the ComSpec interpreter and returns true when it produced no
        /// standard error output. The exit code is not consulted. On success, output receives the
        /// text printed after the echoed command. An empty command or an exception returns false.
        /// </summary>
        public static bool CommandLineExcute(string command, ref string output)
        {
            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Begin, command={0}", command);

            bool result = false;
            try
            {
                if (string.IsNullOrEmpty(command))
                {
                    Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "End, error as command=null");
                    return result;
                }
                IntPtr ptr = IntPtr.Zero;
                // For a 32-bit process on 64-bit Windows, redirection is turned off so that
                // System32 paths used by the interpreter and the command resolve to the native
                // 64-bit directory. The matching revert below uses the same condition and state.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    Wow64DisableWow64FsRedirection(ref ptr);
                }

                string tmpStr = Environment.GetEnvironmentVariable("ComSpec");
                Process p = new Process();
                p.StartInfo.FileName = tmpStr;
                // UseShellExecute must be false for the standard streams to be redirected.
                p.StartInfo.UseShellExecute = false;        //是否使用操作系统shell启动
                p.StartInfo.RedirectStandardInput = true;   //接受来自调用程序的输入信息
                p.StartInfo.RedirectStandardOutput = true;  //由调用程序获取输出信息
                p.StartInfo.RedirectStandardError = true;   //重定向标准错误输出
                p.StartInfo.CreateNoWindow = true;          //不显示程序窗口

                p.Start();

                // Appending "&exit" makes the interpreter quit after the command. Without it, cmd
                // would wait for more input and ReadToEnd on standard output would never return.
                string outputCommand = command + "&exit";
                p.StandardInput.WriteLine(outputCommand);
                p.StandardInput.AutoFlush = true;
                // Standard error is read in the background while standard output is read to the end.
                var errTask = p.StandardError.ReadToEndAsync();
                string commandOutput = p.StandardOutput.ReadToEnd();
                Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "cmd Output is: {0}", commandOutput);

                // Result blocks until the error stream closes, which happens once the interpreter
                // exits.
                string commandErrOutput = errTask.Result;
                Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "cmd ErrorOutput is: {0}", commandErrOutput);

                p.WaitForExit();
                p.Close();
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    Wow64RevertWow64FsRedirection(ptr);
                }

                // Success means nothing at all arrived on standard error, even if the command
                // itself reported failure only through its output.
                if (string.IsNullOrEmpty(commandErrOutput))
                {
                    result = true;
                    // cmd echoes the input line after its prompt, so the useful output starts
                    // right after the echoed command. For example, "C:\>echo hi&exit\r\nhi\r\n"
                    // gives "hi". Line breaks are removed, which joins multi-line output into one
                    // string. If the echo is not found, output keeps the caller's value.
                    if (!string.IsNullOrEmpty(commandOutput) && commandOutput.Contains(outputCommand))
                    {
                        output = commandOutput.Substring(commandOutput.IndexOf(outputCommand) + outputCommand.Length);
                        output = output.Replace("\r\n", "");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occur, Message is: {0}", e.Message);
                return false;
            }

            Logger.Instance.Info(ClassName, System.Reflection.MethodBase.GetCurrentMethod().Name, "End, result={0}", result);
            return result;
        }

        public static bool TryLoadIndirectString(string indirectString, out string value)
        {
            //"@{Microsoft.DesktopAppInstaller_2018.12.19.0_neutral_~_8wekyb3d8bbwe?ms-resource://Microsoft.DesktopAppInstaller/
            //Files/Resources/lv/AppInstaller.ResourceKeys/LicenseAgreementHeader/Text}"
            bool result = false;
            // An empty result is treated as failure, because LoadIndirectString returns the buffer
            // text without checking the call's result code.
            string loadValue = LoadIndirectString(indirectString);
            if (string.IsNullOrEmpty(loadValue))
            {
                result = false;
                value = null;
            }
            else
            {
                result = true;
                value = loadValue;
            }

            return result;
        }

        public static string LoadIndirectString(string indirectString)
        {
            /*
            Support:
            . SHLoadIndirectString function
                https://docs.microsoft.com/en-us/windows/desktop/api/shlwapi/nf-shlwapi-shloadindirectstring
            */
            StringBuilder sb = new StringBuilder(1024);
            // The HRESULT is ignored, and the buffer's capacity of 1024 characters is passed as
            // its size. Text longer than that cannot be returned in full.
            SHLoadIndirectString(indirectString, sb, sb.Capacity, IntPtr.Zero);
            return sb.ToString();
        }

        /// <summary>
        /// Sends a string to another window as WM_COPYDATA and returns the receiver's reply, or 0
        /// if an exception occurs. The call is synchronous, and the marshalled text exists only
        /// until it returns.
        /// </summary>
        public static int SendMessage(int hWnd, string message)
        {
            try
            {
                if (message == null)
                {
                    // Null becomes an empty string, so an empty message still goes out with cbData
                    // of 1.
                    message = "";
                }

                int length = System.Text.Encoding.UTF8.GetBytes(message).Length;
                COPYDATASTRUCT cds;
                cds.dwData = (IntPtr)0;
                // Byte length plus one for the terminator. For example, "abc" has 3 UTF-8 bytes
                // and gives 4.
                cds.cbData = length + 1;
                cds.lpData = message;

                return NativeHelper.SendMessage(hWnd, NativeHelper.WM_COPYDATA, 0, ref cds);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, MethodBase.GetCurrentMethod().Name, "Failed for {0}", e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Reads the string from a received WM_COPYDATA lParam. It must run while that message is
        /// being handled, because the sender's data is valid only during the call. A cbData of zero
        /// or less returns null.
        /// </summary>
        public static string PraseMessage(IntPtr lParam)
        {
            COPYDATASTRUCT mystr = new COPYDATASTRUCT();
            mystr = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
            if (mystr.cbData > 0)
            {
                return mystr.lpData;
            }
            return null;
        }

        /// <summary>
        /// Reports the console session's state. The starting value is kept when the console session
        /// id is 0 or the query yields no buffer.
        /// </summary>
        public static LogonState GetLogonState()
        {
            LogonState result = LogonState.LockScreen_NoLoggedIn;

            uint activeConsoleSessionId = NativeHelper.WTSGetActiveConsoleSessionId();
            // Session 0 is the services session, so it is not treated as an interactive logon.
            if (activeConsoleSessionId != 0)
            {
                IntPtr ptr;
                uint num2;
                // The boolean result is not used. The buffer pointer is checked instead.
                NativeHelper.WTSQuerySessionInformationW(WTS_CURRENT_SERVER_HANDLE, activeConsoleSessionId, WTSInfoClass.WTSSessionInfoEx, out ptr, out num2);
                if (ptr != IntPtr.Zero)
                {
                    // The structure is copied into managed memory first, because the native buffer
                    // is freed on the next line.
                    NativeHelper.WTSINFOEXW wtsinfoexw = (NativeHelper.WTSINFOEXW)Marshal.PtrToStructure<NativeHelper.WTSINFOEXW>(ptr);
                    NativeHelper.WTSFreeMemory(ptr);
                    // The lock flag is tested before the connect state, so a locked session counts
                    // as LockScreen_LoggedIn even when it is also active.
                    if (wtsinfoexw.Data.WTSInfoExLevel1.SessionFlags == WtsInfoSessionFlags.WTS_SESSIONSTATE_LOCK)
                    {
                        result = LogonState.LockScreen_LoggedIn;
                    }
                    else if (wtsinfoexw.Data.WTSInfoExLevel1.SessionState == WTS_CONNECTSTATE_CLASS.WTSActive)
                    {
                        result = LogonState.Desktop;
                    }
                    else
                    {
                        result = LogonState.LockScreen_NoLoggedIn;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the DPI of the monitor containing p, or of the nearest monitor if p lies on none.
        /// The HRESULT from GetDpiForMonitor is discarded.
        /// </summary>
        public static void GetDpi(POINT p, MONITOR_DPI_TYPE dpiType, out uint dpiX, out uint dpiY)
        {
            GetDpiForMonitor(MonitorFromPoint(p, MonitorOptions.MONITOR_DEFAULTTONEAREST), dpiType, out dpiX, out dpiY);
        }

        public static void GetDpi(RECT r, MONITOR_DPI_TYPE dpiType, out uint dpiX, out uint dpiY)
        {
            // The monitor is chosen from the rectangle's centre, computed with integer division.
            // For example, a rectangle with Left 0, Right 1920, Top 0 and Bottom 1080 uses the
            // point (960, 540).
            GetDpiForMonitor(MonitorFromPoint(new POINT() { x = (r.Left + r.Right) / 2, y = (r.Top + r.Bottom) / 2 }, MonitorOptions.MONITOR_DEFAULTTONEAREST), dpiType, out dpiX, out dpiY);
        }

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll", SetLastError = true)]
        public static extern IntPtr MonitorFromPoint([In] POINT pt, [In] MonitorOptions dwFlags);

        /// <summary>
        /// Returns an HRESULT, and dpiX and dpiY are valid only when it indicates success.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Shcore.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint GetDpiForMonitor([In] IntPtr hmonitor, [In] MONITOR_DPI_TYPE dpiType, [Out] out uint dpiX, [Out] out uint dpiY);

        /// <summary>
        /// pData is both read and written. Queries such as GetTaskbarPos fill its rect and edge.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("shell32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr SHAppBarMessage(ABM_Message dwMessage, [In][Out] ref APPBARDATA pData);

        /// <summary>
        /// cbSize must hold the structure size before the structure is passed to SHAppBarMessage,
        /// so Init has to be called after construction.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public uint uCallbackMessage;
            public ABE_Edge edge;
            public RECT rect;
            /// <summary>
            /// Carries message-specific data, for example the auto-hide flag for SetAutoHideBar.
            /// </summary>
            public int lParam;

            public void Init()
            {
                cbSize = Marshal.SizeOf(typeof(APPBARDATA));
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Converts edge coordinates to position plus size. For example, Left 10, Top 20, Right
        /// 110, Bottom 70 gives a Rect at (10, 20) sized 100 by 50. If Right is less than Left or
        /// Bottom less than Top, the Size constructor throws for the negative size.
        /// </summary>
        public static Rect RECT2Rect(RECT bigR)
        {
            return new Rect(new Point(bigR.Left, bigR.Top), new Size(bigR.Right - bigR.Left, bigR.Bottom - bigR.Top));
        }
        public static RECT Rect2RECT(Rect smallR)
        {
            // Each coordinate is cast to int, which truncates toward zero. For example, 10.7
            // becomes 10 and -0.5 becomes 0.
            return new RECT() { Top = (int)smallR.Top, Bottom = (int)smallR.Bottom, Left = (int)smallR.Left, Right = (int)smallR.Right };
        }
    }
}
