using System;

using Evritra.Voice.Common;

namespace Evritra.Voice.ModulePlugin
{
    /// <summary>
    /// Adapter exposing ServerMessageController through IModulePlugin and translating its callbacks
    /// into .NET events.
    /// </summary>
    public class ModulePlugin : IModulePlugin
    {
        static readonly string ClassName = typeof(ModulePlugin).Name;

        public event EventHandler<ActiveServiceEventArgs> ActiveServiceEvent;
        public event EventHandler<ModulePluginMessageEventArgs> PluginMessageEvent;
        public event EventHandler<ClientType> ClientLogoutEvent;

        public ModulePlugin()
        {
        }

        /// <summary>
        /// Initial Plugin
        /// </summary>
        /// <returns> true if successfully, false if failed</returns>
        public bool Init()
        {
            // Handlers are subscribed before Initial so that notifications raised during
            // initialization are not missed.
            ServerMessageController.Instance.MessageEvent += this.OnClientMessage;
            ServerMessageController.Instance.NotifyEvent += this.OnClientNotify;

            return ServerMessageController.Instance.Initial(true, true, true);
        }

        /// <summary>
        /// Uninit Plugin
        /// </summary>
        public void UnInit()
        {
            ServerMessageController.Instance.Uninitial();

            // Handlers are removed only after Uninitial, so events raised while shutting down
            // still reach this plugin.
            ServerMessageController.Instance.MessageEvent -= this.OnClientMessage;
            ServerMessageController.Instance.NotifyEvent -= this.OnClientNotify;
        }

        /// <summary>
        /// Send message to the client
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="clienttype">target client type</param>
        /// <param name="callback">send msg result callback</param>
        /// <param name="isNeedLaunch">flag of launch if client is no ready,false means no launch</param>
        /// <param name="parameter">Launch Client Parameter</param>
        /// <returns>if success return true, if fail return false</returns>
        public bool SendMessage(string message, ClientType clienttype, MessageCallback callback = null,
            bool isNeedLaunch = true, string parameter = null)
        {
            return ServerMessageController.Instance.SendMessage(message, clienttype, callback, isNeedLaunch, parameter);
        }

        /// <summary>
        /// Answer a client's request
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="clienttype">the client that sent the request</param>
        /// <param name="serialnum">serial number of the request</param>
        /// <returns>if success return true, if fail return false</returns>
        public bool ResponseMessage(string message, ClientType clienttype, UInt16 serialnum)
        {
            return ServerMessageController.Instance.ResponseMessage(message, clienttype, serialnum);
        }

        /// <summary>
        /// Raised for client requests. Subscribers answer by passing serialnum back to
        /// ResponseMessage.
        /// </summary>
        private void OnClientMessage(ClientType clienttype, string message, UInt16 serialnum)
        {
            Logger.Instance.Info(ClassName, "OnClientMessage", "ClientType: {0}, Serialnum: {1}, Message: {2}", clienttype.ToString(), serialnum, message);

            if (this.PluginMessageEvent != null)
            {
                ModulePluginMessageEventArgs args = new()
                {
                    Clienttype = clienttype,
                    Message = message,
                    Serialnum = serialnum
                };

                this.PluginMessageEvent(this, args);
            }
        }

        /// <summary>
        /// objPara and nPara are not used here. On logout, ClientLogoutEvent is raised before any
        /// service is reported inactive. A client type that maps to ServiceTypeUnknown raises no
        /// ActiveServiceEvent.
        /// </summary>
        private void OnClientNotify(MessageNotify notify, ClientType clienttype, object objPara, int nPara)
        {
            switch (notify)
            {
                case MessageNotify.ClientLogin:
                    {
                        ServiceType service = MessageAssembler.ClientTypeToServiceType(clienttype);
                        if (service != ServiceType.ServiceTypeUnknown)
                        {
                            this.ActiveServiceEvent?.Invoke(this,
                                new ActiveServiceEventArgs() { Service = service, IsActived = true });
                        }
                        break;
                    }

                case MessageNotify.ClientLogout:
                    {
                        this.ClientLogoutEvent?.Invoke(this, clienttype);
                        ServiceType service = MessageAssembler.ClientTypeToServiceType(clienttype);
                        if (service != ServiceType.ServiceTypeUnknown)
                        {
                            this.ActiveServiceEvent?.Invoke(this,
                                new ActiveServiceEventArgs() { Service = service, IsActived = false });
                        }
                        break;
                    }

                default:
                    break;
            }
        }
    }
}
