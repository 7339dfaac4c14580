/*
 * Sends a refresh key press to the relevant foreground window in answer to a RefreshPage command.
 * CreateResponse stores Keys.F5 in the shared EntityValues under the Refresh entity name.
 * ExecuteResponse reads that value back, checks it, forces the target window to the foreground and
 * simulates the key press. The asynchronous window and delay calls run inside Task.Run and are
 * waited on, so the result object is filled before ExecuteResponse returns.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Evritra.Voice.ActionEngine;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    class UIControlModule : ClientSkillModule
    {
        private static readonly string ClassName = "UIControlModule";

        /// <summary>
        /// Entity names are turned into EntityValues keys with ToString, so Refresh is stored under
        /// the text "Refresh".
        /// </summary>
        enum Entities
        {
            Refresh
        }

        #region --- Client Skill Module implementation ---
        public override string ModuleName => "UIControl";

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // The action name is compared ignoring case. Any other action stores nothing, and
            // ExecuteResponse then answers Keyboard_NoKey.
            if (dccsData.Action.Equals("RefreshPage", StringComparison.OrdinalIgnoreCase))
            {
                EntityValues.Add(Entities.Refresh.ToString(), Keys.F5);
                return;
            }
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            var result = new SkillModuleResult();
            // Task.Run lets this synchronous override await the window and delay calls. Wait
            // blocks the calling thread until the lambda finishes, and an exception thrown inside
            // it surfaces from Wait as an AggregateException.
            Task.Run(async () =>
            {
                if (!EntityValues.ContainsKey(Entities.Refresh.ToString()))
                {
                    Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "No key to press!");
                    result.Response = SpeechStrings.Keyboard_NoKey;
                    result.Result = ProcessResult.Degraded;
                    return;
                }
                var keys = EntityValues[Entities.Refresh.ToString()];
                // The stored value must be a boxed Keys value, because it is cast to Keys when the
                // key is sent.
                if (!(keys is Keys))
                {
                    Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Not a key code press!");
                    result.Response = SpeechStrings.Keyboard_NotKeycode;
                    result.Result = ProcessResult.Degraded;
                    return;
                }
                // A null window ends the lambda with a Degraded window-extraction error, and no
                // key is sent.
                WindowWrapper activeWindowInfo = WindowManager.Instance.GetReleventForegroundWindow();
                if (activeWindowInfo == null)
                {
                    Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Unable to get foreground window!");
                    result.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                    result.Result = ProcessResult.Degraded;
                    return;
                }
                Logger.Instance.Info(ClassName, nameof(ExecuteResponse), $"Keyboard Action: Trying to set focus to {activeWindowInfo.WindowShortName} ({activeWindowInfo.ProcessName})");
                // The key is sent only when focus is obtained. There is a 50 ms pause between
                // gaining focus and the press, and another 50 ms pause after it.
                if (await WindowManager.ForceWindowForeground(activeWindowInfo.WindowHandle))
                {
                    Logger.Instance.Info(ClassName, nameof(ExecuteResponse), $"Now executing input...");
                    await Task.Delay(50);
                    SendKeyInput.KeyPress((Keys)keys);
                    await Task.Delay(50);
                    // The spoken key name is always the refresh text, because Refresh is the only
                    // entity this module stores.
                    string keyStr = SpeechStrings.Keyboard_Refresh;
                    result.Response = string.Format(SpeechStrings.Keyboard_KeyPress, keyStr);
                    result.Result = ProcessResult.Success;
                }
                else
                {
                    Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), $"Unable to get focus to {activeWindowInfo.WindowShortName}!");
                    result.Response = SpeechStrings.Keyboard_NoKeyPressFocus;
                    result.Result = ProcessResult.Degraded;
                }
            }).Wait();

            return result;
        }
        #endregion
    }
}
