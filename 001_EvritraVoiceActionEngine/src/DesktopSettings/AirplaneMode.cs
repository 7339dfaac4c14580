/*
 * Turns airplane mode on or off by driving the Windows quick-settings UI. ToggleAirplaneResponse
 * first refreshes the localized title of the network connections window. It then subscribes a
 * foreground-window handler, launches the ms-availablenetworks: URI and waits up to three seconds
 * for a window with that title to come to the front. From that window's UI Automation element it
 * polls for the airplane-mode button by its language-independent automation id, reads its toggle
 * state, and invokes the button only when the state differs from the request. Every exit returns a
 * result code paired with the speech string to say to the user.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Interop.UIAutomationClient;
using Evritra.Voice.ActionEngine.UIAutomation;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Localization.UIAutomation;
using Skills = Evritra.Voice.Localization.Skills;
using UTaskbar = Evritra.Voice.Localization.UIAutomation.Taskbar;
using Windows.System;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public static class AirplaneMode
    {
        /// <summary>
        /// Used only as the source tag passed to every log call in this class.
        /// </summary>
        static readonly string ClassName = "AirplaneMode";

        // Controls from the network connections window
        private const string AirplaneModeAutomationId = "Microsoft.QuickAction.AirplaneMode"; // Same reguardless of current language
        /// <summary>
        /// Localized window title that the foreground handler compares against. It stays null until
        /// a non-null culture assignment fills it through InitializeUsingOSLanguage.
        /// </summary>
        private static string NetworkConnectionsName;
        /// <summary>
        /// Built once when the class is first used, so every call searches with the same condition
        /// instead of creating a new one.
        /// </summary>
        private static readonly IUIAutomationCondition conditionAirplaneButton = UIAHelper.Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_AutomationIdPropertyId, AirplaneModeAutomationId);

        private static CultureInfo _currentCulture = null;
        private static CultureInfo CurrentCulture
        {
            get => _currentCulture;
            // The comparison is by reference, since CultureInfo does not overload ==, so the title
            // is reloaded only when a different instance is assigned. A non-null first assignment
            // always loads it because the field starts null.
            set
            {
                if (value == _currentCulture)
                    return;
                _currentCulture = value;
                InitializeUsingOSLanguage();
            }
        }

        private static void InitializeUsingOSLanguage()
        {
            NetworkConnectionsName = UTaskbar.ResourceManager.GetString("NetworkConnections", CurrentCulture);
        }

        /// <summary>
        /// Returns (result, speech text). Success covers both an actual toggle and a request that
        /// already matches the current state. Each failure path returns Error with a message chosen
        /// by the step where it stopped.
        /// </summary>
        public static async Task<Tuple<ProcessResult, string>> ToggleAirplaneResponse(bool requestedState)
        {
            Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), "Airplane Mode Entry");

            // Must run before the handler is subscribed, so NetworkConnectionsName holds the title
            // for the current OS language when foreground changes are compared.
            CurrentCulture = GetAppLang.GetOSLanguage();

            IntPtr hwndNetworkConnections = IntPtr.Zero;
            ManualResetEvent networkWindowIsForeground = new ManualResetEvent(false);
            // A local function, so it can write hwndNetworkConnections and signal the event
            // captured from this call. It ignores every foreground change whose window title does
            // not match, case-insensitively. On the first match it unsubscribes itself, stores the
            // handle and releases the wait.
            void ForegroundWindowChangedHandler(object sender, IntPtr foregroundHwnd)
            {
                Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), $"Airplane mode ForegroundWindowChanged handler, foregroundHwnd={foregroundHwnd}.");
                try
                {
                    var w = WindowManager.Instance.GetWindow(foregroundHwnd);
                    string windowText = w?.WindowText ?? string.Empty;

                    if (w == null || !windowText.Equals(NetworkConnectionsName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), $"Airplane mode ForegroundWindowChanged handler: not the desired window, continuing to wait...");
                        Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), $"w.WindowClassName={w?.WindowClassName}, w.WindowText={w?.WindowText}.");
                        return;
                    }

                    WindowManager.Instance.ForegroundWindowChanged -= ForegroundWindowChangedHandler;
                    hwndNetworkConnections = foregroundHwnd;
                    networkWindowIsForeground.Set();
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(ClassName, nameof(ToggleAirplaneResponse), "Exception in Airplane mode ForegroundWindowChanged handler!", e);
                }
            }
            // Subscribed before the launch so that a window coming to the front right after launch
            // is not missed.
            WindowManager.Instance.ForegroundWindowChanged += ForegroundWindowChangedHandler;

            Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), "Opening network connections window...");
            bool launchSuccess = await Launcher.LaunchUriAsync(new Uri("ms-availablenetworks:", UriKind.Absolute));
            Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), $"...launched?: {launchSuccess}...");

            // Waits at most three seconds. A timeout is not reported here; it shows up below as
            // hwndNetworkConnections still being zero.
            networkWindowIsForeground.WaitOne(TimeSpan.FromSeconds(3));
            // Unsubscribes again for the timeout case, where the handler never matched and so
            // never removed itself.
            WindowManager.Instance.ForegroundWindowChanged -= ForegroundWindowChangedHandler;
            
            if (hwndNetworkConnections == IntPtr.Zero)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleAirplaneResponse), "...unable to find network connections window!");
                return new Tuple<ProcessResult, string>(ProcessResult.Error, Skills.SpeechStrings.AirplaneMode_NetworkWindowNotAvailable);
            }

            Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), "...network connections window opened");
            IUIAutomationElement ui_el = null;
            try
            {
                ui_el = UIAHelper.Automation.ElementFromHandle(hwndNetworkConnections);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleAirplaneResponse), "Exception getting automation element: " + e.Message);
                return new Tuple<ProcessResult, string>(ProcessResult.Error, SpeechStrings.ErrorResponse);
            }
            if (ui_el == null)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleAirplaneResponse), "Unable to get automation element from handle");
                return new Tuple<ProcessResult, string>(ProcessResult.Error, SpeechStrings.ErrorResponse);
            }
            Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), "Process Id for the Network Connections Window :" + ui_el.CurrentProcessId.ToString());

            IUIAutomationElement el = null;

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // Polls without delay for up to three seconds of elapsed time, because the button may
            // not yet be in the tree when the window first appears. Elapsed time is checked before
            // each attempt, so at least one search runs. Only direct children of the window are
            // searched, and the loop ends on the first non-null result.
            while(el == null && stopWatch.Elapsed.TotalSeconds < 3)
            {
                el = ui_el.FindFirst(TreeScope.TreeScope_Children, conditionAirplaneButton);
            }
            stopWatch.Stop();

            if (el == null)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleAirplaneResponse), "Unable to find the airplane mode button!");
                return new Tuple<ProcessResult, string>(ProcessResult.Error, Skills.SpeechStrings.AirplaneMode_ButtonNotAvailable);
            }

            // The Toggle pattern is used only to read the state; the change itself goes through
            // the Invoke pattern below.
            var tglPatt = (IUIAutomationTogglePattern)el.GetCurrentPattern(UIA_PatternIds.UIA_TogglePatternId);
            if (tglPatt == null)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleAirplaneResponse), "Unable to find airplane button Toggle pattern!");
                return new Tuple<ProcessResult, string>(ProcessResult.Error, Skills.SpeechStrings.AirplaneMode_ButtonNotAvailable);
            }

            ToggleState state = tglPatt.CurrentToggleState;
            Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), $"Current Toggle Status: {state}");

            // When the button already matches the request, nothing is clicked. An indeterminate
            // state matches neither check and falls through to the invoke.
            if (requestedState == false && state == ToggleState.ToggleState_Off)
            {
                Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), $"Requested off and already off. Do nothing.");
                return new Tuple<ProcessResult, string>(ProcessResult.Success, Skills.SpeechStrings.AirplaneMode_AlreadyDisabled);
            }

            if (requestedState == true && state == ToggleState.ToggleState_On)
            {
                Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), $"Requested on and already on. Do nothing.");
                return new Tuple<ProcessResult, string>(ProcessResult.Success, Skills.SpeechStrings.AirplaneMode_AlreadyEnabled);
            }

            Logger.Instance.Info(ClassName, nameof(ToggleAirplaneResponse), $"Toggling airplane mode ");
            
            var invPatt = (IUIAutomationInvokePattern)el.GetCurrentPattern(UIA_PatternIds.UIA_InvokePatternId);
            if (invPatt == null)
            {
                Logger.Instance.Error(ClassName, nameof(ToggleAirplaneResponse), "Unable to find airplane button Invoke pattern!");
                return new Tuple<ProcessResult, string>(ProcessResult.Error, SpeechStrings.ErrorResponse);
            }
            invPatt.Invoke();
            // The message follows requestedState. The toggle state is not read again after Invoke,
            // so Success here means the click was sent.
            return new Tuple<ProcessResult, string>(ProcessResult.Success, 
                (requestedState == true) 
                    ? Skills.SpeechStrings.AirplaneMode_Enabled 
                    : Skills.SpeechStrings.AirplaneMode_Disabled);
        }
    }
}
