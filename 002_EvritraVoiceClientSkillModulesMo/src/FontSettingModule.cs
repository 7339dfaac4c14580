/*
 * Applies a spoken font change to the window in the foreground. ExecuteResponse reads the first
 * value of the Font property and gets the relevant foreground window from WindowManager. It then
 * blocks on ActionEngine.FontStyleChange_Office.Tree_General, and the string that call returns
 * becomes the spoken reply. A missing font value or a missing window returns a Fail result early,
 * before any font work starts.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Evritra.Voice.ActionEngine;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Skills;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    /// <summary>
    /// This is font settings module
    /// </summary>
    internal class FontSettingModule : ClientSkillModule
    {
        private static readonly string ClassName = "FontSettingModule";
        /// <summary>
        /// Specifies a short one-word or two-word name for this module
        /// </summary>
        public override string ModuleName => "Font";

        /// <summary>
        /// Create a skill module 
        /// </summary>
        /// <param name="dccsData">The DCCSResponseData</param>

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Nothing to create; ExecuteResponse() does it all...
        }

        /// <summary>
        /// Executes the response for the command
        /// </summary>
        /// <param name="dccsData">The DCCSResponseData</param>
        /// <returns>SkillModuleResult</returns>
        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            SkillModuleResult result = new SkillModuleResult();

            // Finds the first property keyed Font (in any case) and passes its first value on
            // unchanged as the requested change. A null data object or a null property list leaves
            // it null.
            string strExcutType = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(PropertyNames.Font, StringComparison.OrdinalIgnoreCase))?.Values?[0];

            if (string.IsNullOrWhiteSpace(strExcutType))
            {
                // A blank font request reuses the edit-tool message for a missing tool or colour.
                result.Response = SpeechStrings.EditTool_NoToolOrColorSpecified;
                result.Result = ProcessResult.Fail;
                return result;
            }

            WindowWrapper w = WindowManager.Instance.GetReleventForegroundWindow();
            if (w == null)
            {
                Logger.Instance.Warn(ClassName, nameof(ExecuteResponse), "Unable to get foreground window!");
                result.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                result.Result = ProcessResult.Fail;
                return result;
            }
            if (w.WindowText != null)
            {
                // The pid in this log line is the current process's id, not the id of the target
                // window's process.
                Logger.Instance.Info(ClassName, nameof(ExecuteResponse), $"Changing pen color for window named '{w.WindowText}' (pid={Process.GetCurrentProcess().Id})");
            }
            else
            {
                Logger.Instance.Info(ClassName, nameof(ExecuteResponse), $"Changing pen color for unnamed window (pid={Process.GetCurrentProcess().Id})");
            }

            // Sets a failure reply in advance. Once Tree_General returns, the task below
            // overwrites both fields and marks the result Ok, whatever text it returned.
            result.Response = SpeechStrings.EditTool_ShowRibbonTabPatternNotFound;
            result.Result = ProcessResult.Fail;

            // Task.Run with Wait runs the async call on a thread-pool thread and blocks the caller
            // until it ends. This means result is fully set by the time it is returned.
            Task.Run(async () =>
            {
                result.Response = await ActionEngine.FontStyleChange_Office.Tree_General(strExcutType, w);
                result.Result = ProcessResult.Ok;
            }).Wait();

            return result;
        }
    }
}
