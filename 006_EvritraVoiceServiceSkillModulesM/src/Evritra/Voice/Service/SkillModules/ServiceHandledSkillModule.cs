/*
 * Runs intents inside the service itself instead of sending them to a client. PerformIntentExecute
 * resets or fills EntityValues, lets a subclass build state in CreateResponse or
 * CreateResponse_ControlIntents, then returns what ExecuteResponse or
 * ExecuteResponse_ControlIntents produces. The own path or the control path is chosen only by
 * whether the intent's Module matches ModuleName.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Evritra.Voice.Service.SkillModules
{
    public abstract class ServiceHandledSkillModule : ServiceSkillModule
    {
        /// <summary>
        /// Sealed, so service-handled modules work for normal and admin users and also while the
        /// session is locked.
        /// </summary>
        public sealed override List<LogonState> WindowsLogonStates
        {
            get
            {
                return new List<LogonState>() { LogonState.NormalUser, LogonState.AdminUser, LogonState.Locked };
            }
        }

        /// <summary>
        /// Replaced on every call, so values never carry over from one intent to the next. For
        /// actions other than UIInput_QUATAVIK it is an empty dictionary.
        /// </summary>
        public Dictionary<string, object> EntityValues { get; set; }

        protected sealed override SkillModuleResult PerformIntentExecute(DCCSResponseData dccsData)
        {
            if (dccsData != null)
            {
                // Ignores case, so a Module of avcontrol matches AVControl. The UIInput_QUATAVIK
                // test below, by contrast, compares the action text exactly.
                bool isMyIntent = dccsData.Module.Equals(this.ModuleName, StringComparison.OrdinalIgnoreCase);

                // A UIInput_QUATAVIK action carries its entities as a JSON object in the first value of
                // the first property. It throws if either list is empty, and PerformIntent turns
                // that into an Unsupported reply.
                if (dccsData.Action == "UIInput_QUATAVIK")
                {
                    EntityValues = JsonConvert.DeserializeObject<Dictionary<string, object>>(dccsData.Properties[0].Values[0]);
                }
                else
                {
                    EntityValues = new Dictionary<string, object>();

                    // The Create step is skipped for UIInput_QUATAVIK, so ExecuteResponse must cope
                    // with state left over from an earlier call.
                    if (isMyIntent)
                        CreateResponse(dccsData);
                    else
                        CreateResponse_ControlIntents(dccsData);
                }

                if (isMyIntent)
                    return ExecuteResponse(dccsData);
                else
                    return ExecuteResponse_ControlIntents(dccsData);
            }

            // Reached only with a null intent, which ServiceSkillModule.PerformIntent already
            // rejects before calling this.
            return new SkillModuleResult()
            {
                Result = ProcessResult.Failed,
                Response = SpeechStrings.Unsupported
            };
        }

        protected virtual void CreateResponse(DCCSResponseData dccsData)
        {

        }

        /// <summary>
        /// Default reply when a subclass does not handle its own intents: Failed with Unsupported,
        /// spoken as plain text.
        /// </summary>
        protected virtual SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            return new SkillModuleResult()
            {
                Result = ProcessResult.Failed,
                Response = SpeechStrings.Unsupported,
                TTSType = SkillTTSType.Text,
                Wakeup = false,
                Action = null
            };
        }

        protected virtual void CreateResponse_ControlIntents(DCCSResponseData dccsData)
        {

        }

        protected virtual SkillModuleResult ExecuteResponse_ControlIntents(DCCSResponseData dccsData)
        {
            return new SkillModuleResult()
            {
                Result = ProcessResult.Failed,
                Response = SpeechStrings.Unsupported,
                TTSType = SkillTTSType.Text,
                Wakeup = false,
                Action = null
            };
        }
    }
}
