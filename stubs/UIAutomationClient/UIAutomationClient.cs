// Stand-in for Interop.UIAutomationClient, the COM interop of Windows UI Automation (UIAutomationCore).
// Only the members the code calls. With no Windows desktop to read, the root element has no
// children, so a search finds nothing and a search for all finds an empty list, and no window
// handle resolves to an element.
using System;

namespace Interop.UIAutomationClient
{
    /// <summary>
    /// The scope values are bit flags as in UI Automation: Subtree is 7, the sum of Element,
    /// Children and Descendants.
    /// </summary>
    public enum TreeScope
    {
        TreeScope_Element = 1,
        TreeScope_Children = 2,
        TreeScope_Descendants = 4,
        TreeScope_Subtree = 7,
    }

    public enum ToggleState
    {
        ToggleState_Off = 0,
        ToggleState_On = 1,
        ToggleState_Indeterminate = 2,
    }

    public enum ExpandCollapseState
    {
        ExpandCollapseState_Collapsed = 0,
        ExpandCollapseState_Expanded = 1,
        ExpandCollapseState_PartiallyExpanded = 2,
        ExpandCollapseState_LeafNode = 3,
    }

    [Flags]
    public enum PropertyConditionFlags
    {
        PropertyConditionFlags_None = 0,
        PropertyConditionFlags_IgnoreCase = 1,
    }

    public static class UIA_PropertyIds
    {
        public const int UIA_ControlTypePropertyId = 30003;
        public const int UIA_NamePropertyId = 30005;
        public const int UIA_IsKeyboardFocusablePropertyId = 30009;
        public const int UIA_AutomationIdPropertyId = 30011;
        public const int UIA_ClassNamePropertyId = 30012;
    }

    public static class UIA_ControlTypeIds
    {
        public const int UIA_ButtonControlTypeId = 50000;
        public const int UIA_EditControlTypeId = 50004;
        public const int UIA_ListItemControlTypeId = 50007;
        public const int UIA_MenuControlTypeId = 50009;
        public const int UIA_MenuItemControlTypeId = 50011;
        public const int UIA_SliderControlTypeId = 50015;
        public const int UIA_TabItemControlTypeId = 50019;
        public const int UIA_TextControlTypeId = 50020;
        public const int UIA_ToolBarControlTypeId = 50021;
        public const int UIA_SplitButtonControlTypeId = 50031;
        public const int UIA_WindowControlTypeId = 50032;
        public const int UIA_PaneControlTypeId = 50033;
    }

    public static class UIA_PatternIds
    {
        public const int UIA_InvokePatternId = 10000;
        public const int UIA_RangeValuePatternId = 10003;
        public const int UIA_ExpandCollapsePatternId = 10005;
        public const int UIA_SelectionItemPatternId = 10010;
        public const int UIA_TogglePatternId = 10015;
    }

    public interface IUIAutomationCondition
    {
    }

    public interface IUIAutomationElementArray
    {
        int Length { get; }
        IUIAutomationElement GetElement(int index);
    }

    public interface IUIAutomationElement
    {
        string CurrentName { get; }
        int CurrentProcessId { get; }
        IUIAutomationElement FindFirst(TreeScope scope, IUIAutomationCondition condition);
        IUIAutomationElementArray FindAll(TreeScope scope, IUIAutomationCondition condition);
        object GetCurrentPattern(int patternId);
    }

    public interface IUIAutomationTreeWalker
    {
        IUIAutomationElement GetFirstChildElement(IUIAutomationElement element);
        IUIAutomationElement GetNextSiblingElement(IUIAutomationElement element);
    }

    public interface IUIAutomationInvokePattern
    {
        void Invoke();
    }

    public interface IUIAutomationTogglePattern
    {
        ToggleState CurrentToggleState { get; }
        void Toggle();
    }

    public interface IUIAutomationSelectionItemPattern
    {
        int CurrentIsSelected { get; }
        void Select();
    }

    public interface IUIAutomationExpandCollapsePattern
    {
        ExpandCollapseState CurrentExpandCollapseState { get; }
        void Expand();
        void Collapse();
    }

    public interface IUIAutomationRangeValuePattern
    {
        double CurrentValue { get; }
        double CurrentMinimum { get; }
        double CurrentMaximum { get; }
        void SetValue(double val);
    }

    public interface IUIAutomation
    {
        IUIAutomationCondition ControlViewCondition { get; }
        IUIAutomationTreeWalker RawViewWalker { get; }
        IUIAutomationElement GetRootElement();
        IUIAutomationElement ElementFromHandle(IntPtr hwnd);
        IUIAutomationCondition CreatePropertyCondition(int propertyId, object value);
        IUIAutomationCondition CreatePropertyConditionEx(int propertyId, object value, PropertyConditionFlags flags);
        IUIAutomationCondition CreateAndCondition(IUIAutomationCondition condition1, IUIAutomationCondition condition2);
        IUIAutomationCondition CreateOrCondition(IUIAutomationCondition condition1, IUIAutomationCondition condition2);
    }

    /// <summary>
    /// The automation object. Its root element stands for the desktop, which has no elements here.
    /// </summary>
    public class CUIAutomation8Class : IUIAutomation
    {
        private readonly Element root = new Element();

        public IUIAutomationCondition ControlViewCondition => new Condition();
        public IUIAutomationTreeWalker RawViewWalker => new Walker();
        public IUIAutomationElement GetRootElement() => root;
        /// <summary>
        /// This gives null for every handle, where UI Automation gives the element of the window
        /// behind a valid handle.
        /// </summary>
        public IUIAutomationElement ElementFromHandle(IntPtr hwnd) => null;
        /// <summary>
        /// Each condition factory here gives an empty condition and ignores its arguments, where UI
        /// Automation fails when the value does not fit the property's type.
        /// </summary>
        public IUIAutomationCondition CreatePropertyCondition(int propertyId, object value) => new Condition();
        public IUIAutomationCondition CreatePropertyConditionEx(int propertyId, object value, PropertyConditionFlags flags) => new Condition();
        public IUIAutomationCondition CreateAndCondition(IUIAutomationCondition condition1, IUIAutomationCondition condition2) => new Condition();
        public IUIAutomationCondition CreateOrCondition(IUIAutomationCondition condition1, IUIAutomationCondition condition2) => new Condition();

        private class Condition : IUIAutomationCondition
        {
        }

        private class ElementArray : IUIAutomationElementArray
        {
            public int Length => 0;
            public IUIAutomationElement GetElement(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        }

        private class Walker : IUIAutomationTreeWalker
        {
            /// <summary>
            /// Both walker methods give null for any element, where the raw view walker gives the
            /// element's first child or next sibling when there is one.
            /// </summary>
            public IUIAutomationElement GetFirstChildElement(IUIAutomationElement element) => null;
            public IUIAutomationElement GetNextSiblingElement(IUIAutomationElement element) => null;
        }

        /// <summary>
        /// The desktop: no name, no pattern and no children, so a search finds nothing.
        /// </summary>
        private class Element : IUIAutomationElement
        {
            public string CurrentName => string.Empty;
            public int CurrentProcessId => 0;
            public object GetCurrentPattern(int patternId) => null;
            /// <summary>
            /// Scope and condition are ignored, so a search with TreeScope_Element finds nothing
            /// here, though in UI Automation it tests the root element itself against the
            /// condition.
            /// </summary>
            public IUIAutomationElement FindFirst(TreeScope scope, IUIAutomationCondition condition) => null;
            public IUIAutomationElementArray FindAll(TreeScope scope, IUIAutomationCondition condition) => new ElementArray();
        }
    }
}
