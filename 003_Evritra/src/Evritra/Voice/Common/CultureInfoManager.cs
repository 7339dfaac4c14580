using System.Globalization;
using System.Threading;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// The cultures the assistant's strings are read in: the user's interface language for the
    /// clients, and the language the service's skill answers are spoken in.
    /// </summary>
    public static class CultureInfoManager
    {
        private static CultureInfo _clientCulture;

        /// <summary>
        /// The culture a client set with SetClientCulture, else the user's interface language.
        /// </summary>
        public static CultureInfo CurrentUICulture
        {
            get { return _clientCulture ?? CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// The culture of the skill answers: the one the client runs in, else the installed
        /// interface language of the machine.
        /// </summary>
        public static CultureInfo CurrentServiceCulture
        {
            get { return _clientCulture ?? CultureInfo.InstalledUICulture; }
        }

        /// <summary>
        /// Makes culture the language of this process: of its current and later threads and of
        /// the strings read from the localization assembly.
        /// </summary>
        public static void SetClientCulture(CultureInfo culture)
        {
            if (culture == null)
            {
                return;
            }

            _clientCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    }
}
