/*
 * Base class for client skill modules. PerformIntent checks the request, rebuilds EntityValues,
 * and picks a pair of hooks: CreateResponse then ExecuteResponse when the request names this
 * module, or the ControlIntents pair otherwise. Any exception in that flow is logged and becomes
 * an Unsupported result, so subclasses can let errors propagate. EntityValues is instance state
 * that is replaced on every call, so it holds only the latest request's values.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.Voice.Client.SkillModules
{
    public abstract class ClientSkillModule: SkillModule
    {
        /// <summary>
        /// Stored the entity value, used by the UIInput_QUATAVIK intent.
        /// Because user will input some parameters in the card so we need pass back the result to the card to update.
        /// </summary>
        public Dictionary<string, object> EntityValues { get; set; }

        /// <summary>
        /// Perform DCCS intent
        /// </summary>
        /// <param name="dccsData">DCCS response data</param>
        /// <returns>Perform result</returns>
        internal SkillModuleResult PerformIntent(DCCSResponseData dccsData)
        {
            try
            {
                if (dccsData == null)
                {
                    return new SkillModuleResult
                    {
                        Result = ProcessResult.Unsupported,
                        Response = SpeechStrings.Unsupported
                    };
                }

                // Module names match case-insensitively, but the action test below is an exact,
                // case-sensitive comparison.
                bool isValidModule = dccsData.Module.Equals(ModuleName, StringComparison.OrdinalIgnoreCase);
                if (dccsData.Action == "UIInput_QUATAVIK")
                {
                    // A card reply carries the whole dictionary as JSON in the first value of the
                    // first property. CreateResponse is skipped so the returned values survive. A
                    // missing property or value throws and yields Unsupported.
                    EntityValues = JsonConvert.DeserializeObject<Dictionary<string, object>>(dccsData.Properties[0].Values[0]);
                }
                else
                {
                    // A fresh dictionary per spoken request means values from an earlier card turn
                    // never leak into a new one.
                    EntityValues = new Dictionary<string, object>();
                    if (isValidModule)
                    {
                        CreateResponse(dccsData);
                    }
                    else
                    {
                        CreateResponse_ControlIntents(dccsData);
                    }
                }

                if (isValidModule)
                {
                    return ExecuteResponse(dccsData);
                }
                else
                {
                    return ExecuteResponse_ControlIntents(dccsData);
                }                
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(ClientSkillModule), nameof(PerformIntent), $"Exception={ex.Message}.");
                return new SkillModuleResult
                {
                    Result = ProcessResult.Unsupported,
                    Response = SpeechStrings.Unsupported
                };
            }
        }

        /// <summary>
        /// Create DCCS response
        /// </summary>
        /// <param name="dccsData">DCCS response data</param>
        protected abstract void CreateResponse(DCCSResponseData dccsData);

        /// <summary>
        /// Execute DCCS response
        /// </summary>
        /// <param name="dccsData">DCCS response data</param>
        /// <returns>DCCS response</returns>
        protected abstract SkillModuleResult ExecuteResponse(DCCSResponseData dccsData);

        protected virtual void CreateResponse_ControlIntents(DCCSResponseData dccsData)
        {
        }

        /// <summary>
        /// Default for requests that name another module: an Unsupported, text-spoken result with
        /// no wakeup and no action, unless a subclass overrides it.
        /// </summary>
        protected virtual SkillModuleResult ExecuteResponse_ControlIntents(DCCSResponseData dccsData)
        {
            return new SkillModuleResult
            {
                Result = ProcessResult.Unsupported,
                Response = SpeechStrings.Unsupported,
                TTSType = SkillTTSType.Text,
                Wakeup = false,
                Action = null
            };
        }
    }
}
