/*
 * Turns airplane mode on or off in two turns. The spoken TurnOn or TurnOff request stores the
 * target state in EntityValues and gets a confirmation card. The card's UIInput_QUATAVIK reply
 * brings those values back, and an OK answer applies the stored state through AirplaneMode. A
 * Cancel answer ends the task and changes nothing.
 */
using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    class AirplaneModule : ClientSkillModule
    {
        private static readonly string ClassName = "AirplaneModule";
        public override string ModuleName => "AirplaneMode";

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Any action other than TurnOn or TurnOff (compared case-insensitively) leaves null
            // here, and the confirmation turn then logs a warning and returns the default failure.
            // For example, "turnoff" stores false. A null action throws, and PerformIntent reports
            // Unsupported.
            bool? airplaneMode = null;

            if (dccsData.Action.Equals("TurnOn", System.StringComparison.OrdinalIgnoreCase))
            {
                airplaneMode = true;
            }
            else if (dccsData.Action.Equals("TurnOff", System.StringComparison.OrdinalIgnoreCase))
            {
                airplaneMode = false;
            }

            EntityValues.Add("AirplaneModeOnOff", airplaneMode);
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult
            {
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.Failure
            };

            // A card reply with no Confirmation entry falls through to the prompt branch below.
            // That branch stores the reply's own action name as Confirmation and asks again.
            if (dccsData.Action.Equals("UIInput_QUATAVIK", System.StringComparison.OrdinalIgnoreCase) && EntityValues.ContainsKey("Confirmation"))
            {
                EntityValues.TryGetValue("Confirmation", out object p);
                // Only a Confirmation equal to the localized OK or Cancel text picks a branch. Any
                // other value, including the spoken action stored on the first turn, leaves the
                // default failure result. A null value throws here and ends as Unsupported.
                if (p.ToString() == DisplayStrings.OK)
                {
                    // A missing AirplaneModeOnOff key throws here, and PerformIntent reports
                    // Unsupported. A JSON null in the card data casts to a null bool? and takes
                    // the warning path.
                    bool? mode = (bool?)EntityValues["AirplaneModeOnOff"];
                    if (mode != null)
                    {
                        var (status, message) = (ProcessResult.Failure, SpeechStrings.ErrorResponse);
                        Task.Run(async () => (status, message) = await AirplaneMode.ToggleAirplaneResponse((bool)mode)).Wait();

                        result.Result = status;
                        result.Response = message;
                        result.TTSType = SkillTTSType.Text;

                        // Confirmation is removed before the widget data is serialized, so the
                        // answer is not carried forward in the payload.
                        EntityValues.Remove("Confirmation");

                        if (status == ProcessResult.Success)
                        {
                            result.Action = new SkillResultActionData
                            {
                                ActionName = "AddWidget",
                                ActionData = JsonConvert.SerializeObject(new WidgetData { EntityValues = EntityValues, DCCSResponse = dccsData, })
                            };
                        }
                        // This is set both after a toggle attempt and after a cancel, but not on
                        // the paths that fall back to the default failure.
                        result.UIInputProcessSkillResult = true;
                    }
                    else
                    {
                        Logger.Instance.Warn(ClassName, nameof(CreateResponse), "Set airplane requires a value");
                    }
                }
                else if (p.ToString() == DisplayStrings.Cancel)
                {
                    result.Result = ProcessResult.Success;
                    result.Response = SpeechStrings.TaskCancelled;
                    result.TTSType = SkillTTSType.Text;
                    result.UIInputProcessSkillResult = true;
                }
            }
            else
            {
                // First turn: the spoken action is stored under Confirmation, and the card
                // round-trips EntityValues back as a UIInput_QUATAVIK reply.
                result.Response = DisplayStrings.ConfirmationPrompt;
                result.Result = ProcessResult.Success;

                EntityValues.Add("Confirmation", dccsData.Action);

                result.Action = new SkillResultActionData
                {
                    ActionName = "AddWidget",
                    ActionData = JsonConvert.SerializeObject(new WidgetData { EntityValues = EntityValues, DCCSResponse = dccsData, })
                };
            }

            return result;
        }
    }
}
