using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.ModulePlugin;
using Evritra.Voice.Service.SkillModules;
using Evritra.Voice.SpeechHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.AssistantService
{
    /// <summary>
    /// The service's controller: runs the channel (ModulePlugin), the skill modules and the speech
    /// handling, and routes what the clients send: a Cognition intent is performed and answered on
    /// its serial number with a SkillIntentCallback, a speech message goes to the speech handling,
    /// the main client's EvritraID account is answered with its VSI status, and anything else is
    /// content for the main client, whose answer goes back to the sender.
    /// </summary>
    public class VoiceServiceController
    {
        #region Member

        private static readonly string ClassName = typeof(VoiceServiceController).Name;
        private static VoiceServiceController _sInstance = null;
        private static readonly object _sLock = new object();

        /// <summary>
        /// In milliseconds: how long forwarded content waits for the main client, which may first
        /// have to be launched.
        /// </summary>
        private const int ForwardTimeout = 30000;

        private IModulePlugin _modulePlugin;

        #endregion

        #region Singleton

        public static VoiceServiceController Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new VoiceServiceController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        private VoiceServiceController()
        {
        }

        #endregion

        #region Public

        /// <summary>
        /// Starts the skill modules, the speech handling and the channel on 127.0.0.1:8346.
        /// </summary>
        public bool Initial(string param)
        {
            Logger.Instance.Info(ClassName, "Initial", "Begin, param={0}", param);

            ServiceSkillModuleController.Instance.Initial(true);
            VoiceSpeechController.Instance.Initial(PushToClient);

            _modulePlugin = new ModulePlugin.ModulePlugin();
            _modulePlugin.PluginMessageEvent += OnPluginMessage;
            _modulePlugin.ActiveServiceEvent += OnActiveService;
            _modulePlugin.ClientLogoutEvent += OnClientLogout;
            bool result = _modulePlugin.Init();

            Logger.Instance.Info(ClassName, "Initial", "End, result={0}", result);
            return result;
        }

        /// <summary>
        /// Closes the channel and stops the speech handling and the skill modules.
        /// </summary>
        public void Unintial()
        {
            Logger.Instance.Info(ClassName, "Unintial", "Begin");

            if (_modulePlugin != null)
            {
                _modulePlugin.UnInit();
                _modulePlugin.PluginMessageEvent -= OnPluginMessage;
                _modulePlugin.ActiveServiceEvent -= OnActiveService;
                _modulePlugin.ClientLogoutEvent -= OnClientLogout;
                _modulePlugin = null;
            }
            VoiceSpeechController.Instance.Unintial();
            ServiceSkillModuleController.Instance.UnInitial();

            Logger.Instance.Info(ClassName, "Unintial", "End");
        }

        /// <summary>
        /// After a resume the listener may have died with the network: check it.
        /// </summary>
        public void OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Logger.Instance.Info(ClassName, "OnPowerEvent", "status={0}", powerStatus);
            if (powerStatus == PowerBroadcastStatus.ResumeSuspend || powerStatus == PowerBroadcastStatus.ResumeAutomatic)
            {
                ChannelServer.Instance.CheckChannel();
            }
        }

        /// <summary>
        /// When a user comes to the desktop the clients connect again: check the listener.
        /// </summary>
        public void OnSessionChange(SessionChangeReason reason)
        {
            Logger.Instance.Info(ClassName, "OnSessionChange", "reason={0}", reason);
            if (reason == SessionChangeReason.SessionUnlock || reason == SessionChangeReason.SessionLogon)
            {
                ChannelServer.Instance.CheckChannel();
            }
        }

        #endregion

        #region Messages

        private void OnPluginMessage(object sender, ModulePluginMessageEventArgs e)
        {
            JObject json;
            try
            {
                json = JObject.Parse(e.Message);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OnPluginMessage", "Not a message from {0}: {1}", e.Clienttype, ex.Message);
                return;
            }

            string msg = (string)(json["Msg"] ?? json["msg"]);
            string command = (string)(json["Command"] ?? json["command"]);
            if (msg == ServiceMessages.Cognition.ToString() && command == CognitionCommand.Cognition_Intent.ToString())
            {
                // A client-handled skill blocks until the main client answers, so not on the
                // channel's thread.
                JToken content = json["Content"]?["Content"] ?? json["content"]?["content"];
                Task.Run(() => ProcessIntent(e.Clienttype, e.Serialnum, content));
                return;
            }

            if (MessageParser.ParseStringToMessage(e.Message, out ClientMessage message)
                && VoiceSpeechController.Instance.ProcessClientMessage(e.Clienttype.ToString(), e.Serialnum, message))
            {
                return;
            }

            // EvritraID_Login or _Logout: the VSI status is the token service's token for the account.
            if (message?.Content?.Content is EvritraIDData account)
            {
                VSIStatusData status = new VSIStatusData { Token = new CloudSpeechService().IssueToken(account.Token), EvritraId = account.UserID };
                _modulePlugin?.ResponseMessage(JsonConvert.SerializeObject(new ServiceMessageCallback { Result = true, ContentType = typeof(VSIStatusData), Content = status }), e.Clienttype, e.Serialnum);
                return;
            }

            Task.Run(() => ForwardToMainClient(e.Clienttype, e.Serialnum, e.Message));
        }

        private void ProcessIntent(ClientType clientType, ushort serialnum, JToken content)
        {
            ServiceSkillModuleController controller = ServiceSkillModuleController.Instance;
            string intentJson = content?.Type == JTokenType.String ? (string)content : content?.ToString(Formatting.None);

            SkillModuleResult result;
            if (controller.ParseMessageToIntent(intentJson, out DCCSResponseData intent))
            {
                result = controller.PerformIntent(controller.GetServiceSkillModule(intent), intent);
            }
            else
            {
                result = controller.PerformIntent(null, null);
            }

            Logger.Instance.Info(ClassName, "ProcessIntent", "{0}.{1}: {2} {3}", intent?.Module, intent?.Action, result.Result, result.Response);
            _modulePlugin?.ResponseMessage(JsonConvert.SerializeObject(result.ToCallback()), clientType, serialnum);
        }

        /// <summary>
        /// Content for the main client (a module operation, view-model content): sent to it,
        /// launching it if need be, and its answer goes back to the sender on the same serial
        /// number; without an answer the sender gets a failed ServiceMessageCallback.
        /// </summary>
        private void ForwardToMainClient(ClientType clientType, ushort serialnum, string message)
        {
            string answer = null;
            ManualResetEvent answered = new ManualResetEvent(false);
            bool sent = clientType != ClientType.FloatingPoint
                && _modulePlugin != null
                && _modulePlugin.SendMessage(message, ClientType.FloatingPoint, (reason, reply) =>
                {
                    answer = reason == MsgFinishReason.OK ? reply : null;
                    answered.Set();
                });

            if (!sent || !answered.WaitOne(ForwardTimeout) || answer == null)
            {
                Logger.Instance.Warn(ClassName, "ForwardToMainClient", "No answer from the main client for {0}: {1}", clientType, message);
                answer = JsonConvert.SerializeObject(new ServiceMessageCallback { Result = false });
            }

            _modulePlugin?.ResponseMessage(answer, clientType, serialnum);
        }

        /// <summary>
        /// The speech handling's pushes, to the client of that name (a ClientType).
        /// </summary>
        private void PushToClient(string clientName, string json)
        {
            if (Enum.TryParse(clientName, true, out ClientType clientType))
            {
                _modulePlugin?.SendMessage(json, clientType, null, false);
            }
        }

        private void OnActiveService(object sender, ActiveServiceEventArgs e)
        {
            Logger.Instance.Info(ClassName, "OnActiveService", "{0} active={1}", e.Service, e.IsActived);
        }

        /// <summary>
        /// A client that left the channel keeps no speech session.
        /// </summary>
        private void OnClientLogout(object sender, ClientType clientType)
        {
            VoiceSpeechController.Instance.ClientLeft(clientType.ToString());
        }

        #endregion
    }
}
