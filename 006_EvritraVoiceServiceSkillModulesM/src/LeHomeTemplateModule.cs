/*
 * Handles template display in the service by forwarding the intent to a separate
 * LeHomeTemplateModule client without waiting for a reply. CreateResponse keeps the intent in
 * _dccsData, and ExecuteResponse then sends that stored intent. The reply carries Processing or
 * Error from the send, together with a fixed LeHome_Launch SSML response. The message envelope
 * matches the one client-handled modules send, but it goes to a different client type and carries
 * no callback.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Message;
using Evritra.Voice.ModulePlugin;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class LeHomeTemplateModule : ServiceHandledSkillModule
    {
        private static readonly string ClassName = "LeHomeTemplateModule";
        /// <summary>
        /// Set only by CreateResponse for this module's own intents. It is not cleared between
        /// calls, so a UIInput_QUATAVIK call that skips CreateResponse reuses the previous intent.
        /// </summary>
        private DCCSResponseData _dccsData;

        public override string ModuleName
        {
            get
            {
                return "LeHomeTemplate";
            }
        }

        public override List<string> ModuleIntents
        {
            get
            {
                return new List<string>()
                {
                    "DisplayTemplate", "ElementSelect"
                };
            }
        }

        public override List<string> ControlIntents
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Runs before ExecuteResponse only for this module's own intents, so in that case
        /// ExecuteResponse sees the intent of the current call.
        /// </summary>
        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            _dccsData = dccsData;
        }

        /// <summary>
        /// Uses the stored _dccsData, not its parameter. The LeHome_Launch SSML reply is set even
        /// when the send returns Error, so only Result shows a failure.
        /// </summary>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SkillModuleResult skillResult = new SkillModuleResult() { Response = SpeechStrings.Unsupported, Result = ProcessResult.Failed };

            // Null until the first own intent arrives; until then the reply stays
            // Failed/Unsupported.
            if (_dccsData != null)
            {
                skillResult.Result = SendIntentDataToClient(_dccsData);

                skillResult.Response = SpeechStrings.LeHome_Launch;
                skillResult.TTSType = SkillTTSType.SSML;                              
                return skillResult;
            }

            Logger.Instance.Error(ClassName, "ExecuteResponse", "Failed to get either entity value, no action is taken");
            return skillResult;
        }

        /// <summary>
        /// With no callback nothing reports back, so Processing here means only that the message
        /// was accepted for sending.
        /// </summary>
        private ProcessResult SendIntentDataToClient(DCCSResponseData dccsData, MessageCallback callback = null)
        {
            try
            {
                ContentData contentData = new ContentData()
                {
                    Name = this.ModuleName,
                    Content = dccsData,
                    ContentType = typeof(DCCSResponseData),
                };

                ServiceMessage message = new ServiceMessage()
                {
                    Version = dccsData.Version,
                    Msg = ServiceMessages.Cognition.ToString(),
                    Command = CognitionCommand.Cognition_Intent.ToString(),
                    Content = contentData,
                };

                string jsonString = JsonConvert.SerializeObject(message);
                // Sent to the LeHomeTemplateModule client type rather than to ClientSkills.
                bool sent = ServerMessageController.Instance.SendMessage(jsonString, ClientType.LeHomeTemplateModule, callback);
                if (sent)
                {
                    Logger.Instance.Info(ClassName, "SendIntentDataToClient", "Intent(" + this.ModuleName + ") has been sent to " + ClientType.LeHomeTemplateModule.ToString());
                    return ProcessResult.Processing;
                }
                else
                {
                    Logger.Instance.Info(ClassName, "SendIntentDataToClient", "Intent(" + this.ModuleName + ") Failed to send intent to " + ClientType.LeHomeTemplateModule.ToString());
                    return ProcessResult.Error;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as one from a null intent, are logged under the module name and
                // returned as Error.
                Logger.Instance.Error(this.ModuleName, "SendIntentDataToClient", "Intent(" + this.ModuleName + ") Exception=" + ex.Message);
                return ProcessResult.Error;
            }
        }
    }
}
