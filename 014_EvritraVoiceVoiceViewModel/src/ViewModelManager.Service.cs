using Evritra.Voice.Common;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.VoiceClientModule;
using Evritra.Voice.VoiceSpeechService;
using Evritra.Voice.VoiceViewModel.NamedPipe;
using Evritra.Voice.VoiceViewModel.ViewModel.Subtitle;
using Newtonsoft.Json;

namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// The hub's way to the service: through the client module layer (011).
    /// </summary>
    public partial class ViewModelManager
    {
        /// <summary>
        /// Called once by the main client at start: creates the subtitle view model, hands the
        /// speech service's messages to the service, and opens the subtitle window's pipe.
        /// </summary>
        public void Initial()
        {
            Logger.Instance.Info(ClassName, "Initial", "Begin");
            SubtitleViewModelInstance = SubtitleViewModelInstance ?? new SubtitleViewModelManager();
            SpeechServiceManager.Instance.SendMessageToServiceEvent -= Speech_SendMessageToService;
            SpeechServiceManager.Instance.SendMessageToServiceEvent += Speech_SendMessageToService;
            WcfNamedPipeServiceHost.Instance.Open();
            Logger.Instance.Info(ClassName, "Initial", "End");
        }

        public void UnInitial()
        {
            SpeechServiceManager.Instance.SendMessageToServiceEvent -= Speech_SendMessageToService;
            WcfNamedPipeServiceHost.Instance.Close();
        }

        private void Speech_SendMessageToService(object sender, ClientMessage message)
        {
            VoiceClientModuleController.Instance.SendMessageToService(message);
        }

        /// <summary>
        /// Answers a service request that a view model handled.
        /// </summary>
        public void ResponseOfOperation(ServiceType type, int status, ushort serialNum, string keyword, string response)
        {
            VoiceClientModuleController.Instance.ResponseOfOperation(type, string.Empty, status, serialNum, keyword, response);
        }

        /// <summary>
        /// Tells the service that the EvritraID account signed in or out; the command is
        /// "EvritraID_Login" or "EvritraID_Logout". The service answers with the VSI status.
        /// </summary>
        public void SendMessageToService_EvritraIDInfo(EvritraIDData evritraID, string command)
        {
            Logger.Instance.Info(ClassName, "SendMessageToService_EvritraIDInfo", "command is {0}", command);
            VoiceClientModuleController.Instance.SendMessageToService(new ClientMessage
            {
                Msg = "EvritraID",
                Command = command,
                Content = new ContentData
                {
                    Name = "EvritraID",
                    ContentType = typeof(EvritraIDData),
                    Content = JsonConvert.SerializeObject(evritraID)
                }
            }, (reason, reply) =>
            {
                if (MessageParser.ParseStringToServiceMessageCallback(reply, out ServiceMessageCallback callback) && callback.Content is VSIStatusData status)
                {
                    ChangeVSIStatus(status);
                }
            });
        }
    }
}
