/*
 * Turns microphone mute, unmute and beamforming requests into local device changes and spoken
 * replies. CreateResponse reads the request's action and stores one entry in EntityValues: a
 * desired on/off flag or a parsed beamforming mode. ExecuteResponse then picks its branch by which
 * key is present. Mute requests compare the wanted state with the current one and attach a widget
 * action. Beamforming requests check the mode, the device capability and the current mode before
 * trying to set it.
 */
using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Converters;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class MicrophoneModule : ServiceHandledSkillModule
    {
        /// <summary>
        /// Source name passed to every Logger call in this class.
        /// </summary>
        private static readonly string ClassName = "MicrophoneModule";
        /// <summary>
        /// Enum names are used as EntityValues keys through ToString, so BeamformingMode gives the
        /// key "BeamformingMode".
        /// </summary>
        private enum NonWidgetEntities
        {
            BeamformingMode
        }

        public override string ModuleName => "Microphone";

        public override List<string> ModuleIntents => new List<string>
        {
            "Mute",
            "Unmute",
            "SetBeamforming",
            "UIInput_QUATAVIK",
        };

        public override List<string> ControlIntents => null;

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Every action match ignores case; the stored flag is the wanted on state, so Mute
            // stores false and Unmute stores true.
            if (dccsData.Action.Equals("Mute", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add("MicrophoneOnOff", false);
            }
            else if (dccsData.Action.Equals("Unmute", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add("MicrophoneOnOff", true);
            }
            else if (dccsData.Action.Equals("SetBeamforming", StringComparison.OrdinalIgnoreCase))
            {
                // If no property has the BeamformingMode key, FirstOrDefault yields null, the
                // null-conditional chain gives a null string, and TryParse below fails.
                string extractedValue = dccsData?.Properties
                    ?.FirstOrDefault(e => e.Key.Equals(PropertyNames.BeamformingMode, StringComparison.OrdinalIgnoreCase))
                    ?.Values[0];

                // Case-insensitive parse, so a property value that differs from a member name only
                // in case still maps to that member.
                if (Enum.TryParse(extractedValue, true, out BeamformingController.BeamformingMode mode))
                {
                    Logger.Instance.Info(ClassName, nameof(CreateResponse), $"Parsed beamforming mode: {mode}");
                    EntityValues.Add(NonWidgetEntities.BeamformingMode.ToString(), mode);
                }
                else
                {
                    // No entity is stored on a failed parse, so ExecuteResponse falls through to
                    // its NotSupported branch.
                    Logger.Instance.Warn(ClassName, nameof(CreateResponse), $"Unable to parse extracted beamforming mode: {extractedValue}");
                }
            }
            else
            {
                // Any other action also stores nothing and ends in the NotSupported reply.
                Logger.Instance.Warn(ClassName, nameof(CreateResponse), $"Unexpected verb in Microphone response: {dccsData.Action}");
            }
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            var moduleResult = new SkillModuleResult();

            // The mute key is tested first, so it wins if both keys were ever present.
            if (EntityValues.ContainsKey("MicrophoneOnOff"))
            {
                moduleResult = SetMicrophoneMuteAction(dccsData);
            }
            else if(EntityValues.ContainsKey(NonWidgetEntities.BeamformingMode.ToString()))
            {
                moduleResult = SetMicrophoneBeamformingMode();
            }
            else
            {
                Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), $"Unexpected state: no expected EntityValues are set");

                moduleResult.Response = SpeechStrings.Unsupported;
                moduleResult.Result = ProcessResult.NotSupported;
            }

            return moduleResult; ;
        }

        private SkillModuleResult SetMicrophoneMuteAction(DCCSResponseData dccsData)
        {
            var moduleResult = new SkillModuleResult();
            bool micOn = (bool)EntityValues["MicrophoneOnOff"];
            // The current state is nullable; when it is null the equality below is false, so the
            // toggle path runs.
            bool? currentOn = AudioDevices.GetMicrophoneOn();

            if(micOn == currentOn)
            {
                // The state already matches, so nothing is written and the reply says it was
                // unchanged.
                moduleResult.Response = micOn ? SpeechStrings.Microphone_UnchangedUnmute : SpeechStrings.Microphone_UnchangedMute;
                moduleResult.Result = ProcessResult.Success;
            }
            else
            {
                Logger.Instance.Info(ClassName, nameof(SetMicrophoneMuteAction), "Setting microphone to " + (micOn ? "on" : "off"));
                // The argument is the wanted on state, not a flip of the current one.
                AudioDevices.MicrophoneToggle(micOn);

                moduleResult.Response = micOn ? SpeechStrings.Microphone_Unmute : SpeechStrings.Microphone_Mute;
                moduleResult.Result = ProcessResult.Success;
            }

            // Attached after either branch, so both the unchanged and changed replies carry a
            // widget built from the request and the stored flag.
            moduleResult.Action = new SkillResultActionData
            {
                ActionName = "AddWidget",
                ActionData = JsonConvert.SerializeObject(new WidgetData
                {
                    DCCSResponse = dccsData,
                    EntityValues = EntityValues
                })
            };

            return moduleResult;
        }

        private SkillModuleResult SetMicrophoneBeamformingMode()
        {
            BeamformingController.BeamformingMode? mode = (BeamformingController.BeamformingMode?)EntityValues[NonWidgetEntities.BeamformingMode.ToString()];
            // Unavailable is handled like a missing mode and yields the error reply with Failure.
            if(mode is null || mode == BeamformingController.BeamformingMode.Unavailable)
            {
                Logger.Instance.Warn(ClassName, nameof(SetMicrophoneBeamformingMode), $"BeamformingMode is required but not found");

                return new SkillModuleResult
                {
                    Response = SpeechStrings.ErrorResponse,
                    Result = ProcessResult.Failure
                };
            }

            // Capability is checked before the current mode is read, so unsupported hardware gets
            // its own reply and no set is attempted.
            if(!BeamformingController.GetMicBeamformingCapability())
            {
                return new SkillModuleResult
                {
                    Response = SpeechStrings.Microphone_Beamforming_NotSupported,
                    Result = ProcessResult.Failure
                };
            }

            // Localized once and reused by all three replies below.
            string localizedBeamformingMode = EnumLocalizationConverter.Convert(mode, (CultureInfo)null);

            var curMode = BeamformingController.GetMicBeamforming();
            // When the device already reports the wanted mode, no write happens and the reply is
            // Success.
            if(curMode == mode)
            {
                Logger.Instance.Info(ClassName, nameof(SetMicrophoneBeamformingMode), $"Beamforming mode is already set to {mode}");
                return new SkillModuleResult
                {
                    Response = string.Format(SpeechStrings.Microphone_BeamformingAlreadySet, localizedBeamformingMode),
                    Result = ProcessResult.Success
                };
            }
            else
            {
                // The bool returned by TrySetMicBeamforming chooses between the changed reply with
                // Success and the change-failed reply with Failure.
                return BeamformingController.TrySetMicBeamforming(mode.Value) ? new SkillModuleResult
                {
                    Response = string.Format(SpeechStrings.Microphone_BeamformingChanged, localizedBeamformingMode),
                    Result = ProcessResult.Success
                }
                : new SkillModuleResult
                {
                    Response = string.Format(SpeechStrings.Microphone_BeamformingChangeFailed, localizedBeamformingMode),
                    Result = ProcessResult.Failure
                };
            }
        }
    }
}
