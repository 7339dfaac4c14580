/*
 * Turns Windows Night Light on or off from a TurnOn or TurnOff request. CreateResponse maps the
 * action name to a bool and stores it under NightLightModeOnOff; for any other action it logs and
 * stores nothing. ExecuteResponse hands over to SetEyecareSkill, which calls
 * WindowsNightLight.SetNightLight and turns its result into speech. A real change and a request
 * for the state already in effect both count as success. Both return an AddWidget action carrying
 * the request and EntityValues serialized as JSON.
 */
using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using System;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    class EyeCareModule : ClientSkillModule
    {
        private static readonly string ClassName = "EyeCareModule";

        public override string ModuleName { get { return "EyeCareMode"; } }

        private SkillModuleResult SetEyecareSkill(DCCSResponseData dccsData)
        {
            SkillModuleResult dataToReturn = new SkillModuleResult();

            // CreateResponse stores a bool? holding a value, which boxes to a plain bool, so this
            // pattern match succeeds for TurnOn and TurnOff.
            if (EntityValues["NightLightModeOnOff"] is bool setOn)
            {
                switch (WindowsNightLight.SetNightLight(setOn))
                {
                    case WindowsNightLight.SetNightLightResult.SetSuccess:
                        dataToReturn.Response = setOn ? SpeechStrings.Eyecare_On : SpeechStrings.Eyecare_Off;
                        dataToReturn.Result = ProcessResult.Success;
                        dataToReturn.Action = new SkillResultActionData()
                        {
                            ActionName = "AddWidget",
                            ActionData = JsonConvert.SerializeObject(new WidgetData()
                            {
                                DCCSResponse = dccsData,
                                EntityValues = EntityValues
                            })
                        };
                        break;

                    // The wording for both redundant results is chosen from the requested value,
                    // not from which of the two members came back.
                    case WindowsNightLight.SetNightLightResult.RedundantSetOn:
                    case WindowsNightLight.SetNightLightResult.RedundantSetOff:
                        dataToReturn.Response = setOn ? SpeechStrings.Eyecare_UnchangedOn : SpeechStrings.Eyecare_UnchangedOff;
                        dataToReturn.Result = ProcessResult.Success;
                        dataToReturn.Action = new SkillResultActionData()
                        {
                            ActionName = "AddWidget",
                            ActionData = JsonConvert.SerializeObject(new WidgetData()
                            {
                                DCCSResponse = dccsData,
                                EntityValues = EntityValues
                            })
                        };
                        break;

                    // Any other outcome from SetNightLight yields the generic error and no widget
                    // action.
                    default:
                        dataToReturn.Response = SpeechStrings.ErrorResponse;
                        dataToReturn.Result = ProcessResult.NotExecutedAssistableState;
                        break;
                }
            }
            else
            {
                Logger.Instance.Warn(ClassName, "SetEyecareSkill", "Value is required but not found");
                dataToReturn.Response = SpeechStrings.ErrorResponse;
                dataToReturn.Result = ProcessResult.NotExecutedAssistableState;
            }

            return dataToReturn;
        }

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Stays null for an unsupported action, so no NightLightModeOnOff entry is written and
            // SetEyecareSkill later finds no bool to act on.
            bool? on = null;
            if (dccsData.Action.Equals("TurnOn", StringComparison.OrdinalIgnoreCase))
                on = true;
            else if (dccsData.Action.Equals("TurnOff", StringComparison.OrdinalIgnoreCase))
                on = false;
            else
                Logger.Instance.Warn(ClassName, "CreateResponse", "Unsupported Action requested: " + dccsData.Action);

            if (on.HasValue)
            {
                EntityValues.Add("NightLightModeOnOff", on);
            }
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            return SetEyecareSkill(dccsData);
        }
    }
}
