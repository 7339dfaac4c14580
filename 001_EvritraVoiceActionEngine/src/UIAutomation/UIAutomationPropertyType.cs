using Interop.UIAutomationClient;

namespace Evritra.Voice.ActionEngine.UIAutomation
{
    /// <summary>
    /// The UI Automation property ids the action engine searches by.
    /// </summary>
    public enum UIAutomationPropertyType
    {
        UIA_ControlTypePropertyId = UIA_PropertyIds.UIA_ControlTypePropertyId,
        UIA_NamePropertyId = UIA_PropertyIds.UIA_NamePropertyId,
        UIA_AutomationIdPropertyId = UIA_PropertyIds.UIA_AutomationIdPropertyId,
        UIA_ClassNamePropertyId = UIA_PropertyIds.UIA_ClassNamePropertyId,
    }
}
