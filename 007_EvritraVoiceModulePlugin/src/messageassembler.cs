/*
 * Builds the JSON text returned for a client's register request and maps client name strings to
 * ClientType values.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json.Linq;


namespace Evritra.Voice.ModulePlugin
{
    class MessageAssembler
    {
        /// <summary>
        /// With isSuccess true and errcode 0, the result is
        /// {"msg":"connect","command":"register","action":"response","content":{"result":"success","errcode":"0"}}.
        /// JObject.ToString() emits it indented over several lines.
        /// </summary>
        public static string RegisterResponse(bool isSuccess, int errcode, JToken data = null)
        {
            JObject jsonResponse = new()
            {
                {"msg", "connect" },
                {"command", "register" },
                {"action", "response" }
            };

            JObject jsonContent = new();
            if (isSuccess)
            {
                jsonContent.Add("result", "success");
            }
            else
            {
                jsonContent.Add("result", "failed");
            }
            // The code is written as a string, so 5 becomes "5" rather than the number 5.
            jsonContent.Add("errcode", errcode.ToString());
            // When data is null, the "data" key is left out entirely.
            if (data != null)
            {
                jsonContent.Add("data", data);
            }

            jsonResponse.Add("content", jsonContent);
            return jsonResponse.ToString();
        }


        /// <summary>
        /// Matching is exact and case-sensitive, so "Music" or null falls to ClientTypeUnknown.
        /// </summary>
        public static ClientType ClientNameToType(string name)
        {
            switch (name)
            {
                case "floatingpoint":
                    return ClientType.ClientTypeFloatingPoint;
                case "music":
                    return ClientType.ClientTypeMusic;
                default:
                    return ClientType.ClientTypeUnknown;
            }
        }

        public static ServiceType ClientTypeToServiceType(ClientType type)
        {
            return ServiceType.ServiceTypeUnknown;
        }
    }
}
