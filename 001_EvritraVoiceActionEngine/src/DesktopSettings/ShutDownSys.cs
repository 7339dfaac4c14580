/*
 * Powers the machine off through ExitWindowsEx after enabling SeShutdownPrivilege in the process
 * token, which that call requires. Enabling the privilege is attempted, but a failure there does
 * not stop the shutdown request. The answer from ExitWindowsEx alone decides the result.
 */
using System;
using System.Runtime.InteropServices;
using Evritra.Voice.Common;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    /// <summary>
    /// Shuts the machine down, taking the shutdown privilege first.
    /// </summary>
    public static class ShutDownSys
    {
        private const string ClassName = "ShutDownSys";
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const uint TOKEN_QUERY = 0x0008;
        private const uint SE_PRIVILEGE_ENABLED = 0x0002;
        private const uint EWX_SHUTDOWN = 0x00000001;
        private const uint EWX_POWEROFF = 0x00000008;
        private const uint SHTDN_REASON_FLAG_PLANNED = 0x80000000;

        /// <summary>
        /// One count, one LUID and one attribute value, packed with no gaps, give the layout of
        /// TOKEN_PRIVILEGES with a single entry; the LUID is held as one 64-bit value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public uint Attr;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr h, uint acc, out IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string host, string name, out long pluid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(uint flg, uint rea);

        /// <summary>
        /// Asks Windows to shut down and power off; true when the request was accepted.
        /// </summary>
        public static bool ShutDown()
        {
            try
            {
                // The token must open and the privilege name must resolve before the privilege is
                // enabled; if either fails, the shutdown is still requested.
                if (OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out IntPtr token)
                    && LookupPrivilegeValue(null, "SeShutdownPrivilege", out long luid))
                {
                    var tp = new TokPriv1Luid { Count = 1, Luid = luid, Attr = SE_PRIVILEGE_ENABLED };
                    // A zero length and null pointers mean the previous privilege state is not
                    // returned.
                    AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
                }
                // Requests a shutdown with power-off, marked as planned. True means only that
                // Windows accepted the request; the shutdown itself happens afterwards.
                bool result = ExitWindowsEx(EWX_SHUTDOWN | EWX_POWEROFF, SHTDN_REASON_FLAG_PLANNED);
                // The error code is read immediately after ExitWindowsEx, so it belongs to that
                // call. It is meaningful only when the result is false.
                Logger.Instance.Info(ClassName, "ShutDown", $"result={result}, error={Marshal.GetLastWin32Error()}");
                return result;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "ShutDown", "Exception: " + e.Message);
                return false;
            }
        }
    }
}
