/*
 * Turns a spoken font command into a click on the matching Bold, Italic, Underline or
 * Strikethrough control in an Office window through UI Automation. Tree_General maps the command
 * string to a FontInfoType, makes sure the ribbon is expanded, selects the Home tab, and then
 * hands the lower ribbon to SelectRequestedTool. SelectRequestedTool finds the named control and
 * drives it through the Invoke, SelectionItem or Toggle pattern. All state is static and shared
 * between calls: the font type, the culture, the resource manager and the localized search
 * conditions. Setting CurrentCulture rebuilds the localized pieces, so the culture must be
 * assigned before any of them are used.
 */
using Evritra.Voice.ActionEngine.UIAutomation;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Localization.UIAutomation;
using Evritra.Voice.Util.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Threading.Tasks;

namespace Evritra.Voice.ActionEngine
{
    public static class FontStyleChange_Office
    {
        /// <summary>
        /// Written by Tree_General and read only when it is passed to SelectRequestedTool. A
        /// command string matching none of the four fields leaves the value from the previous call
        /// in place, or BoldType, the enum default, on the very first call.
        /// </summary>
        private static FontInfoType CurrentFontSettingType;
        private static System.Globalization.CultureInfo _currentCulture;
        /// <summary>
        /// The setter rebuilds the resource manager and the localized conditions only when a value
        /// different from the stored one is assigned, so repeated calls in the same language reuse
        /// them.
        /// </summary>
        internal static System.Globalization.CultureInfo CurrentCulture
        {
            get
            {
                return _currentCulture;
            }
            set
            {
                // Returning early here skips the rebuild in InitializeUsingAppLanguage when the
                // culture has not changed.
                if (value == _currentCulture)
                {
                    return;
                }
                _currentCulture = value;
                InitializeUsingAppLanguage();
            }
        }
        /// <summary>
        /// Looks up localized control names such as the Home tab and the font buttons. It stays
        /// null until CurrentCulture is first assigned, so every GetString in this class depends on
        /// Tree_General having set the culture first.
        /// </summary>
        private static ResourceManager AutomationResource;
        private static Interop.UIAutomationClient.IUIAutomationCondition conditionNameLowerRibbon;
        private static Interop.UIAutomationClient.IUIAutomationCondition conditionNameShowTheRibbon;
        private static Interop.UIAutomationClient.IUIAutomationCondition conditionPensOrDrawMenuItem;
        private static Interop.UIAutomationClient.IUIAutomationCondition conditionMenuItemNamedMoreOptions;
        private static Interop.UIAutomationClient.IUIAutomationCondition conditionPenOrDrawButton;


        /// <summary>
        /// Creates the resource manager and the two case-insensitive Name conditions in the current
        /// culture. conditionNameMsoDockTop is not built here because it uses a fixed name.
        /// </summary>
        private static void InitializeUsingAppLanguage()
        {
            AutomationResource = new ResourceManager(typeof(EditTool));
            conditionNameLowerRibbon = UIAHelper.Automation.CreatePropertyConditionEx(Interop.UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Lower_Ribbon", CurrentCulture), Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
            conditionNameShowTheRibbon = UIAHelper.Automation.CreatePropertyConditionEx(Interop.UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId, AutomationResource.GetString("Show_the_Ribbon", CurrentCulture), Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
        }

        /// <summary>
        /// Returns a localized spoken message, or null when an exception occurs before any message
        /// was chosen, for example when the window wrapper is null. Each failure is caught and
        /// logged rather than thrown. The steps are ordered: map the command, set the culture,
        /// reveal the ribbon, select Home with a short wait, and only then search for the font
        /// control.
        /// </summary>
        public async static System.Threading.Tasks.Task<string> Tree_General(string strType, WindowWrapper w)
        {
            // string.CompareTo is a case-sensitive, culture-aware comparison, and 0 means equal.
            // The shadow command maps to StrikethroughType.
            if(strType.CompareTo(bold) == 0)
            {
                CurrentFontSettingType = FontInfoType.BoldType;
            }
            else if (strType.CompareTo(italic) == 0)
            {
                CurrentFontSettingType = FontInfoType.ItalicType;
            }
            else if (strType.CompareTo(underscore) == 0)
            {
                CurrentFontSettingType = FontInfoType.UnderlineType;
            }
            else if (strType.CompareTo(shadow) == 0)
            {
                CurrentFontSettingType = FontInfoType.StrikethroughType;
            }

            Stopwatch stpWatch = new Stopwatch();
            stpWatch.Start();

            // This must run before conditionNameShowTheRibbon and conditionNameLowerRibbon are
            // used below, because assigning a new culture is what builds them.
            CurrentCulture = GetAppLang.GetOffice16Language();

            Interop.UIAutomationClient.IUIAutomationElement elementReturned = null;
            string retVal = null;

            try
            {                    
                // The ArgumentNullException is caught by the handler at the end of the method, so
                // the caller receives null instead of an exception.
                if (w == null || w.WindowHandle == null || w.WindowHandle == IntPtr.Zero)
                {
                    throw new ArgumentNullException("WindowHandle");
                }
                Interop.UIAutomationClient.IUIAutomationElement elementWindow = UIAHelper.Automation.ElementFromHandle(w.WindowHandle);
                Interop.UIAutomationClient.IUIAutomationTreeWalker walker = UIAHelper.Automation.RawViewWalker;
                // When no direct child named MsoDockTop exists, each top-level child's subtree is
                // searched for the Show the Ribbon control, and that control is expanded.
                Interop.UIAutomationClient.IUIAutomationElement hdr = elementWindow.FindFirst(Interop.UIAutomationClient.TreeScope.TreeScope_Children, conditionNameMsoDockTop);
                if (hdr == null)
                {
                    Interop.UIAutomationClient.IUIAutomationElement showRibbon = null;

                    // The raw view walker visits the top-level children one after another and
                    // stops at the first one whose descendants contain a match.
                    Interop.UIAutomationClient.IUIAutomationElement child = walker.GetFirstChildElement(elementWindow);
                    while (showRibbon == null && child != null)
                    {
                        showRibbon = child.FindFirst(Interop.UIAutomationClient.TreeScope.TreeScope_Descendants, conditionNameShowTheRibbon);
                        child = walker.GetNextSiblingElement(child);
                    }

                    // When nothing is found, the code assumes the ribbon is already visible and
                    // goes on with retVal still null.
                    if (showRibbon != null)
                    {
                        Interop.UIAutomationClient.IUIAutomationExpandCollapsePattern showRibbonPattern
                            = (Interop.UIAutomationClient.IUIAutomationExpandCollapsePattern)showRibbon.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_ExpandCollapsePatternId);
                        if (showRibbonPattern != null)
                        {
                            showRibbonPattern.Expand();
                        }
                        else
                        {
                            retVal = SpeechStrings.EditTool_ShowRibbonPatternNotAvailable;
                        }
                    }
                }
                else
                {
                    // This is preset so that the early return below reports it. Every later path
                    // that returns normally overwrites it.
                    retVal = SpeechStrings.EditTool_ShowRibbonTabPatternNotFound;
                    while (hdr != null)
                    {
                        if (hdr == null)
                        {
                            break;
                        }

                        // The check is an exact, case-sensitive match against
                        // EditTool.Show_the_Ribbon, not the culture-specific condition built in
                        // InitializeUsingAppLanguage.
                        if (hdr.CurrentName == EditTool.Show_the_Ribbon)
                        {
                            Interop.UIAutomationClient.IUIAutomationExpandCollapsePattern showRibbonPattern
                            = (Interop.UIAutomationClient.IUIAutomationExpandCollapsePattern)hdr.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_ExpandCollapsePatternId);

                            if (showRibbonPattern != null)
                            {
                                showRibbonPattern.Expand();
                                break;
                            }
                            else
                            {
                                return retVal;
                            }
                        }

                        // Each pass moves down to the first child, so only the chain of first
                        // children under MsoDockTop is checked. The loop ends at a node that has
                        // no children.
                        hdr = walker.GetFirstChildElement(hdr);
                    }
                }

                // Finds the first TabItem anywhere under the window. Its following siblings are
                // collected below as the complete tab row.
                Interop.UIAutomationClient.IUIAutomationElement topToolbar = elementWindow.FindFirst(Interop.UIAutomationClient.TreeScope.TreeScope_Descendants, UIAHelper.conditionTabItem);

                if (topToolbar == null)
                {
                    retVal = SpeechStrings.EditTool_ChangingStylusAndColorNotSupported;
                    return retVal;
                }

                List<Interop.UIAutomationClient.IUIAutomationElement> listTopToolbarItems = new List<Interop.UIAutomationClient.IUIAutomationElement>();

                //break when topToolBarItem is null
                while (topToolbar != null)
                {
                    listTopToolbarItems.Add(topToolbar);
                    topToolbar = walker.GetNextSiblingElement(topToolbar);
                }

                Interop.UIAutomationClient.IUIAutomationElement elementHome = null;
                Interop.UIAutomationClient.IUIAutomationSelectionItemPattern selPattern = null;

                // The scan stops at the Home tab, and elementReturned keeps the last selected tab
                // seen up to and including Home. With tabs File, Home (selected), it ends as Home.
                // With tabs Home, Insert (selected), the loop breaks at Home before it reaches
                // Insert, so it stays null.
                foreach (Interop.UIAutomationClient.IUIAutomationElement element in listTopToolbarItems)
                {
                    if (element != null)
                    {
                        Interop.UIAutomationClient.IUIAutomationSelectionItemPattern isSelectedItem =
                            (Interop.UIAutomationClient.IUIAutomationSelectionItemPattern)element.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_SelectionItemPatternId);
                        if (isSelectedItem != null)
                        {
                            if (isSelectedItem.CurrentIsSelected == 1)
                            {
                                elementReturned = element;
                            }

                            var elementName = AutomationResource.GetString("Home", CurrentCulture);
                            if (element.CurrentName.CompareTo(elementName) == 0)
                            {
                                selPattern = isSelectedItem;
                                elementHome = element;
                                break;
                            }
                        }
                    }
                }

                // Without a Home tab that supports SelectionItem, none of the font controls are
                // reached.
                if (elementHome == null)
                {
                    retVal = SpeechStrings.EditTool_DrawTabNotEnabled;
                    return retVal;
                }

                // Home is selected unless it was the selected tab recorded above. The 100 ms delay
                // gives the ribbon time to show Home's controls before the descendant search
                // below.
                if (!(elementReturned != null && (elementReturned == elementHome || elementHome == null)))
                {
                    // Click on "Home" tab.
                    selPattern.Select();
                    await Task.Delay(100);
                }

                // This can be null when no lower ribbon is found, in which case
                // SelectRequestedTool searches the whole window instead.
                Interop.UIAutomationClient.IUIAutomationElement htElem = elementWindow.FindFirst(Interop.UIAutomationClient.TreeScope.TreeScope_Descendants, conditionNameLowerRibbon);
                retVal = SelectRequestedTool(elementWindow, htElem, CurrentFontSettingType);

                stpWatch.Stop();
            }
            catch (Exception ex)
            {
                // Only the message is logged. retVal keeps whatever was assigned before the
                // exception.
                Logger.Instance.Error("FontStyleChange_Office", "Tree_General", string.Format("Tree_General Exception={0}", ex.Message));
            }
            return retVal;
        }

        /// <summary>
        /// Goes through every button, split button and list item in scope and acts on the first one
        /// whose localized name matches the requested font type. It reports whether the control was
        /// activated, was already on, or was not found. For patterns, Invoke is tried first, then
        /// SelectionItem, then Toggle.
        /// </summary>
        private static string SelectRequestedTool(Interop.UIAutomationClient.IUIAutomationElement elementWindow, Interop.UIAutomationClient.IUIAutomationElement LowerRibbon, FontInfoType settingType)
        {

            Interop.UIAutomationClient.IUIAutomationElementArray arrayEl = null;

            // The search scope narrows to the lower ribbon when one was found, which avoids
            // matches elsewhere in the window.
            if (LowerRibbon == null)
            {
                arrayEl = elementWindow.FindAll(Interop.UIAutomationClient.TreeScope.TreeScope_Descendants, UIAHelper.conditionButtonOrSplitButtonOrControlListItem);
            }
            else
            {
                arrayEl = LowerRibbon.FindAll(Interop.UIAutomationClient.TreeScope.TreeScope_Descendants, UIAHelper.conditionButtonOrSplitButtonOrControlListItem);
            }

            if (arrayEl != null)
            {
                for (int i = 0; i < arrayEl.Length; i++)
                {
                    Interop.UIAutomationClient.IUIAutomationElement el = arrayEl.GetElement(i);
                    string name = el != null ? el.CurrentName : null;
                    // The four localized names are read from the resource manager in
                    // CurrentCulture, so they follow the culture set in Tree_General.
                    string boldName = AutomationResource.GetString("Font_Bold", CurrentCulture);
                    string italicName = AutomationResource.GetString("Font_Italic", CurrentCulture);
                    string underlineName = AutomationResource.GetString("Font_Underline", CurrentCulture);
                    string strikethroughName = AutomationResource.GetString("Font_Strikethrough", CurrentCulture);

                    // A match needs both the name and the requested type. For ItalicType, an
                    // element named like the bold resource fails the first test and is checked
                    // against the italic name next.
                    if (name.Equals(boldName, StringComparison.CurrentCultureIgnoreCase) && settingType == FontInfoType.BoldType)
                    {
                        Interop.UIAutomationClient.IUIAutomationInvokePattern boldPattern =
                            (Interop.UIAutomationClient.IUIAutomationInvokePattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_InvokePatternId);

                        Interop.UIAutomationClient.IUIAutomationSelectionItemPattern selPattern =
                                (Interop.UIAutomationClient.IUIAutomationSelectionItemPattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_SelectionItemPatternId);

                        Interop.UIAutomationClient.IUIAutomationTogglePattern togglePattern =
                            (Interop.UIAutomationClient.IUIAutomationTogglePattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_TogglePatternId);

                        // An element that matches but exposes none of the three patterns is passed
                        // over, and the loop goes on to later elements.
                        if (boldPattern != null)
                        {
                            // Invoke is reported as selected without any state check, so a control
                            // already in the on state is invoked again.
                            boldPattern.Invoke();
                            return SpeechStrings.EditTool_ToolSelected;
                        }
                        else if (selPattern != null)
                        {
                            // CurrentIsSelected is an integer, and 1 means selected.
                            if (selPattern.CurrentIsSelected == 1)
                            {
                                return SpeechStrings.EditTool_ToolAlreadySelected;
                            }
                            else
                            {
                                selPattern.Select();
                                return SpeechStrings.EditTool_ToolSelected;
                            }
                        }
                        else if (togglePattern != null)
                        {
                            // For the Toggle pattern, an On state counts as already applied and
                            // the control is left as it is.
                            if (togglePattern.CurrentToggleState == Interop.UIAutomationClient.ToggleState.ToggleState_On)
                            {
                                return SpeechStrings.EditTool_ToolAlreadySelected;
                            }
                            else
                            {
                                togglePattern.Toggle();
                                return SpeechStrings.EditTool_ToolSelected;
                            }
                        }
                    }
                    else if (name.Equals(italicName, StringComparison.CurrentCultureIgnoreCase) && settingType == FontInfoType.ItalicType)
                    {
                        //item found
                        Interop.UIAutomationClient.IUIAutomationInvokePattern invokePattern =
                            (Interop.UIAutomationClient.IUIAutomationInvokePattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_InvokePatternId);

                        Interop.UIAutomationClient.IUIAutomationSelectionItemPattern selPattern =
                                (Interop.UIAutomationClient.IUIAutomationSelectionItemPattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_SelectionItemPatternId);

                        Interop.UIAutomationClient.IUIAutomationTogglePattern togglePattern =
                            (Interop.UIAutomationClient.IUIAutomationTogglePattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_TogglePatternId);


                        // The same pattern order and messages as the bold branch apply here and in
                        // the underline and strikethrough branches.
                        if (invokePattern != null)
                        {
                            invokePattern.Invoke();
                            return SpeechStrings.EditTool_ToolSelected;

                        }
                        else if (selPattern != null)
                        {
                            if (selPattern.CurrentIsSelected == 1)
                            {
                                return SpeechStrings.EditTool_ToolAlreadySelected;
                            }
                            else
                            {
                                selPattern.Select();
                                return SpeechStrings.EditTool_ToolSelected;
                            }
                        }
                        else if (togglePattern != null)
                        {
                            if (togglePattern.CurrentToggleState == Interop.UIAutomationClient.ToggleState.ToggleState_On)
                            {
                                return SpeechStrings.EditTool_ToolAlreadySelected;
                            }
                            else
                            {
                                togglePattern.Toggle();

                                return SpeechStrings.EditTool_ToolSelected;
                            }
                        }
                    }
                    else if (name.Equals(underlineName, StringComparison.CurrentCultureIgnoreCase) && settingType == FontInfoType.UnderlineType)
                    {

                        Interop.UIAutomationClient.IUIAutomationInvokePattern invokePattern =
                            (Interop.UIAutomationClient.IUIAutomationInvokePattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_InvokePatternId);

                        Interop.UIAutomationClient.IUIAutomationSelectionItemPattern selPattern =
                                (Interop.UIAutomationClient.IUIAutomationSelectionItemPattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_SelectionItemPatternId);

                        Interop.UIAutomationClient.IUIAutomationTogglePattern togglePattern =
                            (Interop.UIAutomationClient.IUIAutomationTogglePattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_TogglePatternId);

                        if (invokePattern != null)
                        {
                            invokePattern.Invoke();
                            return SpeechStrings.EditTool_ToolSelected;
                        }
                        else if (selPattern != null)
                        {
                            if (selPattern.CurrentIsSelected == 1)
                            {
                                return SpeechStrings.EditTool_ToolAlreadySelected;
                            }
                            else
                            {
                                selPattern.Select();
                                return SpeechStrings.EditTool_ToolSelected;
                            }
                        }
                        else if (togglePattern != null)
                        {
                            if (togglePattern.CurrentToggleState == Interop.UIAutomationClient.ToggleState.ToggleState_On)
                            {
                                return SpeechStrings.EditTool_ToolAlreadySelected;
                            }
                            else
                            {
                                togglePattern.Toggle();
                                return SpeechStrings.EditTool_ToolSelected;
                            }
                        }
                    }
                    else if (name.Equals(strikethroughName, StringComparison.CurrentCultureIgnoreCase) && settingType == FontInfoType.StrikethroughType)
                    {
                        Interop.UIAutomationClient.IUIAutomationInvokePattern invokePattern =
                           (Interop.UIAutomationClient.IUIAutomationInvokePattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_InvokePatternId);

                        Interop.UIAutomationClient.IUIAutomationSelectionItemPattern selPattern =
                                (Interop.UIAutomationClient.IUIAutomationSelectionItemPattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_SelectionItemPatternId);

                        Interop.UIAutomationClient.IUIAutomationTogglePattern togglePattern =
                            (Interop.UIAutomationClient.IUIAutomationTogglePattern)el.GetCurrentPattern(Interop.UIAutomationClient.UIA_PatternIds.UIA_TogglePatternId);

                        if (invokePattern != null)
                        {
                            invokePattern.Invoke();
                            return SpeechStrings.EditTool_ToolSelected;
                        }
                        else if (selPattern != null)
                        {
                            if (selPattern.CurrentIsSelected == 1)
                            {
                                return SpeechStrings.EditTool_ToolAlreadySelected;
                            }
                            else
                            {
                                selPattern.Select();
                                return SpeechStrings.EditTool_ToolSelected;
                            }
                        }
                        else if (togglePattern != null)
                        {
                            if (togglePattern.CurrentToggleState == Interop.UIAutomationClient.ToggleState.ToggleState_On)
                            {
                                return SpeechStrings.EditTool_ToolAlreadySelected;
                            }
                            else
                            {
                                togglePattern.Toggle();
                                return SpeechStrings.EditTool_ToolSelected;
                            }
                        }
                    }
                }
                // Reached when no element matched, or when each matching element lacked all three
                // patterns.
                return SpeechStrings.EditTool_ToolNotAvailable;
            }

            // Reached only when FindAll returned null.
            return SpeechStrings.EditTool_UnableToChangeStylusProperties;
        }
        /// <summary>
        /// Each member picks one of the four font controls that SelectRequestedTool searches for.
        /// The values are compared only with each other and never converted to numbers.
        /// </summary>
        private enum FontInfoType
        {
            BoldType,
            ItalicType,
            UnderlineType,
            StrikethroughType
        }

        /// <summary>
        /// These are the command strings that Tree_General compares against. They are computed once
        /// at type initialization by the ToNamingConvention extension.
        /// </summary>
        public readonly static string bold = "bold".ToNamingConvention(Util.Extensions.StringExtensions.CharacterCase.CamelCase);
        public readonly static string italic = "italic".ToNamingConvention(Util.Extensions.StringExtensions.CharacterCase.CamelCase);
        public readonly static string underscore = "underscore".ToNamingConvention(Util.Extensions.StringExtensions.CharacterCase.CamelCase);
        public readonly static string shadow = "shadow".ToNamingConvention(Util.Extensions.StringExtensions.CharacterCase.CamelCase);
        /// <summary>
        /// The name is fixed and not localized, so it is built once at type initialization rather
        /// than when the culture changes.
        /// </summary>
        private static readonly Interop.UIAutomationClient.IUIAutomationCondition conditionNameMsoDockTop = UIAHelper.Automation.CreatePropertyConditionEx(
                                                                        Interop.UIAutomationClient.UIA_PropertyIds.UIA_NamePropertyId,
                                                                        "MsoDockTop",
                                                                        Interop.UIAutomationClient.PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);
    }
}
