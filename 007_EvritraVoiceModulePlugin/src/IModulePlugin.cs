using System;

using Evritra.Voice.Common;

namespace Evritra.Voice.ModulePlugin
{
    /// <summary>
    /// The service's side of the channel as the service sees it: start and stop it, send to a
    /// registered client, answer a client's request on its serial number, and hear what the
    /// clients send and which of them come and go.
    /// </summary>
    public interface IModulePlugin
    {
        event EventHandler<ActiveServiceEventArgs> ActiveServiceEvent;

        event EventHandler<ModulePluginMessageEventArgs> PluginMessageEvent;

        /// <summary>
        /// A registered client left the channel.
        /// </summary>
        event EventHandler<ClientType> ClientLogoutEvent;

        bool Init();

        void UnInit();

        bool SendMessage(string message, ClientType clienttype, MessageCallback callback = null,
            bool isNeedLaunch = true, string parameter = null);

        bool ResponseMessage(string message, ClientType clienttype, ushort serialnum);
    }

    /// <summary>
    /// A client that serves a ServiceType registered (IsActived) or went away.
    /// </summary>
    public class ActiveServiceEventArgs : EventArgs
    {
        public ServiceType Service { get; set; }

        public bool IsActived { get; set; }
    }

    /// <summary>
    /// A request from a registered client: its type, the JSON message and the serial number the
    /// answer must carry.
    /// </summary>
    public class ModulePluginMessageEventArgs : EventArgs
    {
        public ClientType Clienttype { get; set; }

        public string Message { get; set; }

        public ushort Serialnum { get; set; }
    }
}
