/*
 * Switches the Bluetooth radio on or off by voice, behind a confirmation step. CreateResponse
 * records the wanted state under BluetoothRadioOnOff: true for TurnOn, false for TurnOff, null
 * otherwise. ExecuteResponse is called twice per request. The first call stores the action under
 * Confirmation and returns a prompt with an AddWidget action carrying the serialized entity values
 * and response. A later call with the UI input action finds Confirmation and removes it; on OK it
 * checks capability and current status before setting the radio, and on Cancel it just reports the
 * cancellation. The controller's asynchronous calls run on the thread pool and are waited on
 * synchronously.
 */
namespace Evritra.Voice.Client.SkillModules.Modules
{
    using Evritra.Voice.ActionEngine.DesktopSettings;
    using Evritra.Voice.Common;
    using Evritra.Voice.DataModels;
    using Evritra.Voice.Localization.Skills;
    using Newtonsoft.Json;
    using System;
    using System.Threading.Tasks;

    internal class BluetoothModule : ClientSkillModule
    {
        private static readonly string ClassName = "BluetoothModule";

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>
        /// The name of the module.
        /// </value>
        public override string ModuleName => "Bluetooth";

        /// <summary>Processes the DCCS response.</summary>
        /// <param name="dccsData">The DCCS data.</param>
        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Any action other than TurnOn or TurnOff leaves this null, and the null is still
            // stored, so the confirmed path later answers with the generic error.
            bool? radioMode = null;

            if (dccsData.Action.Equals("TurnOn", StringComparison.OrdinalIgnoreCase))
            {
                radioMode = true;
            }
            else if (dccsData.Action.Equals("TurnOff", StringComparison.OrdinalIgnoreCase))
            {
                radioMode = false;
            }

            this.EntityValues.Add("BluetoothRadioOnOff", radioMode);
        }

        /// <summary>
        /// Asks for confirmation and then switches the Bluetooth radio.
        /// </summary>
        /// <param name="dccsData">The DCCS data.</param>
        /// <returns>
        /// The skill result.
        /// </returns>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            // These defaults are returned unchanged when the confirmation text matches neither OK
            // nor Cancel, because neither branch below then touches info.
            SkillModuleResult info = new SkillModuleResult
            {
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.NotSuccessful,
            };

            // Only the UI input action together with a pending Confirmation entry counts as the
            // answer to the prompt; every other call, including a UI input with nothing pending,
            // falls to the prompt branch at the end.
            if (dccsData.Action.Equals(nameof(UIConstants.UIInputProcessSkillResult.UIInput_QUATAVIK), StringComparison.OrdinalIgnoreCase) && this.EntityValues.ContainsKey("Confirmation"))
            {
                this.EntityValues.TryGetValue("Confirmation", out object confirmation);
                // Removing the entry before acting means a repeated UI input finds nothing pending
                // and gets a fresh prompt instead.
                this.EntityValues.Remove("Confirmation");

                // The stored value's text is compared with the localized OK and Cancel labels; any
                // other text leaves the default error and does not end the conversation.
                if (confirmation.ToString() == DisplayStrings.OK)
                {
                    if (this.EntityValues["BluetoothRadioOnOff"] is bool radioMode)
                    {
                        // Task.Run lets the asynchronous controller call complete on the thread
                        // pool while .Result blocks this thread until it finishes; an unsupported
                        // radio stops here without any set attempt.
                        if (!Task.Run(() => BluetoothRadioController.Instance.GetBluetoothCapability()).Result)
                        {
                            info.Response = SpeechStrings.Bluetooth_NotSupported;
                            info.Result = ProcessResult.NotSuccessful;
                        }
                        else
                        {
                            // When the radio already reports the wanted state, nothing is set, yet
                            // the result counts as success and still re-renders the widget.
                            if (Task.Run(() => BluetoothRadioController.Instance.GetBluetoothStatus()).Result == radioMode)
                            {
                                info.Response = radioMode ? SpeechStrings.Bluetooth_UnchangedOn : SpeechStrings.Bluetooth_UnchangedOff;
                                info.Action = new SkillResultActionData
                                {
                                    ActionName = nameof(SkillResultActions.AddWidget),
                                    ActionData = JsonConvert.SerializeObject(new WidgetData
                                    {
                                        // pass back information about the Bluetooth action for re-rendering
                                        EntityValues = this.EntityValues,
                                        DCCSResponse = dccsData,
                                    }),
                                };
                                info.Result = ProcessResult.Successful;
                            }
                            else
                            {
                                // set modeConfirmation variable so that the task can return a response
                                bool modeConfirmation = false;

                                // Wait blocks until SetBluetoothStatus finishes, so the lambda's
                                // assignment to modeConfirmation is visible on the next line.
                                Task.Run(async () => modeConfirmation = await BluetoothRadioController.Instance.SetBluetoothStatus(radioMode)).Wait();

                                // verify the confirmation succeeds
                                if (modeConfirmation)
                                {
                                    info.Response = radioMode ? SpeechStrings.Bluetooth_On : SpeechStrings.Bluetooth_Off;

                                    info.Action = new SkillResultActionData
                                    {
                                        ActionName = nameof(SkillResultActions.AddWidget),
                                        ActionData = JsonConvert.SerializeObject(new WidgetData
                                        {
                                            // pass back information about the Bluetooth action for re-rendering
                                            EntityValues = this.EntityValues,
                                            DCCSResponse = dccsData,
                                        }),
                                    };
                                    info.Result = ProcessResult.Successful;
                                }
                                else
                                {
                                    // A failed switch returns only the on or off failure text,
                                    // with no widget action.
                                    info.Response = radioMode ? SpeechStrings.Bluetooth_On_Failed : SpeechStrings.Bluetooth_Off_Failed;
                                    info.Result = ProcessResult.NotSuccessful;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when BluetoothRadioOnOff holds null, meaning the original action
                        // was neither TurnOn nor TurnOff.
                        Logger.Instance.Warn(ClassName, nameof(CreateResponse), "Set bluetooth requires a value");
                        info.Response = SpeechStrings.ErrorResponse;
                        info.Result = ProcessResult.NotSuccessful;
                    }

                    // UI confirmation should end conversation
                    info.TTSType = SkillTTSType.EndOfConversation;
                    // Set on both the OK and Cancel paths, but not when the confirmation text
                    // matched neither label.
                    info.UIInputProcessSkillResult = true;
                }
                else if (confirmation.ToString() == DisplayStrings.Cancel)
                {
                    info.Result = ProcessResult.Successful;
                    info.Response = SpeechStrings.TaskCancelled;

                    // UI confirmation should end conversation
                    info.TTSType = SkillTTSType.EndOfConversation;
                    info.UIInputProcessSkillResult = true;
                }
            }
            else
            {
                info.Response = DisplayStrings.ConfirmationPrompt;
                info.Result = ProcessResult.Successful;

                // The triggering action is stored as the pending confirmation before serializing,
                // so the widget data already contains it.
                this.EntityValues.Add("Confirmation", dccsData.Action);

                info.Action = new SkillResultActionData
                {
                    ActionName = nameof(SkillResultActions.AddWidget),
                    ActionData = JsonConvert.SerializeObject(new WidgetData
                    {
                        // pass back information about the Bluetooth action for re-rendering
                        EntityValues = this.EntityValues,
                        DCCSResponse = dccsData,
                    })
                };

            }

            return info;
        }
    }
}
