/*
 * Base for service-specific clients. Each client carries a ServiceType and a ParseMessage hook
 * that here accepts any message, while ResponseOfOperation forwards results unchanged to the
 * shared VoiceClientModuleController instance.
 */
namespace Evritra.Voice.VoiceClientModule.Module
{
    using Evritra.Voice.Common;
    using Evritra.Voice.VoiceClientModule;

    internal class ModuleClient
    {
        static private string ClassName = typeof(ModuleClient).Name;

        public ServiceType Type { get; set; }

        public virtual bool ParseMessage(string message, ushort serialNum)
        {
            return true;
        }

        public void ResponseOfOperation(ServiceType type, string action, int status, ushort serialNum, string keyword, string response = "", string data = "")
        {
            VoiceClientModuleController.Instance.ResponseOfOperation(type, action, status, serialNum, keyword, response, data);
        }
    }
}
