/*
 * Turns camera privacy mode on or off by voice after the user confirms. CreateResponse maps TurnOn
 * and DisablePrivacyMode to privacy off, and TurnOff and EnablePrivacyMode to privacy on, storing
 * that flag under CameraPrivacyModeOnOff. For the UI input action it adds nothing, so the
 * confirmation round keeps the first round's entities. ExecuteResponse first returns a prompt and
 * stores the action under Confirmation. On a later UI input it removes that entry and, on OK,
 * checks CameraPrivacy capability and current status before changing it, attaching an AddWidget
 * action only on success.
 */
namespace Evritra.Voice.Client.SkillModules.Modules
{
    using Evritra.Voice.ActionEngine.DesktopSettings;
    using Evritra.Voice.Common;
    using Evritra.Voice.DataModels;
    using Evritra.Voice.Localization.Skills;
    using Newtonsoft.Json;
    using System;

    internal class CameraModule : ClientSkillModule
    {
        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>
        /// The name of the module.
        /// </value>
        public override string ModuleName => "Camera";

        /// <summary>Processes the DCCS response.</summary>
        /// <param name="dccsData">The DCCS data.</param>
        /// <exception cref="System.ArgumentNullException">dccsData</exception>
        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            if (dccsData == null)
            {
                throw new ArgumentNullException(nameof(dccsData));
            }

            // This comparison is case-sensitive; returning here stops the confirmation round from
            // recording a new privacy flag.
            if (dccsData.Action.Equals(nameof(UIConstants.UIInputProcessSkillResult.UIInput_QUATAVIK)))
            {
                return;
            }

            // See if the action is for enabling or disabling the privacy mode
            bool? isPrivacyModeEnabled = null;
            if (dccsData.Action.Equals("TurnOn", StringComparison.OrdinalIgnoreCase) || dccsData.Action.Equals("DisablePrivacyMode", StringComparison.OrdinalIgnoreCase))
            {
                // Turning the camera on means disabling privacy mode, so TurnOn maps to false and
                // TurnOff to true.
                isPrivacyModeEnabled = false;
            }
            else if (dccsData.Action.Equals("TurnOff", StringComparison.OrdinalIgnoreCase) || dccsData.Action.Equals("EnablePrivacyMode", StringComparison.OrdinalIgnoreCase))
            {
                isPrivacyModeEnabled = true;
            }

            // Add the privacy mode flag
            if (isPrivacyModeEnabled.HasValue)
            {
                // Unrecognised actions add no key, which the TryGetValue check in ExecuteResponse
                // then answers as not supported.
                EntityValues.Add("CameraPrivacyModeOnOff", isPrivacyModeEnabled);
            }
        }

        /// <summary>
        /// Executes the specified DCCS data.
        /// </summary>
        /// <param name="dccsData">The DCCS data.</param>
        /// <returns>Skill result</returns>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SkillModuleResult info = new SkillModuleResult
            {
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.NotSuccessful
            };

            // The answer round needs both the UI input action and a pending Confirmation entry;
            // anything else returns the prompt.
            if (dccsData.Action.Equals(nameof(UIConstants.UIInputProcessSkillResult.UIInput_QUATAVIK), StringComparison.OrdinalIgnoreCase) && this.EntityValues.ContainsKey("Confirmation"))
            {
                this.EntityValues.TryGetValue("Confirmation", out object confirmation);
                this.EntityValues.Remove("Confirmation");

                // Text other than the OK or Cancel label leaves the default error result and does
                // not end the conversation.
                if (confirmation.ToString() == DisplayStrings.OK)
                {
                    // TryGetValue combined with the type pattern covers both a missing key and a
                    // non-bool value.
                    if (this.EntityValues.TryGetValue("CameraPrivacyModeOnOff", out object obj) && obj is bool isPrivacyModeEnabled)
                    {
                        // Capability is checked first, so the status of an unsupported camera is
                        // never read.
                        if (!CameraPrivacy.GetCameraPrivacyCapability())
                        {
                            info.Response = SpeechStrings.CameraPrivacy_NotSupported;
                            info.Result = ProcessResult.NotSuccessful;
                        }
                        else if (isPrivacyModeEnabled == CameraPrivacy.GetCameraPrivacyStatus())
                        {
                            info.Response = isPrivacyModeEnabled ? SpeechStrings.CameraPrivacy_UnchangedOn : SpeechStrings.CameraPrivacy_UnchangedOff;
                            info.Result = ProcessResult.Successful;
                        }
                        else
                        {
                            // This branch reports success once SetCameraPrivacy returns, choosing
                            // the spoken text from the requested flag.
                            CameraPrivacy.SetCameraPrivacy(isPrivacyModeEnabled);
                            info.Response = isPrivacyModeEnabled ? SpeechStrings.CameraPrivacy_On : SpeechStrings.CameraPrivacy_Off;
                            info.Result = ProcessResult.Successful;
                        }

                        // Only the unchanged and changed outcomes get the widget action; an
                        // unsupported camera returns plain text.
                        if (info.Result == ProcessResult.Successful)
                        {
                            info.Action = new SkillResultActionData
                            {
                                ActionName = nameof(SkillResultActions.AddWidget),
                                ActionData = JsonConvert.SerializeObject(new WidgetData
                                {
                                    DCCSResponse = dccsData,
                                    EntityValues = this.EntityValues
                                }),
                            };
                        }
                    }
                    else
                    {
                        info.Response = SpeechStrings.CameraPrivacy_NotSupported;
                        // A missing or non-bool flag gets the not-supported text but a
                        // FailedActionExecution result, unlike the NotSuccessful given for an
                        // unsupported camera.
                        info.Result = ProcessResult.FailedActionExecution;
                    }

                    // UI confirmation should end conversation
                    info.TTSType = SkillTTSType.EndOfConversation;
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

                //Add the additional Entity information need for confirming the action
                this.EntityValues.Add("Confirmation", dccsData.Action);

                info.Action = new SkillResultActionData
                {
                    ActionName = nameof(SkillResultActions.AddWidget),
                    ActionData = JsonConvert.SerializeObject(new WidgetData
                    {
                        DCCSResponse = dccsData,
                        EntityValues = this.EntityValues
                    }),
                };

            }

            return info;
        }
    }
}
