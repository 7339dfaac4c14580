/*
 * Picks a drawing tool, an ink colour or both on the Draw tab of an Office window through UI
 * Automation. SetEditTool checks the window and selects the Draw tab if it is not already
 * selected. It then reads every button, split button and list item under the window once into
 * ToolItem records, parsing their names in the Office UI language. Eraser and lasso go to
 * SelectPlainTool, which matches button names. Ink tools are narrowed to one tool's items and then
 * to a colour, falling back to another shade of that colour. Choose performs the pick, and an
 * exception in SetEditTool becomes FailUnknown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Voice.ActionEngine.UIAutomation;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.Localization.UIAutomation;
using Interop.UIAutomationClient;
using static Evritra.Voice.ActionEngine.EditTool_Common;

namespace Evritra.Voice.ActionEngine
{
    /// <summary>
    /// Picks a drawing tool and/or ink colour on the Draw tab of an Office window through UI
    /// Automation. A colour alone changes the colour of the tool in use.
    /// </summary>
    public static class EditTool_Office
    {
        private const string ClassName = "EditTool_Office";

        /// <summary>
        /// The success values tell whether anything changed and whether a shade was substituted;
        /// the failure values name the step that stopped.
        /// </summary>
        public enum SetEditToolResult
        {
            SuccessChanged,
            SuccessNoChange,
            SuccessSelectedBaseColor,
            FailElevated,
            FailWindowHandle,
            FailNoToolFamilies,
            FailToolIndex,
            FailTargetToolNotPresent,
            FailCurrentTool,
            FailCurrentToolFamily,
            FailCurrentToolIndex,
            FailCurrentToolConfigColor,
            FailCurrentToolPropertyValue,
            FailCurrentToolToGetColorConfigs,
            FailWhenChoosingToolColor,
            FailUnknown,
        }

        /// <summary>
        /// One element as it was read once, with the tool and colour parsed from its name. Tool is
        /// null for anything that is not an ink item.
        /// </summary>
        private class ToolItem
        {
            public IUIAutomationElement Element;
            public ToolType? Tool;
            public string Color;
            public bool IsSelected;
        }

        /// <summary>
        /// targetToolAndColor holds a ToolType, a ToolColor, or both.
        /// </summary>
        public static async Task<SetEditToolResult> SetEditTool(List<Enum> targetToolAndColor, WindowWrapper window)
        {
            // Takes the first ToolType and the first ToolColor in the list; a null list or an
            // absent kind leaves that part null. For example, [Pen] gives tool Pen and no colour.
            ToolType? tool = targetToolAndColor?.OfType<ToolType>().Select(t => (ToolType?)t).FirstOrDefault();
            ToolColor? color = targetToolAndColor?.OfType<ToolColor>().Select(c => (ToolColor?)c).FirstOrDefault();
            try
            {
                if (window == null || window.WindowHandle == IntPtr.Zero)
                {
                    return SetEditToolResult.FailWindowHandle;
                }
                if (window.IsElevated)
                {
                    // UI Automation cannot reach into an elevated process from this one.
                    return SetEditToolResult.FailElevated;
                }
                // Element names are matched in Office's UI language, since that is the language
                // they are shown in.
                CultureInfo culture = GetAppLang.GetOffice16Language();
                IUIAutomationElement root = UIAHelper.Automation.ElementFromHandle(window.WindowHandle);
                if (root == null)
                {
                    return SetEditToolResult.FailWindowHandle;
                }

                // Show the Draw tab, where the tools are.
                var drawTabCondition = UIAHelper.Automation.CreateAndCondition(UIAHelper.conditionTabItem,
                    UIAHelper.Automation.CreatePropertyConditionEx(UIA_PropertyIds.UIA_NamePropertyId, EditTool.ResourceManager.GetString("Draw", culture), PropertyConditionFlags.PropertyConditionFlags_IgnoreCase));
                // The tab is found by its localized name, ignoring case; no Draw tab is reported
                // as having no tools.
                IUIAutomationElement drawTab = root.FindFirst(TreeScope.TreeScope_Descendants, drawTabCondition);
                if (drawTab == null)
                {
                    Logger.Instance.Warn(ClassName, nameof(SetEditTool), "No Draw tab");
                    return SetEditToolResult.FailNoToolFamilies;
                }
                var drawTabSelection = (IUIAutomationSelectionItemPattern)drawTab.GetCurrentPattern(UIA_PatternIds.UIA_SelectionItemPatternId);
                if (drawTabSelection != null && drawTabSelection.CurrentIsSelected == 0)
                {
                    drawTabSelection.Select();
                    // A short pause for the tab's controls to appear before they are listed.
                    await Task.Delay(100);
                }

                // This searches the whole window, not only the Draw tab, so unrelated items are
                // included too. ParseInkItemName leaves Tool null for those.
                IUIAutomationElementArray elements = root.FindAll(TreeScope.TreeScope_Descendants, UIAHelper.conditionButtonOrSplitButtonOrControlListItem);
                if (elements == null)
                {
                    return SetEditToolResult.FailToolIndex;
                }
                var items = new List<ToolItem>();
                for (int i = 0; i < elements.Length; i++)
                {
                    IUIAutomationElement el = elements.GetElement(i);
                    // el may be null; the null-conditional calls then give a ToolItem with null
                    // parts instead of an exception.
                    var parsed = ParseInkItemName(el?.CurrentName, culture);
                    var selection = (IUIAutomationSelectionItemPattern)el?.GetCurrentPattern(UIA_PatternIds.UIA_SelectionItemPatternId);
                    items.Add(new ToolItem { Element = el, Tool = parsed.tool, Color = parsed.color, IsSelected = selection != null && selection.CurrentIsSelected != 0 });
                }

                // The eraser and lasso have no colour, so any colour requested with them is
                // ignored.
                if (tool.HasValue && !IsInkTool(tool.Value))
                {
                    return SelectPlainTool(items, tool.Value, culture);
                }

                var inkItems = items.Where(it => it.Tool.HasValue).ToList();
                if (inkItems.Count == 0)
                {
                    return SetEditToolResult.FailNoToolFamilies;
                }
                if (!tool.HasValue)
                {
                    // A colour alone applies to the ink tool in use.
                    ToolItem current = inkItems.FirstOrDefault(it => it.IsSelected);
                    if (current == null)
                    {
                        return SetEditToolResult.FailCurrentTool;
                    }
                    // For example, "Red" while a pencil is selected is treated as a request for a
                    // red pencil.
                    tool = current.Tool;
                }

                // Every item of the chosen tool, such as each "Pen: ..." entry, in the order the
                // search returned them.
                var family = inkItems.Where(it => it.Tool == tool).ToList();
                if (family.Count == 0)
                {
                    return SetEditToolResult.FailTargetToolNotPresent;
                }
                if (!color.HasValue)
                {
                    ToolItem selectedOfFamily = family.FirstOrDefault(it => it.IsSelected);
                    // A tool without a colour keeps an already selected item of that tool;
                    // otherwise the first item found for it is chosen.
                    return selectedOfFamily != null ? SetEditToolResult.SuccessNoChange : Choose(family[0], SetEditToolResult.SuccessChanged);
                }

                string colorName = LocalizedName(color.Value, culture);
                // The localized colour name must equal the parsed colour text, ignoring case.
                ToolItem exact = family.FirstOrDefault(it => string.Equals(it.Color, colorName, StringComparison.CurrentCultureIgnoreCase));
                if (exact != null)
                {
                    return exact.IsSelected ? SetEditToolResult.SuccessNoChange : Choose(exact, SetEditToolResult.SuccessChanged);
                }
                // No pen of that very colour: take one of the same colour in another shade.
                string baseName = LocalizedName(BaseColor(color.Value), culture);
                // This is a substring match on the localized base name. For DarkRed, the first
                // item whose colour text contains the name of Red is taken. Asking for Red when
                // only "Dark red" exists picks that item, because "red" occurs in it.
                ToolItem shade = family.FirstOrDefault(it => it.Color != null && baseName != null && it.Color.IndexOf(baseName, StringComparison.CurrentCultureIgnoreCase) >= 0);
                // If no shade matches either, the result is the same as a missing tool.
                return shade != null ? Choose(shade, SetEditToolResult.SuccessSelectedBaseColor) : SetEditToolResult.FailTargetToolNotPresent;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(SetEditTool), "Exception: " + e.Message);
                return SetEditToolResult.FailUnknown;
            }
        }

        /// <summary>
        /// The eraser or lasso: a button under its on-screen name or its alternate name.
        /// </summary>
        private static SetEditToolResult SelectPlainTool(List<ToolItem> items, ToolType tool, CultureInfo culture)
        {
            // Looks up the resource under the tool's own name and under "<tool>_AlternateName";
            // names that are missing or empty are dropped.
            var names = new[] { tool.ToString(), tool + "_AlternateName" }
                .Select(key => EditTool.ResourceManager.GetString(key, culture))
                .Where(n => !string.IsNullOrEmpty(n)).ToList();
            // This is a prefix match on the element's current name, so a button whose name
            // continues after the tool name still matches.
            ToolItem item = items.FirstOrDefault(it => it.Element != null && names.Any(n => (it.Element.CurrentName ?? string.Empty).StartsWith(n, StringComparison.CurrentCultureIgnoreCase)));
            if (item == null)
            {
                return SetEditToolResult.FailTargetToolNotPresent;
            }
            return item.IsSelected ? SetEditToolResult.SuccessNoChange : Choose(item, SetEditToolResult.SuccessChanged);
        }

        /// <summary>
        /// Selects the item (gallery items) or presses it (buttons).
        /// </summary>
        private static SetEditToolResult Choose(ToolItem item, SetEditToolResult onSuccess)
        {
            try
            {
                // Gallery entries are selected; items without the selection pattern are invoked
                // like buttons.
                if (item.Element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionItemPatternId) is IUIAutomationSelectionItemPattern selection)
                {
                    selection.Select();
                    return onSuccess;
                }
                if (item.Element.GetCurrentPattern(UIA_PatternIds.UIA_InvokePatternId) is IUIAutomationInvokePattern invoke)
                {
                    invoke.Invoke();
                    return onSuccess;
                }
                // An item with neither pattern cannot be operated.
                return SetEditToolResult.FailWhenChoosingToolColor;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(Choose), "Exception: " + e.Message);
                return SetEditToolResult.FailWhenChoosingToolColor;
            }
        }
    }
}
