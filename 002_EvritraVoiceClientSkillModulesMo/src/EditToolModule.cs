/*
 * Switches the active pen tool, its colour, or both in the foreground window from a spoken
 * request. CreateResponse parses the EditTool and Color properties case-insensitively into enum
 * values and stores each one that parses under ToolType or ToolColor in EntityValues; a value that
 * is absent or cannot be parsed is simply left out. ExecuteResponse reads those entries back and
 * refuses when neither is present or no foreground window can be found. Otherwise it blocks while
 * EditTool_Office.SetEditTool applies them, then maps the returned SetEditToolResult onto a spoken
 * response and a success or not-executed result.
 */
using Evritra.Voice.ActionEngine;
using Evritra.Voice.Client.SkillModules;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Skills;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using Evritra.Voice.ActionEngine.WindowManagement;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    class EditToolModule : ClientSkillModule
    {
        private static readonly string ClassName = "EditToolModule";

        public override string ModuleName { get { return "EditTool"; } }

        protected override void CreateResponse(DCCSResponseData dccsData)
        {
            // Only the first value of the first matching property is used. The debug lines log
            // both the raw text and the parsed enum, so a mismatch between them shows up in the
            // log.
            string toolRaw = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(PropertyNames.EditTool, StringComparison.OrdinalIgnoreCase))?.Values?[0];
            if (toolRaw != null)
            {
                Logger.Instance.Debug(ClassName, "CreateResponse", "Requested tool determined to be " + toolRaw);
                // ignoreCase is true, so the raw text may differ in letter case from the enum
                // member name; text that fails to parse adds no ToolType entry.
                if (Enum.TryParse(toolRaw, true, out EditTool_Common.ToolType tool))
                {
                    Logger.Instance.Debug(ClassName, "CreateResponse", $"Requested tool parsed as {tool}");
                    EntityValues.Add("ToolType", tool);
                }
            }

            string colorRaw = dccsData?.Properties?.FirstOrDefault(x => x.Key.Equals(PropertyNames.Color, StringComparison.OrdinalIgnoreCase))?.Values?[0];
            if (colorRaw != null)
            {
                Logger.Instance.Debug(ClassName, "CreateResponse", "Requested color determined to be " + colorRaw);
                if (Enum.TryParse(colorRaw, true, out EditTool_Common.ToolColor color))
                {
                    Logger.Instance.Debug(ClassName, "CreateResponse", $"Requested color parsed as {color}");
                    EntityValues.Add("ToolColor", color);
                }
            }
        }

        protected override SkillModuleResult ExecuteResponse(DCCSResponseData dccsData)
        {
            // The as-casts to nullable yield null if an entry holds anything other than the
            // expected enum, so a wrong type is treated the same as a missing entry.
            EditTool_Common.ToolType? toolType = null;
            if (EntityValues.ContainsKey("ToolType"))
            {
                toolType = EntityValues["ToolType"] as EditTool_Common.ToolType?;
            }
            EditTool_Common.ToolColor? toolColor = null;
            if (EntityValues.ContainsKey("ToolColor"))
            {
                toolColor = EntityValues["ToolColor"] as EditTool_Common.ToolColor?;
            }

            SkillModuleResult result = new SkillModuleResult();

            // Either a tool or a colour alone is enough to continue; only when both are missing
            // does the request stop here.
            if (!toolColor.HasValue && !toolType.HasValue)
            {
                result.Response = SpeechStrings.EditTool_NoToolOrColorSpecified;
                result.Result = ProcessResult.NotExecutedAssistableState;
                return result;
            }

            WindowWrapper foregroundWindow = WindowManager.Instance.GetReleventForegroundWindow();
            if (foregroundWindow == null)
            {
                Logger.Instance.Warn(ClassName, "ExecuteResponse", "Unable to get foreground window!");
                result.Response = SpeechStrings.WindowManagement_WindowExtractionError;
                result.Result = ProcessResult.NotExecutedAssistableState;
                return result;
            }
            
            // The pid logged is this client's own process, not the process owning the window.
            if (foregroundWindow.WindowText != null)
                Logger.Instance.Info(ClassName, "ExecuteResponse", $"Changing pen color for window named '{foregroundWindow.WindowText}' (pid={Process.GetCurrentProcess().Id})");
            else
                Logger.Instance.Info(ClassName, "ExecuteResponse", $"Changing pen color for unnamed window (pid={Process.GetCurrentProcess().Id})");

            // This initial value is overwritten by the awaited SetEditTool call before Wait()
            // returns.
            EditTool_Office.SetEditToolResult res = EditTool_Office.SetEditToolResult.FailTargetToolNotPresent;

            Task.Run(async () =>
            {
                // Capacity 2 because at most a tool and a colour are passed, with the tool added
                // first when present. Nullables that hold a value box to the plain enum, so they
                // fit a List<Enum>.
                List<Enum> targetToolAndColor = new List<Enum>(2);
                if (toolType.HasValue)
                    targetToolAndColor.Add(toolType);
                if (toolColor.HasValue)
                    targetToolAndColor.Add(toolColor);
                res = await EditTool_Office.SetEditTool(targetToolAndColor, foregroundWindow);
            }).Wait();

            // Every listed failure gives NotExecutedAssistableState and every listed success gives
            // Success.
            switch (res)
            {
                // The format string receives the colour as argument 0 and the tool as argument 1;
                // a nullable without a value formats as empty text.
                case EditTool_Office.SetEditToolResult.FailElevated:
                case EditTool_Office.SetEditToolResult.FailWindowHandle:
                case EditTool_Office.SetEditToolResult.FailToolIndex:
                    // when actively selecting a tool from the ribbon tabs, reaching any of the above states
                    // should represent a notable inability to fulfill the request.
                    result.Response = string.Format(SpeechStrings.EditTool_DesiredToolColorNotFound, toolColor, toolType);
                    result.Result = ProcessResult.NotExecutedAssistableState;
                    break;

                case EditTool_Office.SetEditToolResult.FailCurrentTool:
                case EditTool_Office.SetEditToolResult.FailCurrentToolFamily:
                case EditTool_Office.SetEditToolResult.FailCurrentToolConfigColor:
                case EditTool_Office.SetEditToolResult.FailCurrentToolIndex:
                case EditTool_Office.SetEditToolResult.FailCurrentToolPropertyValue:
                case EditTool_Office.SetEditToolResult.FailCurrentToolToGetColorConfigs:
                case EditTool_Office.SetEditToolResult.FailUnknown:
                case EditTool_Office.SetEditToolResult.FailWhenChoosingToolColor:
                    // when attempting to fetch information on the current tool and getting an error it should
                    // represent an inability to fulfill the request depending on the specifics of the request
                    result.Response = SpeechStrings.EditTool_UnableToChangeStylusProperties;
                    result.Result = ProcessResult.NotExecutedAssistableState;
                    break;

                case EditTool_Office.SetEditToolResult.FailNoToolFamilies:
                case EditTool_Office.SetEditToolResult.FailTargetToolNotPresent:
                    // there are no tools related to the specification
                    result.Response = SpeechStrings.EditTool_ToolNotAvailable;
                    result.Result = ProcessResult.NotExecutedAssistableState;
                    break;

                case EditTool_Office.SetEditToolResult.SuccessNoChange:
                    result.Response = SpeechStrings.EditTool_ToolAlreadySelected;
                    result.Result = ProcessResult.Success;
                    break;

                case EditTool_Office.SetEditToolResult.SuccessChanged:
                    result.Response = SpeechStrings.EditTool_ToolSelected;
                    result.Result = ProcessResult.Success;
                    break;

                // Still counted as Success, though the spoken response is
                // EditTool_SelectedAlternateShade rather than EditTool_ToolSelected.
                case EditTool_Office.SetEditToolResult.SuccessSelectedBaseColor:
                    result.Response = SpeechStrings.EditTool_SelectedAlternateShade;
                    result.Result = ProcessResult.Success;
                    break;

                // Any result not matched above is reported as not executed.
                default:
                    result.Response = SpeechStrings.EditTool_ShowRibbonTabPatternNotFound;
                    result.Result = ProcessResult.NotExecutedAssistableState;
                    break;
            }

            return result;
        }
    }
}
