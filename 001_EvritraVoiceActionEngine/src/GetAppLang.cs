/*
 * Works out which culture to use for the UI language. It first reads the Office 16.0
 * "UILanguageTag" value under the current user's registry hive, which may be a DWORD locale id or
 * a string culture tag. If that yields no culture, it falls back to GetOSLanguage, and then to
 * en-US. Read, parse and lookup failures are only logged, never thrown, so callers always get a
 * CultureInfo back.
 */
using Evritra.Voice.Common;
using System;
using System.Globalization;

namespace Evritra.Voice.ActionEngine
{
    public class GetAppLang
    {
        /// <summary>
        /// Passed as the first argument of every log call so that entries can be traced to this
        /// class.
        /// </summary>
        private static string className = "GetAppLang";
        public static CultureInfo GetOffice16Language()
        {
            Logger.Instance.Info(className, "GetOffice16Language", "entry");

            //first try accessing the key
            CultureInfo ret = null;
            // OpenSubKey returns null when the key is absent, for example when that Office version
            // is missing, and that case drops through to the fallbacks.
            var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\16.0\Common\LanguageResources");
            if (registryKey != null)
            {
                // GetValue returns null when the value is missing, which is logged as normal
                // rather than as an error.
                object keyVal = registryKey.GetValue("UILanguageTag");
                if (keyVal != null)
                {
                    // The stored kind decides how the value is read: a DWORD is taken as a numeric
                    // locale id (such as 1033 for en-US), and a string as a culture name (such as
                    // "de-DE").
                    var keyValKind = registryKey.GetValueKind("UILanguageTag");
                    if (keyValKind == Microsoft.Win32.RegistryValueKind.DWord)
                    {
                        // CultureInfo throws for an id or tag it does not know; that is logged here
                        // and the fallbacks below are used instead.
                        int? ssiDwordCode = keyVal as int?;
                        // DWORD values come back boxed as int, so this conversion only yields null
                        // if the boxed value is some other type.
                        if (ssiDwordCode != null)
                        {
                            try { ret = new CultureInfo((int)ssiDwordCode); }
                            catch (ArgumentException e) { Logger.Instance.Error(className, "GetOffice16Language", "Error getting language code: " + e.Message); }
                        }
                        else
                            Logger.Instance.Error(className, "GetOffice16Language", "Error getting language code: could not convert to int");
                    }
                    else if (keyValKind == Microsoft.Win32.RegistryValueKind.String)
                    {
                        string ssiStringCode = keyVal as string;
                        if (ssiStringCode != null)
                        {
                            try { ret = new CultureInfo(ssiStringCode); }
                            catch (ArgumentException e) { Logger.Instance.Error(className, "GetOffice16Language", "Error getting language code: " + e.Message); }
                        }
                        else
                            Logger.Instance.Error(className, "GetOffice16Language", "Error getting language code: could not convert to int");
                    }
                    else
                        Logger.Instance.Error(className, "GetOffice16Language", "Error getting language code: unexpected value kind: " + keyValKind);
                }
                else
                    Logger.Instance.Info(className, "GetOffice16Language", "No registry value for language code. This is okay.");
            }
            else
                Logger.Instance.Error(className, "GetOffice16Language", "Error getting language code: could not open subkey. Is Office 16.0 installed?");

            //Next, try falling back to the OS language
            if (ret == null)
                ret = GetOSLanguage();

            //and if ALL that fails, just fall back to English because.... you know... we have to pick something
            if (ret == null)
            {
                ret = new CultureInfo("en-US");
                Logger.Instance.Info(className, "GetOffice16Language", "Final fallback to en-US...");
            }

            // Never null here, because each failed step has a later fallback.
            return ret;
        }

        /// <summary>
        /// Builds a CultureInfo from the user's default UI language id. Any exception, such as an
        /// unknown id, is logged at debug level and replaced by en-US, so this also never returns
        /// null.
        /// </summary>
        public static CultureInfo GetOSLanguage()
        {
            Logger.Instance.Debug(className, "GetOSLanguage", "Entry");
            CultureInfo ret = null;
            try
            {
                ret = new CultureInfo((int)Native.GetUserDefaultUILanguage());
            }
            catch (Exception e)
            {
                Logger.Instance.Debug(className, "GetOSLanguage", "Error getting default OS UI Language: " + e.Message);
            }

            if (ret == null)
            {
                ret = new CultureInfo("en-US");
                Logger.Instance.Debug(className, "GetOSLanguage", "Final fallback to en-US...");
            }

            return ret;
        }
    }
}
