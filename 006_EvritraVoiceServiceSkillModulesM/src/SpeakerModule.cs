/*
 * Handles speaker mute and volume requests in the service itself. CreateResponse turns the action
 * into one EntityValues entry: a wanted on flag for Mute/Unmute, or a target volume for the three
 * volume actions. It works from the current device volume and any number in the request, then
 * bounds the result to 0..100. ExecuteResponse branches on which key exists and sends the work to
 * SetMute or SetVolume; each builds the reply and, where set, an AddWidget action.
 */
using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Util.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.Voice.Service.SkillModules.Modules
{
    internal class SpeakerModule : ServiceHandledSkillModule
    {
        private static readonly string ClassName = "SpeakerModule";

        public override string ModuleName => "Speaker";

        public override List<string> ModuleIntents => new List<string>
        {
            "SetVolume",
            "IncreaseVolume",
            "DecreaseVolume",
            "Mute",
            "Unmute",
            "UIInput_QUATAVIK",
        };

        public override List<string> ControlIntents => null;

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // The flag is the wanted on state: Mute stores false, Unmute stores true.
            if(dccsData.Action.Equals("Mute", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add("SpeakerOnOff", false);
            }
            else if(dccsData.Action.Equals("Unmute", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add("SpeakerOnOff", true);
            }
            else if(dccsData.Action.Equals("IncreaseVolume", StringComparison.OrdinalIgnoreCase) ||
                    dccsData.Action.Equals("DecreaseVolume", StringComparison.OrdinalIgnoreCase) ||
                    dccsData.Action.Equals("SetVolume", StringComparison.OrdinalIgnoreCase))
            {
                int curValue = 0;
                // The current volume is read first; if that throws, the method returns without
                // storing a value and ExecuteResponse returns NotSupported.
                try
                {
                    curValue = AudioDevices.GetPlaybackDeviceVolume();
                    Logger.Instance.Info(ClassName, nameof(CreateResponse), "Current volume value is " + curValue);
                }
                catch
                {
                    Logger.Instance.Error(ClassName, nameof(CreateResponse), "Unable to get playback device volume, return null");
                    return;
                }

                // Convert and bound between 0 and 100
                int newVolume;
                
                // Gives the number in the request and whether it is an absolute level or a step.
                bool foundValue = dccsData.ExtractNumericalValue(out int value, out bool valueIsAbsolute);
                if (dccsData.Action.Equals("IncreaseVolume", StringComparison.OrdinalIgnoreCase))
                {
                    if(!foundValue)
                    {
                        // Default step of 10: a current 95 becomes 105 here and then 100 after
                        // clamping.
                        newVolume = curValue + 10;
                    }
                    else
                    {
                        // With a current 40 and a value of 15, a step gives 55 and an absolute
                        // value gives 15.
                        newVolume = valueIsAbsolute ? value : curValue + value;
                    }
                }
                else if (dccsData.Action.Equals("DecreaseVolume", StringComparison.OrdinalIgnoreCase) )
                {
                    if(!foundValue)
                    {
                        // A current 5 becomes -5 here and then 0 after clamping.
                        newVolume = curValue - 10;
                    }
                    else
                    {
                        newVolume = valueIsAbsolute ? value : curValue - value;
                    }
                }
                else if (dccsData.Action.Equals("SetVolume", StringComparison.OrdinalIgnoreCase))
                {
                    // Set needs an absolute number; a missing value or a step stores nothing,
                    // which leads to NotSupported.
                    if(!foundValue || !valueIsAbsolute)
                    {
                        Logger.Instance.Warn(ClassName, nameof(CreateResponse), $"Set volume requires a value");
                        return;    
                    }
                    else
                    {
                        newVolume = value;
                    }
                }
                else
                {
                    // Not reached, because the outer condition accepts only these three actions.
                    throw new InvalidOperationException("Logical impossibility but required for compiler (or parent \"if\" is wrong)");
                }

                newVolume = newVolume.Clamp(0, 100);
                EntityValues.Add("VolumeValue", newVolume);
            }
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            var moduleResult = new SkillModuleResult();

            // Mute is tested before volume.
            if (EntityValues.ContainsKey("SpeakerOnOff"))
            {
                moduleResult = SetMute(dccsData);          
            }
            else if (EntityValues.ContainsKey("VolumeValue"))
            {
                moduleResult = SetVolume(dccsData);              
            }
            else
            {
                Logger.Instance.Error(ClassName, nameof(ExecuteResponse), "Failed to get either entity value, no action is taken");
                moduleResult.Response = SpeechStrings.Unsupported;
                moduleResult.Result = ProcessResult.NotSupported;
            }

            return moduleResult;
        }

        private SkillModuleResult SetMute(DCCSResponseData dccsData)
        {
            var moduleResult = new SkillModuleResult();
            // Built before the state check, so both mute branches return the widget with the
            // stored flag.
            moduleResult.Action = new SkillResultActionData
            {
                ActionName = "AddWidget",
                ActionData = JsonConvert.SerializeObject(new WidgetData
                {
                    EntityValues = EntityValues,
                    DCCSResponse = dccsData
                })
            };
            
            bool speakerOn = (bool)EntityValues["SpeakerOnOff"];
            // Nullable current state; null never equals the flag, so the set path runs.
            bool? currentOn = AudioDevices.GetPlaybackDeviceOn();
            if(speakerOn == currentOn)
            {
                Logger.Instance.Info(ClassName, nameof(SetMute), $"Speaker is already {speakerOn}");
                moduleResult.Response = speakerOn ? SpeechStrings.Speaker_UnchangedUnmute : SpeechStrings.Speaker_UnchangedMute;
                moduleResult.Result = ProcessResult.Success;
            }
            else
            {
                Logger.Instance.Info(ClassName, nameof(SetMute), "Setting speakers to " + (speakerOn ? "on" : "off"));
                // The device call takes a mute flag, which is the inverse of the wanted on state.
                AudioDevices.SetPlaybackDeviceMute(!speakerOn);           

                moduleResult.Response = speakerOn ? SpeechStrings.Speaker_Unmute : SpeechStrings.Speaker_Mute;
                moduleResult.Result = ProcessResult.Success;
            }

            // Turning speakers off sets TTSType to None in both branches, after the reply is
            // chosen.
            if(!speakerOn)
            {
                moduleResult.TTSType = SkillTTSType.None;
            }

            return moduleResult;
        }

        private SkillModuleResult SetVolume(DCCSResponseData dccsData)
        {
            var moduleResult = new SkillModuleResult();

            try
            {
                // Conversion, clamp and device call sit inside the try, so any exception gives the
                // error reply with Failure and no widget action.
                int volume = Convert.ToInt32(EntityValues["VolumeValue"]);
                volume = volume.Clamp(0, 100);
                Logger.Instance.Info(ClassName, nameof(SetVolume), $"Setting volume to {volume}");
                AudioDevices.SetPlaybackDeviceVolume(volume);

                // The reply uses the clamped volume that was sent to the device.
                moduleResult.Response = string.Format(SpeechStrings.Speaker_VolumeChange, volume);
                moduleResult.Result = ProcessResult.Success;
                moduleResult.Action = new SkillResultActionData
                {
                    ActionName = "AddWidget",
                    ActionData = JsonConvert.SerializeObject(new WidgetData
                    {
                        EntityValues = EntityValues,
                        DCCSResponse = dccsData
                    })
                };
            }
            catch(Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(SetVolume), "Exception setting volume: " + e.Message, e);
                moduleResult.Response = SpeechStrings.ErrorResponse;
                moduleResult.Result = ProcessResult.Failure;
            }

            return moduleResult;
        }
    }
}
