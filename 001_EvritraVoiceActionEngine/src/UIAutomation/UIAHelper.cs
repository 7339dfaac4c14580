/*
 * Builds one shared UI Automation client and a fixed set of search conditions for finding controls
 * by control type, keyboard focusability or the control view. Every condition is created once,
 * when the class is first used, and is then reused by callers. Conditions nearer the end are made
 * by combining the ones above them with AND or OR.
 */
using Interop.UIAutomationClient;

namespace Evritra.Voice.ActionEngine.UIAutomation
{
    public static class UIAHelper
    {
        /// <summary>
        /// Single COM automation object. Every condition below is created through it, so all of
        /// them belong to this one client.
        /// </summary>
        public static readonly IUIAutomation Automation = new CUIAutomation8Class();

        /// <summary>
        /// Pattern ids re-exposed as constants, so callers can ask for Invoke or RangeValue
        /// patterns without referencing UIA_PatternIds themselves.
        /// </summary>
        public const int UIA_InvokePatternId = UIA_PatternIds.UIA_InvokePatternId;
        public const int UIA_RangeValuePatternId = UIA_PatternIds.UIA_RangeValuePatternId;

        /// <summary>
        /// Static field initializers run in the order they are written. Each combined condition
        /// further down reads fields declared above it, so moving one above its parts would hand a
        /// null condition to CreateAndCondition or CreateOrCondition.
        /// </summary>
        public static readonly IUIAutomationCondition conditionControlView = Automation.ControlViewCondition;
        public static readonly IUIAutomationCondition conditionButton = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_ButtonControlTypeId);
        public static readonly IUIAutomationCondition conditionEdit = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_EditControlTypeId);
        /// <summary>
        /// Matches any element whose IsKeyboardFocusable property is true, whatever its control
        /// type.
        /// </summary>
        public static readonly IUIAutomationCondition conditionIsKeyboardFocusable = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_IsKeyboardFocusablePropertyId, true);
        public static readonly IUIAutomationCondition conditionListItem = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_ListItemControlTypeId);
        public static readonly IUIAutomationCondition conditionMenuItem = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_MenuItemControlTypeId);
        public static readonly IUIAutomationCondition conditionPane = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_PaneControlTypeId);
        public static readonly IUIAutomationCondition conditionMenu = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_MenuControlTypeId);
        /// <summary>
        /// Matches the slider control type.
        /// </summary>
        public static readonly IUIAutomationCondition conditionSliderItem = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_SliderControlTypeId);
        public static readonly IUIAutomationCondition conditionSplitButton = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_SplitButtonControlTypeId);
        public static readonly IUIAutomationCondition conditionTabItem = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_TabItemControlTypeId);
        public static readonly IUIAutomationCondition conditionText = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_TextControlTypeId);
        public static readonly IUIAutomationCondition conditionToolbar = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_ToolBarControlTypeId);
        public static readonly IUIAutomationCondition conditionWindow = Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_WindowControlTypeId);

        /// <summary>
        /// A list item that is also in the control view, so list items shown only in the raw view
        /// are left out.
        /// </summary>
        public static readonly IUIAutomationCondition conditionControlListItem = Automation.CreateAndCondition(conditionControlView, conditionListItem);
        public static readonly IUIAutomationCondition conditionKeyboardFocusableListItem = Automation.CreateAndCondition(conditionIsKeyboardFocusable, conditionListItem);
        public static readonly IUIAutomationCondition conditionKeyboardFocusableSplitButton = Automation.CreateAndCondition(conditionIsKeyboardFocusable, conditionSplitButton);
        public static readonly IUIAutomationCondition conditionKeyboardFocusableTabItem = Automation.CreateAndCondition(conditionIsKeyboardFocusable, conditionTabItem);

        public static readonly IUIAutomationCondition conditionMenuItemOrButton = Automation.CreateOrCondition(conditionMenuItem, conditionButton);
        public static readonly IUIAutomationCondition conditionButtonOrControlListItem = Automation.CreateOrCondition(conditionButton, conditionControlListItem);
        public static readonly IUIAutomationCondition conditionButtonOrMenuItem = Automation.CreateOrCondition(conditionButton, conditionMenuItem);
        /// <summary>
        /// Nests two ORs: (button OR control-view list item) OR split button. An element matching
        /// any of the three passes.
        /// </summary>
        public static readonly IUIAutomationCondition conditionButtonOrSplitButtonOrControlListItem = Automation.CreateOrCondition(conditionButtonOrControlListItem, conditionSplitButton);
        /// <summary>
        /// Works out to: keyboard-focusable AND (list item OR split button). Each branch carries
        /// its own focusable check.
        /// </summary>
        public static readonly IUIAutomationCondition conditionKeyboardFocusableListItemOrSplitButton = Automation.CreateOrCondition(conditionKeyboardFocusableListItem, conditionKeyboardFocusableSplitButton);
    }
}
