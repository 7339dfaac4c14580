/*
 * Turns a spoken power command into a two-turn exchange. On the first turn the user is asked to
 * confirm. On a later turn, carrying the answer, the machine is put to sleep or shut down.
 * CreateResponse records the requested action as a true flag in the shared EntityValues.
 * ExecuteResponse reads that flag together with a "Confirmation" entry that it writes itself on
 * the first turn. The first-turn prompt also returns an AddWidget action that carries the
 * serialized entity set and the service response.
 */
using Evritra.Voice.ActionEngine;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using DesktopSettings = Evritra.Voice.ActionEngine.DesktopSettings;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    /// <summary>
    /// Governs skill module for controlling power- related system commands.
    /// </summary>
    class PowerModule : ClientSkillModule
    {
        private static readonly string ClassName = "PowerModule";

        public override string ModuleName => "Power";

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Only the two exact, case-sensitive action names are recognised. Any other name adds
            // no flag, so a confirmed request later ends in the Unsupported branch and is marked
            // Failed.
            switch (dccsData.Action)
            {   
                case "SleepOn":
                    EntityValues.Add("SleepOn", true);
                    break;
                case "ShutDown":
                    EntityValues.Add("ShutDown", true);
                    break;               
                default:
                    Logger.Instance.Warn(ClassName, nameof(CreateResponse), $"Invalid action name {dccsData.Action}");
                    break;
            }
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            var skillResult = new SkillModuleResult();
            
            // The presence of a Confirmation entry is what separates the answer turn from the
            // first turn. The entry is written in the else branch below.
            if (EntityValues.ContainsKey("Confirmation"))
            {
                EntityValues.TryGetValue("Confirmation", out object confirmationObj);
                // The stored value is compared as text with the localized OK and Cancel labels. A
                // value matching neither label skips both branches, and the result is returned
                // with its default fields.
                if (confirmationObj.ToString() == DisplayStrings.OK)
                {
                    // SleepOn is checked first and its branch returns, so if both flags were
                    // present only sleep would be handled.
                    if (EntityValues.ContainsKey("SleepOn"))
                    {
                        // The flag must be a boolean true. A false or non-boolean value gives the
                        // error response marked Degraded, and power state is left untouched.
                        if (EntityValues["SleepOn"] is bool sleepOn && sleepOn)
                        {
                            skillResult.Response = SpeechStrings.Power_SleepMode_On;
                            skillResult.Result = ProcessResult.Success;

                            DesktopSettings.PowerAndBattery.SetSuspendState();
                        }
                        else
                        {
                            skillResult.Response = SpeechStrings.ErrorResponse;
                            skillResult.Result = ProcessResult.Degraded;
                        }
                        return skillResult;
                    }

                    if (EntityValues.ContainsKey("ShutDown"))
                    {
                        if (EntityValues["ShutDown"] is bool shutDown && shutDown)
                        {
                            skillResult.Response = SpeechStrings.Power_ShutDown;
                            skillResult.Result = ProcessResult.Success;

                            DesktopSettings.PowerAndBattery.ShutDownState();
                        }
                        else
                        {
                            skillResult.Response = SpeechStrings.ErrorResponse;
                            skillResult.Result = ProcessResult.Degraded;
                        }
                        return skillResult;
                    }

                    skillResult.Response = SpeechStrings.Unsupported;
                    skillResult.Result = ProcessResult.Failed;
                }
                else if (confirmationObj.ToString() == DisplayStrings.Cancel)
                {
                    // Cancelling counts as a successful outcome. The cancellation is spoken as
                    // plain text, and UIInputProcessSkillResult is set.
                    skillResult.Result = ProcessResult.Success;
                    skillResult.Response = SpeechStrings.TaskCancelled;
                    skillResult.TTSType = SkillTTSType.Text;
                    skillResult.UIInputProcessSkillResult = true;
                }
            }
            else
            {
                // The prompt is returned as a success, and the requested action name is stored
                // under Confirmation.
                skillResult.Response = DisplayStrings.ConfirmationPrompt;
                skillResult.Result = ProcessResult.Success;
                EntityValues.Add("Confirmation", dccsData.Action);
                
                // EntityValues is serialized after the Confirmation entry is added, so the widget
                // payload holds both the action flag and the confirmation entry.
                skillResult.Action = new SkillResultActionData
                {
                    ActionName = "AddWidget",
                    ActionData = JsonConvert.SerializeObject(new WidgetData
                    {
                        EntityValues = EntityValues,
                        DCCSResponse = dccsData
                    })
                };
            }

            return skillResult;
        }
    }
}
