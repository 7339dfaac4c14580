// Stand-in for Interop.UIAutomationClient, the COM interop of Windows UI Automation (UIAutomationCore).
// Only the members the code calls. Conditions and element search work for real over the element
// tree this stand-in holds; with no Windows desktop to read, the root element has no children and
// no window handle resolves to an element.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Interop.UIAutomationClient
{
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
        public const int UIA_IsControlElementPropertyId = 30017;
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
        private readonly Element root = new Element(null);

        public IUIAutomationCondition ControlViewCondition => new PropertyCondition(UIA_PropertyIds.UIA_IsControlElementPropertyId, true, PropertyConditionFlags.PropertyConditionFlags_None);
        public IUIAutomationTreeWalker RawViewWalker => new Walker();
        public IUIAutomationElement GetRootElement() => root;
        public IUIAutomationElement ElementFromHandle(IntPtr hwnd) => null;
        public IUIAutomationCondition CreatePropertyCondition(int propertyId, object value) => new PropertyCondition(propertyId, value, PropertyConditionFlags.PropertyConditionFlags_None);
        public IUIAutomationCondition CreatePropertyConditionEx(int propertyId, object value, PropertyConditionFlags flags) => new PropertyCondition(propertyId, value, flags);
        public IUIAutomationCondition CreateAndCondition(IUIAutomationCondition condition1, IUIAutomationCondition condition2) => new AndOrCondition(true, condition1, condition2);
        public IUIAutomationCondition CreateOrCondition(IUIAutomationCondition condition1, IUIAutomationCondition condition2) => new AndOrCondition(false, condition1, condition2);

        private interface IMatch
        {
            bool Matches(Element e);
        }

        private class PropertyCondition : IUIAutomationCondition, IMatch
        {
            private readonly int id;
            private readonly object value;
            private readonly PropertyConditionFlags flags;
            public PropertyCondition(int id, object value, PropertyConditionFlags flags) { this.id = id; this.value = value; this.flags = flags; }
            public bool Matches(Element e)
            {
                if (!e.Properties.TryGetValue(id, out object v))
                    return false;
                if (v is string s && value is string t && flags.HasFlag(PropertyConditionFlags.PropertyConditionFlags_IgnoreCase))
                    return string.Equals(s, t, StringComparison.OrdinalIgnoreCase);
                return Equals(v, value);
            }
        }

        private class AndOrCondition : IUIAutomationCondition, IMatch
        {
            private readonly bool and;
            private readonly IMatch a, b;
            public AndOrCondition(bool and, IUIAutomationCondition a, IUIAutomationCondition b) { this.and = and; this.a = (IMatch)a; this.b = (IMatch)b; }
            public bool Matches(Element e) => and ? a.Matches(e) && b.Matches(e) : a.Matches(e) || b.Matches(e);
        }

        private class ElementArray : IUIAutomationElementArray
        {
            private readonly List<Element> items;
            public ElementArray(List<Element> items) { this.items = items; }
            public int Length => items.Count;
            public IUIAutomationElement GetElement(int index) => items[index];
        }

        private class Walker : IUIAutomationTreeWalker
        {
            public IUIAutomationElement GetFirstChildElement(IUIAutomationElement element) => ((Element)element).Children.FirstOrDefault();
            public IUIAutomationElement GetNextSiblingElement(IUIAutomationElement element)
            {
                var e = (Element)element;
                if (e.Parent == null) return null;
                int i = e.Parent.Children.IndexOf(e);
                return i + 1 < e.Parent.Children.Count ? e.Parent.Children[i + 1] : null;
            }
        }

        private class Element : IUIAutomationElement
        {
            public readonly Element Parent;
            public readonly List<Element> Children = new List<Element>();
            public readonly Dictionary<int, object> Properties = new Dictionary<int, object>();
            public readonly Dictionary<int, object> Patterns = new Dictionary<int, object>();
            public Element(Element parent) { Parent = parent; }

            public string CurrentName => Properties.TryGetValue(UIA_PropertyIds.UIA_NamePropertyId, out object v) ? v as string : string.Empty;
            public int CurrentProcessId => 0;
            public object GetCurrentPattern(int patternId) => Patterns.TryGetValue(patternId, out object p) ? p : null;
            public IUIAutomationElement FindFirst(TreeScope scope, IUIAutomationCondition condition) => Find(scope, (IMatch)condition).FirstOrDefault();
            public IUIAutomationElementArray FindAll(TreeScope scope, IUIAutomationCondition condition) => new ElementArray(Find(scope, (IMatch)condition).ToList());

            private IEnumerable<Element> Find(TreeScope scope, IMatch condition)
            {
                if (scope.HasFlag(TreeScope.TreeScope_Element) && condition.Matches(this))
                    yield return this;
                foreach (var child in Children)
                {
                    if ((scope & (TreeScope.TreeScope_Children | TreeScope.TreeScope_Descendants)) != 0 && condition.Matches(child))
                        yield return child;
                    if (scope.HasFlag(TreeScope.TreeScope_Descendants))
                        foreach (var d in child.Find(TreeScope.TreeScope_Descendants, condition))
                            yield return d;
                }
            }
        }
    }
}
