/*
 * Finds a localized string for an enum value by locating a same-named type in the executing
 * assembly whose full name contains "Enums", reading its static ResourceManager, and looking up
 * the value's member name. Exceptions inside the lookup return the value's own name instead.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace Evritra.Voice.Localization.Converters
{
    /// <summary>
    /// Converts Enum value - to its corresponding localized string
    /// </summary>
    public class EnumLocalizationConverter
    {
        public static string Convert(object value, CultureInfo culture = null)
        {
            try
            {
                if (!value.GetType().IsEnum) { throw new ArgumentException("Argument must be Enum type"); }
                var assemblyTypes = Assembly.GetExecutingAssembly().GetTypes();
                // First throws when no type matches, which sends control to the catch.
                var enumType = assemblyTypes.First(t => t.FullName.Contains("Enums") && t.Name.Equals(value.GetType().Name));
                var resManager = enumType.GetProperties(BindingFlags.Static | BindingFlags.Public).First(p => p.Name.Equals("ResourceManager")).GetValue(null) as System.Resources.ResourceManager;
                // Culture precedence is the argument, then the matched class's static Culture,
                // then the thread's CurrentUICulture.
                if (culture == null) { culture = enumType.GetProperties(BindingFlags.Static | BindingFlags.Public).First(p => p.Name.Equals("Culture")).GetValue(null) as System.Globalization.CultureInfo; }
                if (culture == null) { culture = Thread.CurrentThread.CurrentUICulture; }
                // The resource key is the member name, so a value printing as Red looks up "Red".
                return resManager.GetString(value.ToString(), culture);
            }
            catch(Exception)
            {
                return value.ToString();
            }
        }
    }
}
