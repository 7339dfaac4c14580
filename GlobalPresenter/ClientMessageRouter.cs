using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evritra.Voice.Client.SkillModules;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Message;
using Evritra.Voice.VoiceClientModule;
using Evritra.Voice.VoiceSpeechService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GlobalPresenter
{
    /// <summary>
    /// The main client's end of the service's channel: registers as the floating point and routes
    /// what the service sends. Intents go to the client skills, speech pushes to the speech client,
    /// module operations to the module layer, and content to the view model of its service type.
    /// </summary>
    public class ClientMessageRouter
    {
        private const string ClassName = nameof(ClientMessageRouter);

        public const string ClientName = "floatingpoint";

        /// <summary>
        /// The view models' ParseMessage, by the service type of the content they show; the serial
        /// number is the request's, for a view model that answers it itself.
        /// </summary>
        public Dictionary<ServiceType, Func<string, ushort, bool>> ContentHandlers { get; } = new Dictionary<ServiceType, Func<string, ushort, bool>>();

        /// <summary>
        /// An action that a client skill's result carries for the main client's views.
        /// </summary>
        public event EventHandler<SkillResultActionData> SkillActionEvent;

        #region Channel

        public bool Start(int port = 8346)
        {
            ChannelClient.Instance.ChannelMessageEvent += OnChannelMessage;
            ChannelClient.Instance.ChannelStateEvent += OnChannelState;
            return ChannelClient.Instance.Start(ClientName, "127.0.0.1", port);
        }

        public void Stop()
        {
            ChannelClient.Instance.ChannelMessageEvent -= OnChannelMessage;
            ChannelClient.Instance.ChannelStateEvent -= OnChannelState;
            ChannelClient.Instance.Stop();
        }

        /// <summary>
        /// A speech session cannot go on without the service: each is stopped; the channel
        /// connects again by itself.
        /// </summary>
        private void OnChannelState(object sender, ChannelState state)
        {
            Logger.Instance.Info(ClassName, "OnChannelState", "state={0}", state);
            if (state == ChannelState.ChannelDisconnected)
            {
                SpeechServiceManager.Instance.TryToStopTranslationWhenDisconnect();
                SpeechServiceManager.Instance.TryToStopSubtitleWhenDisconnect();
                SpeechServiceManager.Instance.TryToStopVoiceinputWhenDisconnect();
            }
        }

        #endregion

        #region Routing

        public void OnChannelMessage(string message, ushort serialnum)
        {
            JObject json;
            try
            {
                json = JObject.Parse(message);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "OnChannelMessage", "Not a message: {0}", e.Message);
                return;
            }

            if (json["Msg"] != null)
            {
                RouteServiceMessage(message, serialnum);
            }
            else
            {
                RouteOperation(json, message, serialnum);
            }
        }

        private void RouteServiceMessage(string message, ushort serialnum)
        {
            if (!MessageParser.ParseStringToMessage(message, out ServiceMessage serviceMessage))
            {
                return;
            }

            if (serviceMessage.Msg == ServiceMessages.Cognition.ToString())
            {
                // A skill may take seconds: not on the channel's thread.
                Task.Run(() => PerformIntent(serviceMessage, serialnum));
            }
            else if (serviceMessage.Msg == ServiceMessages.Translation.ToString())
            {
                SpeechServiceManager.Instance.ProcessTranslationMessage(serviceMessage, serialnum);
            }
            else if (serviceMessage.Msg == ServiceMessages.Subtitle.ToString())
            {
                SpeechServiceManager.Instance.ProcessSubtitleMessage(serviceMessage, serialnum);
            }
            else if (serviceMessage.Msg == ServiceMessages.VoiceInput.ToString())
            {
                SpeechServiceManager.Instance.ProcessVoiceinputMessage(serviceMessage, serialnum);
            }
            else
            {
                Logger.Instance.Warn(ClassName, "RouteServiceMessage", "Unknown message {0}", serviceMessage.Msg);
            }
        }

        /// <summary>
        /// Runs the client skill the intent names and answers on the request's serial number.
        /// </summary>
        private void PerformIntent(ServiceMessage serviceMessage, ushort serialnum)
        {
            ClientSkillModuleController controller = ClientSkillModuleController.Instance;
            DCCSResponseData intent = serviceMessage.Content?.Content as DCCSResponseData;
            SkillModuleResult result = controller.PerformIntent(controller.GetSkillModule(serviceMessage.Content?.Name), intent);

            ChannelClient.Instance.ResponseMessage(JsonConvert.SerializeObject(result.ToCallback()), serialnum);
            if (result.Action != null)
            {
                SkillActionEvent?.Invoke(this, result.Action);
            }
        }

        /// <summary>
        /// {"msg": module or service type, "command", "content"}: content for a view model, else a
        /// module operation. Content is answered here, unless its view model answers it (KGMusic);
        /// of an operation, a failure is answered here and a module answers its own success.
        /// </summary>
        private void RouteOperation(JObject json, string message, ushort serialnum)
        {
            string service = (string)json["msg"];
            string command = (string)json["command"] ?? "unknown";
            if (Enum.TryParse(service, out ServiceType type) && ContentHandlers.TryGetValue(type, out Func<string, ushort, bool> parse))
            {
                bool parsed = parse(json["content"]?.ToString(Formatting.None), serialnum);
                if (type != ServiceType.KGMusic)
                {
                    ChannelClient.Instance.ResponseMessage(MessageAssembler.ResponseStatus(type, command, parsed ? 0 : 1, service, "", ""), serialnum);
                }
            }
            else if (!VoiceClientModuleController.Instance.ProcessOperation(service, message, serialnum, out string response))
            {
                ChannelClient.Instance.ResponseMessage(MessageAssembler.ResponseStatus(ServiceType.ServiceTypeUnknown, command, 1, service, response, ""), serialnum);
            }
        }

        #endregion
    }
}
