/*
 * Checks Internet connectivity through the Windows WinINet call InternetGetConnectedState and
 * turns the returned flag value into a message. CheckNet writes the flags into the shared static
 * InternetStateDesc, and GetErrorDesc reads that field, so CheckNet must run first. Before any
 * check the field is 0, which falls to the default case and gives the localized network error
 * text.
 */
namespace Evritra.Voice.Common
{
    using System.Runtime.InteropServices;
    using Evritra.Voice.Localization.PresenterDisplay;

    public class NetworkHelper
    {
        /// <summary>
        /// DefaultDllImportSearchPaths limits loading winInet.dll to the System32 directory.
        /// </summary>
        [DllImport("winInet.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// One value shared by all callers; each CheckNet call overwrites it, and GetErrorDesc
        /// reports whatever the latest call left.
        /// </summary>
        public static int InternetStateDesc;

        /// <summary>
        /// Each value is a single bit, so the native call can report several of them combined in
        /// one integer.
        /// </summary>
        public enum NetworkDescEnum
        {
            INTERNET_CONNECTION_MODEM = 1,
            INTERNET_CONNECTION_LAN = 2,
            INTERNET_CONNECTION_PROXY = 4,
            INTERNET_CONNECTION_MODEM_BUSY = 8,
            INTERNET_RAS_INSTALLED = 16,
            INTERNET_CONNECTION_OFFLINE = 32,
            INTERNET_CONNECTION_CONFIGURED = 64,

        };

        public static bool CheckNet()
        {
            // Returns the native true/false result unchanged; the flag value goes to
            // InternetStateDesc as a side effect.
            return InternetGetConnectedState(out InternetStateDesc, 0);
        }

        public static string GetErrorDesc()
        {
            Logger.Instance.Info("NetworkHelper", "GetErrorDesc", "Begin and status is {0}", InternetStateDesc);
            string message = string.Empty;

            // Matches only a single exact flag value; WinINet often reports several bits together
            // (for example LAN + RAS installed = 2 + 16 = 18), which falls to the default case and
            // returns the localized network error text.
            switch (InternetStateDesc)
            {
                // The modem, LAN, proxy, busy and configured cases return fixed English text, not
                // localized resources.
                case (int)NetworkDescEnum.INTERNET_CONNECTION_MODEM:
                    message = "Local system uses a modem to connect to the Internet";
                    break;
                case (int)NetworkDescEnum.INTERNET_CONNECTION_LAN:
                    message = "Local system uses a local area network to connect to the Internet.";
                    break;
                case (int)NetworkDescEnum.INTERNET_CONNECTION_PROXY:
                    message = "Local system uses a proxy server to connect to the Internet.";
                    break;
                case (int)NetworkDescEnum.INTERNET_CONNECTION_MODEM_BUSY:
                    message = "No longer used.";
                    break;
                case (int)NetworkDescEnum.INTERNET_RAS_INSTALLED:
                    message = StringResources.NetWorkErrorMsg;
                    break;
                // Offline and RAS-installed give the same localized text as the default case.
                case (int)NetworkDescEnum.INTERNET_CONNECTION_OFFLINE:
                    message = StringResources.NetWorkErrorMsg;
                    break;
                case (int)NetworkDescEnum.INTERNET_CONNECTION_CONFIGURED:
                    message = "Local system has a valid connection to the Internet, but it might or might not be currently connected.";
                    break;
                default:
                    message = StringResources.NetWorkErrorMsg;
                    break;

            }
            Logger.Instance.Info("NetworkHelper", "GetErrorDesc", "end and message is {0}", message);
            return message;
        }
    }
}
