/*
 * Extension helpers for JSON text and collections. The JSON reader turns blank or malformed input
 * into default(T) instead of an exception.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Evritra.Voice.Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Reads JSON text into T with Json.NET; blank or malformed text gives default(T).
        /// </summary>
        public static T DeserializeByJsonNet<T>(this string json)
        {
            // Blank text returns here without a log entry; only text that Json.NET rejects is
            // logged.
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException ex)
            {
                // Only JsonException is caught here; any other exception from the deserializer
                // reaches the caller.
                Logger.Instance.Error(nameof(ExtensionMethods), nameof(DeserializeByJsonNet), "Exception={0}", ex.Message);
                return default(T);
            }
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
