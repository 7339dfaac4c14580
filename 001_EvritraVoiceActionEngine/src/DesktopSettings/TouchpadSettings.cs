/*
 * Turns the touchpad on or off by driving the Windows Settings app through UI Automation, and
 * reports whether the request was handled along with a sentence to speak. ToggleTouchpadResponse
 * subscribes a one-shot foreground-window handler before it launches the ms-settings:mousetouchpad
 * page, so the handler can capture the settings window handle, and then waits up to three seconds
 * for it. It then searches that window's automation tree for the touchpad toggle switch. If the
 * switch is not there yet, it first selects the touchpad entry in the navigation list, then polls
 * for the switch for up to three seconds. The switch's current toggle state decides whether to
 * toggle it or to report that it already matches the request.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.ActionEngine.UIAutomation;
using Evritra.Voice.ActionEngine.WindowManagement;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Interop.UIAutomationClient;
using Windows.System;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public static class TouchpadSettings
    {
        private const string TouchpadButtonAutomationId = "SystemSettings_Input_Touch_EnableTouchPad_ToggleSwitch";
        private const string TouchpadListItemAutomationId = "SettingsPageDevicesTouchpad";

        /// <summary>
        /// Source name passed to every Logger call in this class.
        /// </summary>
        private static readonly string ClassName = nameof(TouchpadSettings);

        /// <summary>
        /// Turn touchpad on or off
        /// </summary>
        /// <param name="requestedState">True if they requested ON, False for OFF</param>
        /// <returns>A tuple containing true if we handled the request OR false if we didn't, followed by a voice response to speak to the user (e.g. "Disabled the touchpad for you.")</returns>
        public static async Task<Tuple<bool, string>> ToggleTouchpadResponse(bool requestedState)
        {
            Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "Touchpad setting Entry");
            // Written by the handler and read only after the wait below; it stays IntPtr.Zero if
            // no matching window came to the foreground in time, which is how a timeout is
            // detected.
            IntPtr hwndTouchSettings = IntPtr.Zero;
            // Manual-reset, so the handler's single Set stays signalled for the one WaitOne below
            // even if it happens before the wait starts.
            var touchpadSettingsWindowIsForeground = new ManualResetEvent(false);
            // Declared as null first so the lambda can refer to its own delegate and unsubscribe
            // itself.
            EventHandler<IntPtr> handler = null;

            // Runs for every foreground change until a matching window is seen; exceptions are
            // logged and swallowed so they do not reach WindowManager's event raiser.
            handler = (object sender, IntPtr foregroundHwnd) =>
            {
                Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "Touchpad settings ForegroundWindowChanged handler");

                try
                {
                    WindowWrapper ww = WindowManager.Instance.GetWindow(foregroundHwnd);

                    Logger.Instance.Debug(ClassName, nameof(ToggleTouchpadResponse), "WindowClassName: " + ww?.WindowClassName);

                    // Only a window whose class name is ApplicationFrameWindow, compared without
                    // regard to case, is accepted; an unknown handle (null wrapper) or any other
                    // class leaves the handler subscribed.
                    if (ww == null || !ww.WindowClassName.Equals("applicationframewindow", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "Touchpad settings ForegroundWindowChanged handler: not the desired window, continuing to wait...");
                        return;
                    }

                    // Unsubscribes before recording the handle so later foreground changes cannot
                    // overwrite it.
                    WindowManager.Instance.ForegroundWindowChanged -= handler;
                    hwndTouchSettings = foregroundHwnd;
                    touchpadSettingsWindowIsForeground.Set();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ClassName, nameof(ToggleTouchpadResponse), "Exception in Touchpad settings ForegroundWindowChanged handler!", ex);
                }
            };
            // Subscribing before the launch ensures the foreground change caused by the launch is
            // not missed.
            WindowManager.Instance.ForegroundWindowChanged += handler;
            Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "Opening Touchpad settings window...");
            // The launch result is only logged; a false value still falls through to the wait,
            // which then times out.
            bool success = await Launcher.LaunchUriAsync(new Uri("ms-settings:mousetouchpad"));
            Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), $"...launched?: {success}...");
            // Blocks the calling thread for up to three seconds; the return value is ignored and
            // the handle check below decides the outcome.
            touchpadSettingsWindowIsForeground.WaitOne(TimeSpan.FromSeconds(3));

            if (hwndTouchSettings == IntPtr.Zero)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleTouchpadResponse), "...unable to find Touchpad settings window!");
                return new Tuple<bool, string>(false, SpeechStrings.Touchpad_SettingsWindowNotAvailable);
            }

            Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "...mouse & touchpad window opened");
            IUIAutomationElement root = null;

            try
            {
                root = UIAHelper.Automation.ElementFromHandle(hwndTouchSettings);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleTouchpadResponse), "Exception getting automation element: " + ex.Message);
                return new Tuple<bool, string>(false, SpeechStrings.ErrorResponse);
            }

            if (root == null)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleTouchpadResponse), "Unable to get automation element from handle");
                return new Tuple<bool, string>(false, SpeechStrings.ErrorResponse);
            }

            Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "Process Id for the Touchpad settings Window :" + root.CurrentProcessId);

            // First attempt: if the toggle switch is already in the window's tree, the list-item
            // navigation is skipped.
            IUIAutomationElement touchpadButton = root.FindFirst(TreeScope.TreeScope_Subtree, conditionTouchpadButton);

            if (touchpadButton == null)
            {
                // Otherwise the touchpad entry in the navigation list is found and selected so
                // that the page holding the switch loads.
                IUIAutomationElement touchpadListItem = root.FindFirst(TreeScope.TreeScope_Subtree, conditionTouchpadListItem);

                if (touchpadListItem == null)
                {
                    Logger.Instance.Error(ClassName, nameof(ToggleTouchpadResponse), "Unable to find the touchpad listitem!");
                    return new Tuple<bool, string>(false, SpeechStrings.Touchpad_ButtonNotAvailable);
                }
                else
                {
                    Logger.Instance.Error(ClassName, nameof(ToggleTouchpadResponse), "CurrentName: " + touchpadListItem.CurrentName);
                    var selectionItemPattern = (IUIAutomationSelectionItemPattern)touchpadListItem.GetCurrentPattern((int)UIA_PatternIds.UIA_SelectionItemPatternId);

                    if (selectionItemPattern == null)
                    {
                        Logger.Instance.Error(ClassName, nameof(ToggleTouchpadResponse), "Unable to find touchpad selectionitem pattern!");
                        return new Tuple<bool, string>(false, SpeechStrings.Touchpad_ButtonNotAvailable);
                    }

                    selectionItemPattern.Select();
                    // Short pause after selecting, before polling for the switch.
                    await Task.Delay(100);
                }
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Polls until the switch appears or three seconds pass; when the switch was found on
            // the first attempt, the loop body never runs.
            while (touchpadButton == null && stopwatch.Elapsed.TotalSeconds < 3)
            {
                touchpadButton = root.FindFirst(TreeScope.TreeScope_Subtree, conditionTouchpadButton);
            }

            stopwatch.Stop();

            if (touchpadButton == null)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleTouchpadResponse), "Unable to find the touchpad button!");
                return new Tuple<bool, string>(false, SpeechStrings.Touchpad_ButtonNotAvailable);
            }

            IUIAutomationTogglePattern togglePattern = (IUIAutomationTogglePattern)touchpadButton.GetCurrentPattern((int)UIA_PatternIds.UIA_TogglePatternId);

            if (togglePattern == null)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleTouchpadResponse), "Unable to find touchpad button Toggle pattern!");
                return new Tuple<bool, string>(false, SpeechStrings.Touchpad_ButtonNotAvailable);
            }

            ToggleState toggleState = togglePattern.CurrentToggleState;
            Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "Current Toggle Status: " + toggleState);

            // A request that already matches the state returns handled with an "already" response
            // and leaves the switch alone; any other state, such as Indeterminate, falls through
            // to Toggle.
            if (!requestedState && toggleState == ToggleState.ToggleState_Off)
            {
                Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "Requested off and already off. Do nothing.");
                return new Tuple<bool, string>(true, SpeechStrings.Touchpad_AlreadyDisabled);
            }

            if (requestedState && toggleState == ToggleState.ToggleState_On)
            {
                Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "Requested on and already on. Do nothing.");
                return new Tuple<bool, string>(true, SpeechStrings.Touchpad_AlreadyEnabled);
            }

            Logger.Instance.Info(ClassName, nameof(ToggleTouchpadResponse), "Toggling touchpad mode ");
            // The reply assumes the single toggle reached the requested state; the state is not
            // read back.
            togglePattern.Toggle();

            if (requestedState)
                return new Tuple<bool, string>(true, SpeechStrings.Touchpad_Enabled);

            return new Tuple<bool, string>(true, SpeechStrings.Touchpad_Disabled);
        }

        /// <summary>
        /// Matches by AutomationId only; the condition is created once with the class's static
        /// fields and reused for every search.
        /// </summary>
        private static readonly IUIAutomationCondition conditionTouchpadButton = UIAHelper.Automation.CreatePropertyCondition(
            (int)UIA_PropertyIds.UIA_AutomationIdPropertyId,
            "SystemSettings_Input_Touch_EnableTouchPad_ToggleSwitch");

        /// <summary>
        /// Used only when the switch is not found on the first search, to locate the navigation
        /// entry to select.
        /// </summary>
        private static readonly IUIAutomationCondition conditionTouchpadListItem = UIAHelper.Automation.CreatePropertyCondition(
            (int)UIA_PropertyIds.UIA_AutomationIdPropertyId,
            "SettingsPageDevicesTouchpad");
    }
}
