/*
 * Turns Windows night light on or off by opening the night light page of Windows Settings and
 * invoking its manual on or off button through UI Automation. SetNightLight clears the shared
 * static state, subscribes ForegroundWindowChangedHandler and starts ms-settings:nightlight. When
 * the Settings app becomes foreground, the handler unsubscribes itself, stores the window in
 * SettingsWindowWrapper and signals SettingsWindowOpenEvent. After that signal, SetNightLight
 * searches the window for both buttons and treats a page showing only the opposite button as
 * already in the requested state. It retries up to ten times while neither button is found and
 * reports the outcome as a SetNightLightResult.
 */
using Evritra.Voice.ActionEngine.UIAutomation;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using System;
using System.Diagnostics;
using System.Threading;
using Interop.UIAutomationClient;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public static class WindowsNightLight
    {
        private static readonly string ClassName = nameof(WindowsNightLight);
        /// <summary>
        /// These match by AutomationId only; DisableButtonCondition and EnableButtonCondition below
        /// combine them with UIAHelper.conditionButton so that an element must satisfy both
        /// conditions.
        /// </summary>
        private static readonly IUIAutomationCondition conditionAutomationIdNightLightOff = UIAHelper.Automation.CreatePropertyCondition(
            (int)UIA_PropertyIds.UIA_AutomationIdPropertyId, "SystemSettings_Display_BlueLight_ManualToggleOff_Button");
        private static readonly IUIAutomationCondition conditionAutomationIdNightLightOn = UIAHelper.Automation.CreatePropertyCondition(
            (int)UIA_PropertyIds.UIA_AutomationIdPropertyId, "SystemSettings_Display_BlueLight_ManualToggleOn_Button");
        private static readonly IUIAutomationCondition DisableButtonCondition = UIAHelper.Automation.CreateAndCondition(
            UIAHelper.conditionButton, conditionAutomationIdNightLightOff);
        private static readonly IUIAutomationCondition EnableButtonCondition = UIAHelper.Automation.CreateAndCondition(
            UIAHelper.conditionButton, conditionAutomationIdNightLightOn);
        /// <summary>
        /// Set by the handler and read by SetNightLight after the event is signalled; because it is
        /// static, all calls share it.
        /// </summary>
        private static WindowWrapper SettingsWindowWrapper = null;
        /// <summary>
        /// Auto-reset: a successful WaitOne consumes the signal, so each call needs a fresh Set
        /// from the handler.
        /// </summary>
        private static readonly AutoResetEvent SettingsWindowOpenEvent = new AutoResetEvent(false);
        /// <summary>
        /// The value the handler compares each foreground window's AppUserModeId against, using a
        /// case-sensitive ordinal comparison.
        /// </summary>
        private const string WindowsSettingsAUMID = "windows.immersivecontrolpanel_cw5n1h2txyewy!microsoft.windows.immersivecontrolpanel";
        private const string NightLightOffButtonAutomationId = "SystemSettings_Display_BlueLight_ManualToggleOff_Button";
        private const string NightLightOnButtonAutomationId = "SystemSettings_Display_BlueLight_ManualToggleOn_Button";

        /// <summary>
        /// This class wraps up the logic to try to turn on or off WindowsNightLight all as-is based on Voice Client 3.6
        /// </summary>
        public static SetNightLightResult SetNightLight(bool enable)
        {
            // Assume settings window is cold-started
            SettingsWindowWrapper = null;
            SettingsWindowOpenEvent.Reset(); // $$ not needed in this case, but in case it happens to be warm, put it here
            // Subscribed before Process.Start so the foreground change caused by the launch is
            // seen.
            WindowManager.Instance.ForegroundWindowChanged += ForegroundWindowChangedHandler;
            Process.Start("ms-settings:nightlight");

            // Wait for settings window to open, if needed (taskbar quickaction will generally be the case where existing settings window works)
            if(!SettingsWindowOpenEvent.WaitOne(TimeSpan.FromSeconds(8)))
            {
                Logger.Instance.Error(ClassName, nameof(SetNightLight), "Timed out waiting for Settings window to get focus");
                return SetNightLightResult.UnableToFindSettingsWindow;
            }

            // SettingsWindowWrapper is non-null here because the event is only set right after the
            // handler stores a wrapper.
            IUIAutomationElement settingsWindow = UIAHelper.Automation.ElementFromHandle(SettingsWindowWrapper.WindowHandle);

            // A local function, so each retry re-queries the same window's live tree; enable and
            // disable share one shape: neither button found, only the opposite one found, or the
            // wanted one found and invoked.
            SetNightLightResult tryToInvokeButton()
            {
                IUIAutomationElement enableButton = settingsWindow.FindFirst(TreeScope.TreeScope_Subtree, EnableButtonCondition);
                IUIAutomationElement disableButton = settingsWindow.FindFirst(TreeScope.TreeScope_Subtree, DisableButtonCondition);

                // Identify button to process
                IUIAutomationInvokePattern ip;
                if (enable)
                {
                    // Neither button present is the only case the retry loop below repeats, giving
                    // the page time to populate.
                    if(enableButton == null && disableButton == null)
                    {
                        Logger.Instance.Error(ClassName, nameof(SetNightLight), "Unable to find Enable button");
                        return SetNightLightResult.UnableToFindEnableButton;
                    }
                    else if (enableButton == null && disableButton != null)
                    {
                        Logger.Instance.Error(ClassName, nameof(SetNightLight), "Already enabled");
                        return SetNightLightResult.AlreadyEnabled;
                    }

                    // Reaching here means enableButton is non-null, since both null-button cases
                    // returned above.
                    ip = (IUIAutomationInvokePattern)enableButton.GetCurrentPattern((int)UIA_PatternIds.UIA_InvokePatternId);

                    if (ip == null)
                    {
                        Logger.Instance.Error(ClassName, nameof(SetNightLight), "Unable to invoke Enable button");
                        return SetNightLightResult.UnableToInvokeEnableButton;
                    }

                    ip.Invoke();

                    Logger.Instance.Info(ClassName, nameof(SetNightLight), "NightLight mode enabled");
                    return SetNightLightResult.Success;
                }
                else
                {
                    if (disableButton == null && enableButton == null)
                    {
                        Logger.Instance.Error(ClassName, nameof(SetNightLight), "Unable to find Disable button");
                        return SetNightLightResult.UnableToFindDisableButton;
                    }
                    else if (disableButton == null && enableButton != null)
                    {
                        Logger.Instance.Error(ClassName, nameof(SetNightLight), "Already disabled");
                        return SetNightLightResult.AlreadyDisabled;
                    }

                    ip = (IUIAutomationInvokePattern)disableButton.GetCurrentPattern((int)UIA_PatternIds.UIA_InvokePatternId);

                    if (ip == null)
                    {
                        Logger.Instance.Error(ClassName, nameof(SetNightLight), "Unable to invoke Disable button");
                        return SetNightLightResult.UnableToInvokeDisableButton;
                    }

                    ip.Invoke();

                    Logger.Instance.Info(ClassName, nameof(SetNightLight), "NightLight mode disabled");
                    return SetNightLightResult.Success;
                }
            }

            if (settingsWindow == null)
            {
                Logger.Instance.Error(ClassName, nameof(SetNightLight), "Unable to find Settings window");
                return SetNightLightResult.UnableToFindSettingsWindow;
            }

            SetNightLightResult snlResult = SetNightLightResult.Unknown;
            // The count is pre-decremented, so the body runs for values 9 down to 0: ten attempts
            // in total, with at most ten 100 ms sleeps.
            int retryCount = 10;

            while(--retryCount >= 0)
            {
                snlResult = tryToInvokeButton();

                // Only the two not-found results are retried; every other result, including
                // Success and the Already values, ends the loop at once. After ten not-found
                // attempts, the last one is returned.
                if (snlResult == SetNightLightResult.UnableToFindDisableButton || snlResult == SetNightLightResult.UnableToFindEnableButton)
                {
                    Logger.Instance.Debug(ClassName, nameof(SetNightLight), "Unable to find button but going to sleep and try again...");
                    Thread.Sleep(100);
                    continue;
                }

                break;
            }

            return snlResult;
        }

        /// <summary>
        /// ForegroundyWindowChanged handler for WindowsNightLight
        /// </summary>
        /// <param name="sender">Object that triggered the event</param>
        /// <param name="hwnd">Window handle for window that is now foreground</param>
        private static void ForegroundWindowChangedHandler(object sender, IntPtr hwnd)
        {
            WindowWrapper wrapper = WindowManager.Instance.GetWindow(hwnd);
            // The null-conditional chain yields null for an unknown window or a missing
            // AppUserModeId, and comparing with true turns that into false.
            if (wrapper?.AppUserModeId?.Equals(WindowsSettingsAUMID) == true)
            {
                Logger.Instance.Debug(ClassName, nameof(ForegroundWindowChangedHandler), "Determined it is Windows Settings!");
                // Unsubscribes before storing the wrapper so a later Settings foreground change
                // cannot replace it.
                WindowManager.Instance.ForegroundWindowChanged -= ForegroundWindowChangedHandler;

                SettingsWindowWrapper = wrapper;
                SettingsWindowOpenEvent.Set();
            }
            else
                Logger.Instance.Info(ClassName, nameof(ForegroundWindowChangedHandler), "Looking for Windows Settings, not it");
        }

        /// <summary>
        /// Unknown is only SetNightLight's initial value, since the loop always runs at least once.
        /// SetSuccess, RedundantSetOn and RedundantSetOff share the underlying values of Success,
        /// AlreadyEnabled and AlreadyDisabled, so they compare equal to them.
        /// </summary>
        public enum SetNightLightResult
        {
            Unknown = 0,
            Success,
            AlreadyEnabled,
            AlreadyDisabled,
            UnableToFindSettingsWindow,
            UnableToFindEnableButton,
            UnableToFindDisableButton,
            UnableToInvokeEnableButton,
            UnableToInvokeDisableButton,
            SetSuccess = Success,
            RedundantSetOn = AlreadyEnabled,
            RedundantSetOff = AlreadyDisabled
        }
    }
}
