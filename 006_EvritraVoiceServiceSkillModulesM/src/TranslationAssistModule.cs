/*
 * Turns subtitle and translation on/off requests into client actions. CreateResponse stores a
 * wanted on flag under one of two enum-named keys. ExecuteResponse sends the request to
 * SetSubtitle or SetTranslation by key, and each returns a reply with an action whose data is the
 * flag as text. A request that stored no key gets NotSupported.
 */
using Evritra.Voice.DataModels;
using Evritra.Voice.Common;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class TranslationAssistModule : ServiceHandledSkillModule
    {
        private static readonly string ClassName = "TranslationAssistModule";
        /// <summary>
        /// ToString of these names gives the EntityValues keys "SubtitleOnOff" and
        /// "TranslationOnOff".
        /// </summary>
        private enum NonWidgetEntities
        {
            SubtitleOnOff,
            TranslationOnOff
        }

        public override string ModuleName => "TranslationAssist";

        public override List<string> ModuleIntents => new List<string>
        {
            "LaunchSubtitle",
            "ExitSubtitle",
            "LaunchTranslation",
            "ExitTranslation"
        };

        public override List<string> ControlIntents => null;

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // The two chains are independent, but one action can match only one of the four names,
            // so at most one key is stored; any other action stores none.
            if(dccsData.Action.Equals("LaunchSubtitle", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add(NonWidgetEntities.SubtitleOnOff.ToString(), true);
            }
            else if (dccsData.Action.Equals("ExitSubtitle", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add(NonWidgetEntities.SubtitleOnOff.ToString(), false);
            }

            if (dccsData.Action.Equals("LaunchTranslation", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add(NonWidgetEntities.TranslationOnOff.ToString(), true);
            }
            else if (dccsData.Action.Equals("ExitTranslation", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add(NonWidgetEntities.TranslationOnOff.ToString(), false);
            }
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            // Subtitle is tested first, then translation; with neither key the result is
            // Unsupported with NotSupported.
            if (EntityValues.ContainsKey(NonWidgetEntities.SubtitleOnOff.ToString()))
            {
                return SetSubtitle();
            }
            else if (EntityValues.ContainsKey(NonWidgetEntities.TranslationOnOff.ToString()))
            {
                return SetTranslation();
            }
            return new SkillModuleResult
            {
                Response = SpeechStrings.Unsupported,
                Result = ProcessResult.NotSupported
            };
        }

        private SkillModuleResult SetSubtitle()
        {
            // Starts as an error with Failure and stays that way unless a flag value is found.
            var moduleResult = new SkillModuleResult
            {
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.Failure
            };
            object activationFlag = (EntityValues[NonWidgetEntities.SubtitleOnOff.ToString()]);
            // Unboxes the stored bool into a nullable so a missing value can be detected.
            bool? actionSwitch = (bool?)activationFlag;

            if (actionSwitch.HasValue)
            {
                moduleResult.Response = actionSwitch.Value ? SpeechStrings.Subtitle_On : SpeechStrings.Subtitle_Off;
                moduleResult.Result = ProcessResult.Success;
                // ActionData is the bool's text, "True" or "False".
                moduleResult.Action = new SkillResultActionData()
                {
                    ActionName = "ActivateSubtitle",
                    ActionData = actionSwitch.Value.ToString()
                };
                return moduleResult;
            }

            Logger.Instance.Warn(ClassName, nameof(CreateResponse), $"Set Subtitle requires a value");
            // Returns the default error result built above.
            return moduleResult;
        }

        private SkillModuleResult SetTranslation()
        {
            // Same flow as SetSubtitle, using the translation key, replies and the
            // ActivateTranslation action name.
            var moduleResult = new SkillModuleResult
            {
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.Failure
            };
            object activationFlag = (EntityValues[NonWidgetEntities.TranslationOnOff.ToString()]);
            bool? actionSwitch = (bool?)activationFlag;

            if (actionSwitch.HasValue)
            {
                moduleResult.Response = actionSwitch.Value ? SpeechStrings.Translation_On : SpeechStrings.Translation_Off;
                moduleResult.Result = ProcessResult.Success;
                moduleResult.Action = new SkillResultActionData()
                {
                    ActionName = "ActivateTranslation",
                    ActionData = actionSwitch.Value.ToString()
                };
                return moduleResult;
            }

            Logger.Instance.Warn(ClassName, nameof(CreateResponse), $"Set Translation requires a value");
            return moduleResult;
        }
    }
}
