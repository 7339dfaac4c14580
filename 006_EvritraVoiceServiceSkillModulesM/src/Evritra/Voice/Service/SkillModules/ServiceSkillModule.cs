/*
 * Defines the common entry point every skill module goes through. PerformIntent starts from a
 * Failed/Unsupported reply and returns it for a null intent or for an action found in neither
 * ModuleIntents nor ControlIntents. It answers NeedLogin when the current logon state is not in
 * WindowsLogonStates, and otherwise hands the intent to the overridable PerformIntentExecute. Any
 * exception along the way is logged and becomes a Failed/Unsupported reply.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;

namespace Evritra.Voice.Service.SkillModules
{
    public abstract class ServiceSkillModule : SkillModule
    {
        private static readonly string ClassName = "ServiceSkillModule";

        /// <summary>
        /// Logon states in which the module may run; the current state is read afresh on each call.
        /// </summary>
        public abstract List<LogonState> WindowsLogonStates { get; }

        public abstract List<string> ModuleIntents { get; }
        public abstract List<string> ControlIntents { get; }

        /// <summary>
        /// The checks run in this order: intent present, action known, logon state allowed. Only
        /// then does the subclass code run.
        /// </summary>
        internal SkillModuleResult PerformIntent(DCCSResponseData dccsData)
        {
            try
            {
                SkillModuleResult result = new SkillModuleResult()
                {
                    Result = ProcessResult.Failed,
                    Response = SpeechStrings.Unsupported,
                    TTSType = SkillTTSType.Text,
                    Wakeup = false,
                    Action = null
                };

                if (dccsData == null)
                    return result;

                // An action passes if either list contains it, and a null list counts as empty.
                // For example, TurnOn against ModuleIntents TurnOff, TurnOn and null
                // ControlIntents passes on the first check.
                if (!this.CheckModuleIntents(dccsData) && !this.CheckControllIntents(dccsData))
                    return result;

                // The logon check comes after the intent check, so an unknown action reports
                // Unsupported rather than NeedLogin.
                if (!this.CheckWindowsLogonState())
                {
                    result.Response = SpeechStrings.NeedLogin;
                    return result;
                }

                result = this.PerformIntentExecute(dccsData);

                return result;
            }
            catch (Exception ex)
            {
                // The reply from this catch leaves TTSType, Wakeup and Action at their defaults.
                Logger.Instance.Error(ClassName, "PerformIntent", "Exception=" + ex.Message + ".");

                return new SkillModuleResult()
                {
                    Result = ProcessResult.Failed,
                    Response = SpeechStrings.Unsupported
                };
            }
        }

        /// <summary>
        /// Base behavior for a module that overrides nothing: a Failed/Unsupported reply.
        /// </summary>
        protected virtual SkillModuleResult PerformIntentExecute(DCCSResponseData intent)
        {
            return new SkillModuleResult()
            {
                Result = ProcessResult.Failed,
                Response = SpeechStrings.Unsupported,
                TTSType = SkillTTSType.Text,
                Wakeup = false,
                Action = null
            };
        }

        private bool CheckModuleIntents(DCCSResponseData intent)
        {
            // The comparison ignores case. A null Action matches nothing, since Equals with a null
            // argument returns false.
            string module = this.ModuleIntents?.FirstOrDefault(x => x.Equals(intent.Action, StringComparison.OrdinalIgnoreCase));

            if (module == null)
            {
                Logger.Instance.Info(ClassName, "CheckModuleIntents", "ModuleIntent (" + intent.Action + ") is not supported.");
                return false;
            }
            else
            {
                Logger.Instance.Info(ClassName, "CheckModuleIntents", "ModuleIntent (" + intent.Action + ") is supported.");
                return true;
            }
        }

        private bool CheckControllIntents(DCCSResponseData intent)
        {
            string control = this.ControlIntents?.FirstOrDefault(x => x.Equals(intent.Action, StringComparison.OrdinalIgnoreCase));

            if (control == null)
            {
                Logger.Instance.Info(ClassName, "CheckControllIntents", "ControllIntent (" + intent.Action + ") is not supported.");
                return false;
            }
            else
            {
                Logger.Instance.Info(ClassName, "CheckControllIntents", "ControllIntent (" + intent.Action + ") is supported.");
                return true;
            }
        }

        private bool CheckWindowsLogonState()
        {
            Logger.Instance.Info(this.ModuleName, "CheckWindowsLogonState", "Begin");
            bool res = true;

            // check windows login state
            LogonState logonState = NativeHelper.GetLogonState();
            // An exact membership test on the enum value. For example, Locked fails for a
            // client-handled module, whose list holds only NormalUser.
            if (this.WindowsLogonStates.Contains(logonState))
            {
                Logger.Instance.Info(ClassName, "CheckWindowsLogonState", this.ModuleName + " is available.");
                res = true;
            }
            else
            {
                Logger.Instance.Info(ClassName, "CheckWindowsLogonState", "Please log in to use this function.");
                res = false;
            }

            Logger.Instance.Info(this.ModuleName, "CheckWindowsLogonState", string.Format("End, LogonState={0}", logonState));
            return res;
        }
    }
}
