using Evritra.Voice.Common;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.Message
{
    /// <summary>
    /// Builds the client's messages to the service, in the shape of the service's own answers
    /// ({"msg", "command", "action": "response", "content"}).
    /// </summary>
    public static class MessageAssembler
    {
        /// <summary>
        /// The answer to a module operation the service asked for: the service type as msg, the
        /// operation's action as command, and its status (ErrorCode: 0 done, 1 failed), keyword,
        /// spoken response and data as content.
        /// </summary>
        public static string ResponseStatus(ServiceType type, string action, int status, string keyword, string response, string data)
        {
            JObject jsonResponse = new JObject
            {
                { "msg", type.ToString() },
                { "command", action },
                { "action", "response" },
                { "content", new JObject
                    {
                        { "status", status },
                        { "keyword", keyword },
                        { "response", response },
                        { "data", data },
                    }
                }
            };
            return jsonResponse.ToString();
        }
    }
}
