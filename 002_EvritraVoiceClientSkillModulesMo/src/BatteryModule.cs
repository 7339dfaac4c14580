/*
 * Answers voice questions about the battery and switches the Windows power mode. CreateResponse
 * turns the incoming action into one entity value: either a BatteryInformationType under that
 * type's name, or the requested power mode under the name PerformanceMode. ExecuteResponse later
 * picks the handler by which of those keys is present. HandleBatteryQuery reads
 * SystemInformation.PowerStatus, logs a snapshot of it and speaks either the percentage or the
 * time left, with TimeHumanize turning seconds into hours and minutes. SetPowerMode parses the
 * stored text into a PerformanceMode and changes the mode only when it differs from the current
 * one.
 */
namespace Evritra.Voice.Client.SkillModules.Modules
{
    using Evritra.Voice.ActionEngine.DesktopSettings;
    using Evritra.Voice.Common;
    using Evritra.Voice.DataModels;
    using Evritra.Voice.Localization.Skills;
    using System;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// BatteryModule class for GetBatteryInfo
    /// </summary>
    internal class BatteryModule : ClientSkillModule
    {
        /// <summary>
        /// Passed as the first two arguments of each Logger call in HandleBatteryQuery.
        /// </summary>
        private const string ClassName = "BatteryModule";

        /// <summary>
        /// CreateResponse stores a value of this enum boxed in EntityValues, and HandleBatteryQuery
        /// casts it back; Unspecified is never assigned here, and any value other than Time gets
        /// the percentage answer.
        /// </summary>
        private enum BatteryInformationType
        {
            Unspecified = 0,
            Time = 1,
            Level = 2
        }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>
        /// The name of the module.
        /// </value>
        public override string ModuleName => "Battery";

        /// <summary>Processes the DCCS response.</summary>
        /// <param name="dccsData">The DCCS data.</param>
        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Stays null for any action that is not a battery query, so no BatteryInformationType
            // entry is added and ExecuteResponse skips the battery branch.
            BatteryModule.BatteryInformationType? batteryChargeStatus = null;

            // check what query to perform
            if (dccsData.Action.Equals("QueryRemainingPercentage", StringComparison.OrdinalIgnoreCase))
            {
                batteryChargeStatus = BatteryInformationType.Level;
            }
            else if (dccsData.Action.Equals("QueryRemainingTime", StringComparison.OrdinalIgnoreCase))
            {
                batteryChargeStatus = BatteryInformationType.Time;
            }
            else if (dccsData.Action.Equals(nameof(SetPowerMode)))
            {
                // Reached only when the action is exactly "SetPowerMode", because this Equals is
                // case-sensitive, unlike the two checks above. It takes the first value of the
                // first property whose key matches PowerMode case-insensitively; with no
                // properties or no match the null-conditional chain yields null.
                var powerMode = dccsData.Properties?.FirstOrDefault(e => e.Key.Equals(DataModels.Names.PropertyNames.PowerMode, StringComparison.OrdinalIgnoreCase))?.Values?[0];
                // Stored even when null, so ExecuteResponse still routes to SetPowerMode, where
                // the null fails Enum.TryParse and the generic error is returned.
                this.EntityValues.Add(nameof(WindowsPowerModeController.PerformanceMode), powerMode);
            }

            if (batteryChargeStatus.HasValue)
            {
                // Boxing a nullable that has a value stores the plain enum, which lets
                // HandleBatteryQuery cast the entry straight back to BatteryInformationType.
                this.EntityValues.Add(nameof(BatteryInformationType), batteryChargeStatus);
            }
        }

        /// <summary>
        /// Executes the battery query or the power mode change.
        /// </summary>
        /// <param name="dccsData">The DCCS data.</param>
        /// <returns>
        /// The skill result.
        /// </returns>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            // CreateResponse adds at most one of these two keys per action; the battery key is
            // tested first.
            if (EntityValues.ContainsKey(nameof(BatteryInformationType)))
            {
                return HandleBatteryQuery();
            }
            else if (EntityValues.ContainsKey(nameof(WindowsPowerModeController.PerformanceMode)))
            {
                return SetPowerMode();
            }
            // Reached when neither key was stored, for example for an action name that
            // CreateResponse does not recognise.
            return new SkillModuleResult()
            {
                Response = SpeechStrings.ErrorResponse,
                Result = ProcessResult.NotSuccessful
            };
        }

        private SkillModuleResult HandleBatteryQuery()
        {
            SkillModuleResult result = new SkillModuleResult();

            // These strings feed only the log lines below; the spoken answer uses percent, strleft
            // and a fresh read of the power line status.
            string strLinestatus = string.Empty;
            string strChargingstatus = string.Empty;
            string strfull = string.Empty;
            string remaining = string.Empty;
            string strleft;

            // BatteryChargeStatus is a flags enumeration, so a combined value such as High
            // together with Charging matches no case and leaves strChargingstatus empty in the
            // log.
            switch (SystemInformation.PowerStatus.BatteryChargeStatus)
            {
                case BatteryChargeStatus.Charging:
                    {
                        strChargingstatus = "BatteryChargeStatus: Charging";
                    }

                    break;
                case BatteryChargeStatus.Critical:
                    {
                        strChargingstatus = "BatteryChargeStatus: Critical";
                    }

                    break;
                case BatteryChargeStatus.High:
                    {
                        strChargingstatus = "BatteryChargeStatus: High";
                    }

                    break;
                case BatteryChargeStatus.Low:
                    {
                        strChargingstatus = "BatteryChargeStatus: Low";
                    }

                    break;
                case BatteryChargeStatus.NoSystemBattery:
                    {
                        strChargingstatus = "BatteryChargeStatus: NoSystemBattery";
                    }

                    break;
                case BatteryChargeStatus.Unknown:
                    {
                        strChargingstatus = "BatteryChargeStatus: Unknown";
                    }

                    break;
            }

            strfull = "BatteryFullLifetime: " + SystemInformation.PowerStatus.BatteryFullLifetime.ToString();
            // BatteryLifePercent is a fraction from 0 to 1, so a reading of 0.85 becomes 85 here
            // and in percent on the next line.
            remaining = "BatteryLifePercent: " + (System.Convert.ToSingle(100.0f) * SystemInformation.PowerStatus.BatteryLifePercent).ToString();
            float percent = System.Convert.ToSingle(100.0f) * SystemInformation.PowerStatus.BatteryLifePercent;
            // BatteryLifeRemaining is in seconds and is -1 when Windows reports no estimate;
            // TimeHumanize turns -1 into zero minutes.
            int bl = System.Convert.ToInt32(SystemInformation.PowerStatus.BatteryLifeRemaining);
            strleft = TimeHumanize(bl);

            switch (SystemInformation.PowerStatus.PowerLineStatus)
            {
                case PowerLineStatus.Offline:
                    {
                        strLinestatus = "PowerLineStatus: Offline";
                    }

                    break;
                case PowerLineStatus.Online:
                    {
                        strLinestatus = "PowerLineStatus: Online";
                    }

                    break;
                case PowerLineStatus.Unknown:
                    {
                        strLinestatus = "PowerLineStatus: Unknown";
                    }

                    break;
            }

            Logger.Instance.Info(ClassName, ClassName, strChargingstatus);
            Logger.Instance.Info(ClassName, ClassName, strfull);
            Logger.Instance.Info(ClassName, ClassName, remaining);
            Logger.Instance.Info(ClassName, ClassName, strleft);
            Logger.Instance.Info(ClassName, ClassName, strLinestatus);

            // add in result
            switch ((BatteryInformationType)this.EntityValues[nameof(BatteryInformationType)])
            {
                // While the power line reads Online, checked again here, the charging message is
                // spoken instead of the humanized time left.
                case BatteryInformationType.Time:
                    if (System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus
                        == System.Windows.Forms.PowerLineStatus.Online)
                    {
                        result.Response = SpeechStrings.Battery_Charging;
                    }
                    else
                    {
                        result.Response = string.Format(SpeechStrings.Battery_TimeRemaining, strleft);
                    }

                    result.Result = ProcessResult.Successful;
                    break;
                case BatteryInformationType.Level:
                // Level and any other value, including Unspecified, produce the percentage answer,
                // formatted from the float percent.
                default:
                    result.Response = string.Format(SpeechStrings.Battery_PercentRemaining, percent);
                    result.Result = ProcessResult.Successful;
                    break;
            }

            return result;
        }

        private SkillModuleResult SetPowerMode()
        {
            SkillModuleResult result = new SkillModuleResult();
            // The entry is read with as, so a non-string value becomes null and fails the parse;
            // parsing ignores case, so any casing of a member name matches.
            if (Enum.TryParse(EntityValues[nameof(WindowsPowerModeController.PerformanceMode)] as string, true, out WindowsPowerModeController.PerformanceMode performanceMode))
            {
                var humanReadableMode = Localization.Converters.EnumLocalizationConverter.Convert(performanceMode);
                var currentMode = WindowsPowerModeController.Instance.GetPowerManagementMode();
                // Asking for the mode already in effect counts as success and skips the set call.
                if (currentMode == performanceMode)
                {
                    result.Response = string.Format(SpeechStrings.PowerManagement_Unchanged, humanReadableMode);
                    result.Result = ProcessResult.Successful;
                    return result;
                }
                else if (WindowsPowerModeController.Instance.SetPowerManagementMode(performanceMode))
                {
                    result.Response = string.Format(SpeechStrings.PowerManagement_Changed, humanReadableMode);
                    result.Result = ProcessResult.Successful;
                    return result;
                }
                else
                {
                    // Only a set call that returns false reaches here; a parse failure answers
                    // with the generic error instead.
                    result.Response = SpeechStrings.PowerManagement_Failed;
                    result.Result = ProcessResult.NotSuccessful;
                }
            }
            else
            {
                result.Response = SpeechStrings.ErrorResponse;
                result.Result = ProcessResult.NotSuccessful;
            }
            return result;
        }

        /// <summary>
        /// Convert time remaining in second to hour and minute.
        /// </summary>
        /// <param name="second">
        /// Defines the second left.
        /// </param>
        /// <returns>
        /// The hour:minute left.
        /// </returns>
        private string TimeHumanize(int second)
        {
            // Negative input, such as the -1 for an unknown estimate, is spoken as zero minutes
            // rather than formatted as a time.
            if (second < 0)
            {
                return string.Format("{0} {1}", 0, SpeechStrings.Battery_TimeUnit_Minute);
            }

            // Only the Hours and Minutes components are used below, so leftover seconds and whole
            // days are dropped: 5400 seconds gives 1 hour and 30 minutes, while 90000 seconds (one
            // day and one hour) gives 1 hour and 0 minutes.
            TimeSpan ts = new TimeSpan(0, 0, Convert.ToInt32(second));
            string return_time = "";
            if (ts.Hours > 0)
            {
                return_time = string.Format("{0} {1}, {2} {3}", ts.Hours.ToString(), SpeechStrings.Battery_TimeUnit_Hour, ts.Minutes.ToString(), SpeechStrings.Battery_TimeUnit_Minute);
            }

            // With zero hours, text is set only when there is at least one whole minute, so 0 to
            // 59 seconds return an empty string.
            if (ts.Hours == 0)
            {
                if (ts.Minutes > 0)
                {
                    return_time = string.Format("{0} {1}", ts.Minutes.ToString(), SpeechStrings.Battery_TimeUnit_Minute);
                }
            }

            return return_time;
        }
    }
}
