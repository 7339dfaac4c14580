/*
 * Enables or disables the touchpad by voice. CreateResponse maps EnableTouchpad to true,
 * DisableTouchpad to false and any other action to null under the Touchpad key. ExecuteResponse
 * applies a non-null value through TouchpadSettings, blocking until its async result arrives, and
 * on success adds a widget action.
 */
using System;
using System.Threading.Tasks;

using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;

using Newtonsoft.Json;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    internal class TouchpadModule : ClientSkillModule
    {
        private static readonly string ClassName = nameof(TouchpadModule);

        private enum Entities
        {
            Touchpad
        }

        public override string ModuleName => "Touchpad";

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Null stands for an unrecognised action; it is still stored, so the Touchpad key is
            // always present when ExecuteResponse reads it.
            bool? setMode = null;

            // On "Enable"
            if (dccsData.Action.Equals("EnableTouchpad", StringComparison.OrdinalIgnoreCase))
            {

                setMode = true;
            }

            // On "Disable"
            else if (dccsData.Action.Equals("DisableTouchpad", StringComparison.OrdinalIgnoreCase))
            {
                setMode = false;
            }

            // Save value to entities
            EntityValues.Add(Entities.Touchpad.ToString(), setMode);
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            string response = SpeechStrings.ErrorResponse;
            bool ret = false;

            // Defaults to failure with the error text, which is what a null mode gets back.
            SkillModuleResult result = new SkillModuleResult()
            {
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.FAILURE
            };

            bool? mode = (bool?)EntityValues[Entities.Touchpad.ToString()];
            if (mode != null)
            {
                // sync the process of getting whether touchpad is connected.
                Task.Run(async () => (ret, response) = await TouchpadSettings.ToggleTouchpadResponse((bool)mode)).Wait();
                // The controller's text is used whether or not the toggle succeeded; only success
                // adds the AddWidget action.
                result.Response = response;
                if (ret)
                {
                    result.Result = ProcessResult.SUCCESS;

                    result.Action = new SkillResultActionData()
                    {
                        ActionName = nameof(CoreActions.AddWidget),
                        ActionData = JsonConvert.SerializeObject(new WidgetData()
                        {
                            EntityValues = this.EntityValues,
                            DCCSResponse = dccsData
                        })
                    };
                }
                return result;
            }
            Logger.Instance.Warn(ClassName, nameof(CreateResponse), "Set touchpad requires a value");

            return result;
        }
    }
}
