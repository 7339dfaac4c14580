/*
 * Forwards a recognized intent to the client skill process and blocks until the client answers or
 * a per-module timeout ends. PerformIntentExecute first lets PreCheckExecute stop the call, then
 * builds a callback that decodes the client's JSON reply into captured locals and signals a
 * ManualResetEvent. SendIntentDataToClient wraps the intent in a Cognition_Intent service message
 * and sends it with that callback, and the method waits ClientTimeout milliseconds only when the
 * send reports Processing. The callback's values are copied into the result only if the event was
 * set in time; otherwise the reply is a timeout error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;

using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Message;
using Evritra.Voice.ModulePlugin;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    abstract class ClientHandledSkillModule : ServiceSkillModule
    {
        private static readonly string ClassName = "ClientHandledSkillModule";
        
        /// <summary>
        /// Sealed, so every client-handled module is limited to a normal user session;
        /// ServiceSkillModule.PerformIntent answers NeedLogin under an admin or locked session.
        /// </summary>
        public sealed override List<LogonState> WindowsLogonStates
        {
            get
            {
                return new List<LogonState>() { LogonState.NormalUser };
            }
        }

        /// <summary>
        /// Runs on the caller's thread and blocks it. The callback may run on another thread and
        /// writes only the locals declared below.
        /// </summary>
        protected sealed override SkillModuleResult PerformIntentExecute(DCCSResponseData dccsData)
        {            
            SkillModuleResult result = new SkillModuleResult();

            // An override that returns false ends the call here with the result it produced, and
            // nothing is sent to the client.
            if (!PreCheckExecute(dccsData, out result))
            {
                return result;
            }

            // These defaults are used only if the event is set without the callback having written
            // new values; the main thread reads them only after the event is set.
            ProcessResult processResult = ProcessResult.Failed;

            string callbackResponse = "";
            bool callbackWakeup = false;
            bool callbackHidePanel = false;
            SkillTTSType callbackSkillTTSType = SkillTTSType.Text;
            SkillResultActionData callbackAction = null;
            bool callbackUIInputProcessSkilResult = false;

            // A manual-reset event stays signaled, so a reply that arrives before WaitOne starts
            // is not lost.
            EventWaitHandle eventWaitHandle = new ManualResetEvent(false);
            MessageCallback callback = new MessageCallback((MsgFinishReason reason, string msg) =>
            {
                Logger.Instance.Info(ClassName, "PerformIntentExecute", "MessageCallback(" + this.ModuleName + ") reason is " + reason + ", msg is " + msg);
                // Any reason other than OK is reported to the user as a timeout, whatever the
                // actual cause.
                if (reason == MsgFinishReason.OK)
                {
                    try
                    {
                        // A reply that deserializes to null or throws, for example malformed JSON,
                        // becomes Processing_Failed with an Error result.
                        SkillIntentCallback dataModel = JsonConvert.DeserializeObject<SkillIntentCallback>(msg);
                        if(dataModel != null)
                        {
                            //response
                            callbackResponse = dataModel.Response;

                            //result
                            processResult = dataModel.Result;

                            //wakeup
                            callbackWakeup = dataModel.Wakeup;

                            callbackHidePanel = dataModel.HidePanel;

                            //TTSType
                            callbackSkillTTSType = dataModel.TTSType;

                            //action
                            callbackAction = dataModel.Action;

                            callbackUIInputProcessSkilResult = dataModel.UIInputProcessSkillResult;
                        }
                        else
                        {
                            callbackResponse = SpeechStrings.Processing_Failed;
                            processResult = ProcessResult.Error;
                        }              
                    }
                    catch
                    {
                        callbackResponse = SpeechStrings.Processing_Failed;
                        processResult = ProcessResult.Error;
                    }
                }
                else
                {
                    callbackResponse = SpeechStrings.Processing_Timeout;
                    processResult = ProcessResult.Error;
                }

                // The event is signaled only after all writes, so the waiting thread sees a
                // complete reply. If the wait already timed out, nothing reads these values and
                // they are dropped.
                eventWaitHandle?.Set();
            });

            // Kept apart from processResult, which the callback may already have written.
            ProcessResult sendResult = this.SendIntentDataToClient(dccsData, callback);


            // When sending fails, an Error result is returned.
            if (sendResult == ProcessResult.Processing)
            {
                // WaitOne returns false once ClientTimeout milliseconds, 5000 by default, pass
                // without a reply.
                if (eventWaitHandle.WaitOne(this.ClientTimeout))  // wait client moudle handle intent
                {
                    result.Response = callbackResponse;
                    result.Wakeup = callbackWakeup;
                    result.Result = processResult;
                    result.HidePanel = callbackHidePanel;
                    result.TTSType = callbackSkillTTSType;
                    result.Action = callbackAction;
                    result.UIInputProcessSkillResult = callbackUIInputProcessSkilResult;
                }
                else
                {
                    // A reply that arrives after this point still runs the callback but cannot
                    // change the returned result.
                    result.Response = SpeechStrings.Processing_Timeout;
                    result.Result = ProcessResult.Error;
                }
            }
            else
            {
                // Reached when SendIntentDataToClient returns Error, either because the send was
                // refused or because it threw.
                result.Response = SpeechStrings.Processing_Failed;
                result.Result = ProcessResult.Error;
            }

            return result;
        }

        
        /// <summary>
        /// Hook that lets a subclass reject an intent before it is sent. The default always
        /// proceeds and hands back an empty result.
        /// </summary>
        protected virtual bool PreCheckExecute(DCCSResponseData dccsData, out SkillModuleResult skillResult)
        {
            bool toProceed = true;

            skillResult = new SkillModuleResult();

            return toProceed;
        }
        
        /// <summary>
        /// Returns Processing when ServerMessageController accepted the message and Error
        /// otherwise. A thrown exception is logged and also becomes Error, so callers never see it.
        /// </summary>
        private ProcessResult SendIntentDataToClient(DCCSResponseData dccsData, MessageCallback callback)
        {          
            try
            {
                ContentData contentData = new ContentData()
                {
                    Name = this.ModuleName,
                    Content = dccsData,
                    ContentType = typeof(DCCSResponseData),
                };

                // The version is copied from the intent, so the client receives the same protocol
                // version the intent arrived with.
                ServiceMessage message = new ServiceMessage()
                {
                    Version = dccsData.Version,
                    Msg = ServiceMessages.Cognition.ToString(),
                    Command = CognitionCommand.Cognition_Intent.ToString(),
                    Content = contentData,
                };

                string jsonString = JsonConvert.SerializeObject(message);
                // The callback is registered together with the message; the client answers through
                // it with a finish reason and the reply text.
                bool sent = ServerMessageController.Instance.SendMessage(jsonString, ClientType.ClientSkills, callback);
                if (sent)
                {
                    Logger.Instance.Info(ClassName, "SendIntentDataToClient", "Intent(" + this.ModuleName + ") has been sent to ClientSkillModule");
                    return ProcessResult.Processing;
                }
                else
                {
                    Logger.Instance.Info(ClassName, "SendIntentDataToClient", "Intent(" + this.ModuleName + ") Failed to send intent to ClientSkillModule");
                    return ProcessResult.Error;
                }
            }            
            catch(Exception ex)
            {
                Logger.Instance.Error(this.ModuleName, "SendIntentDataToClient", "Intent(" + this.ModuleName + ") Exception=" + ex.Message);
                return ProcessResult.Error;
            }        
        }

        /// <summary>
        /// Milliseconds to wait for the client's reply. Modules whose client work takes longer
        /// override it, for example to 10000.
        /// </summary>
        public virtual int ClientTimeout { get; } = 5000;
    }
}
