/*
 * Bundles a client launch parameter, a message and its result callback into one object.
 */
using Evritra.Voice.Common;

namespace Evritra.Voice.ModulePlugin
{
    public class LaunchParam
    {
        public string Parameter { get; set; }
        public string Message { get; set; }
        public MessageCallback Callback { get; set; }
    }
}
