/*
 * Turns parsed voice commands into screen changes: brightness, projection mode and resolution.
 * CreateResponse runs first and records what to do in EntityValues under a key per feature,
 * without touching the system. ExecuteResponse then picks a handler by which key it finds,
 * checking brightness, then projection, then width. Brightness targets are computed against the
 * current level and clamped to 0–100. Projection falls back to a default per action when no mode
 * is spoken, and resolution reads width and height straight from the command properties.
 */
using System;
using System.Diagnostics;
using System.Linq;

using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Util.Extensions;

using Newtonsoft.Json;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    internal class ScreenModule : ClientSkillModule
    {
        private static readonly string ClassName = nameof(ScreenModule);

        /// <summary>
        /// Its Projection member's name is the EntityValues key that marks a projection command;
        /// ExecuteResponse looks for that key to route to the projection handler.
        /// </summary>
        private enum NonWidgetEntities
        {
            Projection
        }

        public override string ModuleName => "ScreenSettings";

        /// <summary>
        /// Set by CreateResponse when a SwitchProjectionMode command names no parseable mode; the
        /// out-parameter SwitchProjectionMode then opens the system projection settings page
        /// instead of changing the mode itself.
        /// </summary>
        private bool showProjectionSettingsPage = false;
        /// <summary>
        /// Never reassigned, so a switch command without a parseable mode always raises the
        /// settings-page flag.
        /// </summary>
        private readonly bool askUserToChooseEnabled = true;

        /// <summary>
        /// Checks in order: the settings-page flag, then whether the stored mode is already
        /// current, then tries the change; only a failed change gives FAILURE. Reads the mode from
        /// EntityValues, so CreateResponse must have stored it first.
        /// </summary>
        private ProcessResult SwitchProjectionMode(out string response)
        {
            if (showProjectionSettingsPage)
            {
                Logger.Instance.Info(ClassName, nameof(SwitchProjectionMode), $"Launching projection settings page ... ");
                // The ms-settings URI opens Windows Settings at the projection page; the mode
                // stored in EntityValues is not applied on this path.
                Process.Start("ms-settings-displays-topology:projection");
                response = SpeechStrings.Screen_ProjectionSelect;

                return ProcessResult.SUCCESS;
            }

            var mode = (ProjectionModeController.ProjectionMode)EntityValues[NonWidgetEntities.Projection.ToString()];
            // Skips the change when already in that mode and still reports success, with a message
            // naming the mode.
            if (ProjectionModeController.GetCurrentProjectionMode().Equals(mode))
            {
                Logger.Instance.Info(ClassName, nameof(SwitchProjectionMode), $"Projection mode is already set to {Enum.GetName(typeof(ProjectionModeController.ProjectionMode), mode)}");
                response = string.Format(SpeechStrings.Screen_ProjectionAlreadySet, Enum.GetName(typeof(ProjectionModeController.ProjectionMode), mode));

                return ProcessResult.SUCCESS;
            }

            if (ProjectionModeController.TrySetProjectionModeTo(mode))
            {
                Logger.Instance.Info(ClassName, nameof(SwitchProjectionMode), $"Projection mode changed to: {Enum.GetName(typeof(ProjectionModeController.ProjectionMode), mode)}");
                response = string.Format(SpeechStrings.Screen_ProjectionChanged, Enum.GetName(typeof(ProjectionModeController.ProjectionMode), mode));

                return ProcessResult.SUCCESS;
            }

            response = SpeechStrings.Screen_ProjectionChangeFailed;
            return ProcessResult.FAILURE;
        }

        /// <summary>
        /// For an action it does not recognise nothing is stored, and ExecuteResponse answers such
        /// a command as unsupported.
        /// </summary>
        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            if (dccsData.Action.Equals("SetBrightness", StringComparison.OrdinalIgnoreCase)
                || dccsData.Action.Equals("IncreaseBrightness", StringComparison.OrdinalIgnoreCase)
                || dccsData.Action.Equals("DecreaseBrightness", StringComparison.OrdinalIgnoreCase))
            {
                var currentBrightness = ScreenSettings.GetBrightness();
                // With no readable brightness nothing is stored, so ExecuteResponse skips
                // brightness and, with no other key present, replies unsupported.
                if (!currentBrightness.HasValue)
                {
                    Logger.Instance.Warn(ClassName, nameof(CreateResponse), "Brightness not supported on this system");
                    return;
                }

                byte targetBrightness;

                // Get word2number value if exists
                bool foundNumberValue = ValueHelper.ExtractNumericalValue(dccsData, out int directNumberValue, out bool isPercentage);

                // On "Set" For Absolute value only, only act when set
                if (dccsData.Action.Equals("SetBrightness", StringComparison.OrdinalIgnoreCase))
                {
                    // Require value and percentage only
                    if (!(foundNumberValue && isPercentage))
                    {
                        Logger.Instance.Warn(ClassName, nameof(CreateResponse), "Set brightness requires a value");
                        return;
                    }

                    // A percentage is the absolute target, e.g. "set brightness to 70%" gives 70.
                    targetBrightness = (byte)directNumberValue;
                }

                // On "Increase" Because they can use absolute and relative values
                else if (dccsData.Action.Equals("IncreaseBrightness", StringComparison.OrdinalIgnoreCase))
                {
                    // If no value found, default to delta +10
                    if (!foundNumberValue)
                    {
                        // Example: current 95 gives 105 here, which the clamp below brings down to
                        // 100.
                        targetBrightness = (byte)(currentBrightness + 10);
                    }
                    // If value is not percentage, assume they forgot "by"
                    else if (!isPercentage)
                    {
                        // Example: current 40 and "increase 15" gives 55.
                        targetBrightness = (byte)(currentBrightness + directNumberValue);
                    }
                    // Values are correct, set target
                    else
                    {
                        // A percentage means an absolute level even on increase, so "increase to
                        // 30%" from 50 sets 30, which lowers it.
                        targetBrightness = (byte)directNumberValue;
                    }
                }

                // On "Decrease" Because they can use absolute and relative values
                else if (dccsData.Action.Equals("DecreaseBrightness", StringComparison.OrdinalIgnoreCase))
                {
                    // If no value found, default to delta -10
                    if (!foundNumberValue)
                    {
                        var newValue = currentBrightness - 10;
                        // Computed as a signed value and floored at 0 before the byte cast; e.g.
                        // current 5 gives -5, stored as 0.
                        targetBrightness = newValue <= 0 ? (byte)0 : (byte)newValue;
                    }
                    // If value is not percentage, assume they forgot "by"
                    else if (!isPercentage)
                    {
                        var newValue = currentBrightness - directNumberValue;
                        // Example: current 40 and "decrease 50" gives -10, floored to 0.
                        targetBrightness = newValue <= 0 ? (byte)0 : (byte)newValue;
                    }
                    // Values are correct, set target
                    else
                    {
                        targetBrightness = (byte)directNumberValue;
                    }
                }

                // Compiler stupidity requires this block despite the fact theoretically it would never hit
                else
                {
                    // Reachable only if the action names tested by the outer if and by this chain
                    // stop matching.
                    throw new InvalidOperationException("Logical impossibility but required for compiler (or parent \"if\" is wrong)");
                }

                // Clamp value
                targetBrightness = targetBrightness.Clamp<byte>(0, 100);

                // Save value to entities
                EntityValues.Add("BrightnessValue", targetBrightness);
            }

            else if (dccsData.Action.Equals("SwitchProjectionMode", StringComparison.OrdinalIgnoreCase) ||
                     dccsData.Action.Equals("StartProjection", StringComparison.OrdinalIgnoreCase) ||
                     dccsData.Action.Equals("StopProjection", StringComparison.OrdinalIgnoreCase))
            {
                // Reset on every projection command so the flag from an earlier switch without a
                // mode does not carry over.
                showProjectionSettingsPage = false;
                // Takes the first value of the first ProjectionMode property, matched
                // case-insensitively; a missing property gives null, which TryParse rejects.
                var v = dccsData.Properties?.FirstOrDefault(e => e.Key.Equals(PropertyNames.ProjectionMode, StringComparison.OrdinalIgnoreCase))?.Values?[0];
                // Parsing ignores case, so "extend" matches Extend; on failure the default is
                // chosen by action.
                if (!Enum.TryParse(v, true, out ProjectionModeController.ProjectionMode mode))
                {
                    if (dccsData.Action.Equals("StartProjection", StringComparison.OrdinalIgnoreCase))
                        mode = ProjectionModeController.ProjectionMode.Duplicate;
                    else if (dccsData.Action.Equals("StopProjection", StringComparison.OrdinalIgnoreCase))
                        mode = ProjectionModeController.ProjectionMode.PCScreenOnly;
                    else if (dccsData.Action.Equals("SwitchProjectionMode", StringComparison.OrdinalIgnoreCase))
                    {
                        if(askUserToChooseEnabled == true)
                        {
                            showProjectionSettingsPage = true;
                        }
                        // A mode is still stored here, so ExecuteResponse finds the projection key
                        // even when the settings page is to be shown.
                        mode = ProjectionModeController.GetNextProjectionMode();
                    }
                }
                EntityValues.Add(NonWidgetEntities.Projection.ToString(), mode);
            }

            // We only have one such config
            else if (dccsData.Action.Equals("SetResolution", StringComparison.OrdinalIgnoreCase))
            {
                // Only the presence of the Width key matters; its value is the Height property
                // name, and the real numbers are read from the command again in SetResolution.
                EntityValues.Add(PropertyNames.Width, PropertyNames.Height);
            }
        }

        /// <summary>
        /// CreateResponse stores at most one of these keys per command; if several were present,
        /// brightness would win over projection, and projection over resolution.
        /// </summary>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult();
            if (EntityValues.ContainsKey("BrightnessValue"))
            {
                result = this.SetBrightness(dccsData);
            }
            else if (EntityValues.ContainsKey(NonWidgetEntities.Projection.ToString()))
            {
                result = this.SwitchProjectionMode();
            }
            else if (EntityValues.ContainsKey(PropertyNames.Width))
            {
                result = this.SetResolution(dccsData);
            }
            else
            {
                result.Response = SpeechStrings.Unsupported;
                result.Result = ProcessResult.UNSUPPORTED;
            }
            return result;

        }

        /// <summary>
        /// Clamps the stored value to 0–100 again, applies it, and on success returns an AddWidget
        /// action whose data is the serialized EntityValues and command.
        /// </summary>
        private SkillModuleResult SetBrightness(DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult();


            int brightnessValue = Convert.ToInt32(EntityValues["BrightnessValue"]);
            if (brightnessValue < 0 || brightnessValue > 100)
            {
                brightnessValue = brightnessValue.Clamp(0, 100);
                Logger.Instance.Warn(ClassName, nameof(SetBrightness), "Brightness value can only be between 0 and 100");
            }

            if (ScreenSettings.SetBrightness((byte)brightnessValue))
            {
                Logger.Instance.Info(ClassName, nameof(SetBrightness), $"Brightness changed to: {brightnessValue}");
                result.Response = string.Format(SpeechStrings.Screen_BrightnessChange, brightnessValue);

                result.Action = new SkillResultActionData()
                {
                    ActionName = nameof(CoreActions.AddWidget),
                    ActionData = JsonConvert.SerializeObject(new WidgetData()
                    {
                        EntityValues = this.EntityValues,
                        DCCSResponse = dccsData
                    })
                };

                result.Result = ProcessResult.SUCCESS;
            }
            else
            {
                result.Response = SpeechStrings.Screen_BrightnessFailed;
                result.Result = ProcessResult.FAILURE;
            }

            return result;

        }

        /// <summary>
        /// Applies the stored mode without the settings-page or already-set checks of the
        /// out-parameter overload; it starts as UNSUPPORTED, but every path below overwrites that.
        /// </summary>
        private SkillModuleResult SwitchProjectionMode()
        {
            SkillModuleResult result = new SkillModuleResult()
            {
                Response = SpeechStrings.Unsupported,
                Result = ProcessResult.UNSUPPORTED
            };
            // Times the mode lookup and the change; the elapsed milliseconds are logged at debug
            // level.
            var sw = new Stopwatch();

            sw.Start();
            var mode = (ProjectionModeController.ProjectionMode)EntityValues[NonWidgetEntities.Projection.ToString()];
            string modeStr;
            // Maps the mode to its display text; a value not listed uses the generic projection-on
            // text.
            switch (mode)
            {
                case ProjectionModeController.ProjectionMode.PCScreenOnly:
                    modeStr = Localization.Skills.DisplayStrings.Projection_PCScreenOnly;
                    break;
                case ProjectionModeController.ProjectionMode.Duplicate:
                    modeStr = Localization.Skills.DisplayStrings.Projection_Duplicate;
                    break;
                case ProjectionModeController.ProjectionMode.Extend:
                    modeStr = Localization.Skills.DisplayStrings.Projection_Extend;
                    break;
                case ProjectionModeController.ProjectionMode.SecondScreenOnly:
                    modeStr = Localization.Skills.DisplayStrings.Projection_SecondScreenOnly;
                    break;
                default:
                    modeStr = SpeechStrings.Screen_ProjectionOn;
                    break;
            }

            if (ProjectionModeController.TrySetProjectionModeTo(mode))
            {
                // SecondScreenOnly gets fixed projection-on wording instead of the formatted
                // change message, on success and on failure alike.
                if (mode == ProjectionModeController.ProjectionMode.SecondScreenOnly)
                {
                    result.Response = SpeechStrings.Screen_ProjectionOn;
                }
                else
                {
                    result.Response = string.Format(SpeechStrings.Screen_ProjectionChanged, modeStr);
                }
                result.Result = ProcessResult.SUCCESS;
            }
            else
            {
                if (mode == ProjectionModeController.ProjectionMode.SecondScreenOnly)
                {
                    result.Response = SpeechStrings.Screen_ProjectionOnFailed;
                }
                else
                {
                    result.Response = string.Format(SpeechStrings.Screen_ProjectionChangeFailed, modeStr);
                }
                result.Result = ProcessResult.FAILURE;
            }
            sw.Stop();
            Logger.Instance.Debug(ClassName, "ExecuteResponse", string.Format("Execution Time for setting ScreenMode: {0} ms", sw.ElapsedMilliseconds));
            return result;
        }

        /// <summary>
        /// Width and height come from the first value of each matching property. Convert.ToInt32
        /// turns a missing (null) string into 0, which is turned away below with an empty result;
        /// non-numeric text throws FormatException.
        /// </summary>
        private SkillModuleResult SetResolution(DCCSResponseData dccsData)
        {
            string widthStr = dccsData.Properties?.FirstOrDefault(e => e.Key.Equals(PropertyNames.Width, StringComparison.OrdinalIgnoreCase))?.Values?[0];
            string heightStr = dccsData.Properties?.FirstOrDefault(e => e.Key.Equals(PropertyNames.Height, StringComparison.OrdinalIgnoreCase))?.Values?[0];

            SkillModuleResult result = new SkillModuleResult();

            int width = Convert.ToInt32(widthStr);
            int height = Convert.ToInt32(heightStr);

            if (width == 0 || height == 0)
            {
                Logger.Instance.Warn(ClassName, "SetResolution", "SetResolution value can not be 0");
                return result;
            }

            // The controller's result object is kept, but its spoken text is replaced below by
            // generic success or failure wording.
            result = ActionEngine.DesktopSettings.SetResolution.ChangeResolution(width, height);
            if (result.Result == ProcessResult.SUCCESS)
            {
                Logger.Instance.Info(ClassName, nameof(SetBrightness), $"SetResolution has changed");
                result.Response = Localization.Skills.SpeechStrings.Processing_Succeed;
                result.Result = ProcessResult.SUCCESS;

            }
            else
            {
                result.Response = Localization.Skills.SpeechStrings.Processing_Failed; ;
                result.Result = ProcessResult.FAILURE;
            }
            return result;
        }
    }
}
