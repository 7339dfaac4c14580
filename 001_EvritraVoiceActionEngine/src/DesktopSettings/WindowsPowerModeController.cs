/*
 * Drives the Windows power mode slider in the taskbar battery flyout through UI Automation, and
 * tracks the current effective power mode through a native notification callback. A singleton
 * created on first access registers that callback in its constructor, stores each reported mode
 * for GetPowerManagementMode, and unregisters in Dispose. SetPowerManagementMode checks
 * capability, rebuilds the language-dependent search conditions when the OS language changes, and
 * uses IconStreamDecoder to confirm the battery icon is enabled. It then finds the battery button
 * on the taskbar, or opens the overflow pane first and looks there. Each window opening is awaited
 * by a handler on a WindowManager event that signals a ManualResetEvent, and the call finally
 * moves the AC or DC slider to a value derived from the slider's range.
 */
using Evritra.Voice.ActionEngine.UIAutomation;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using System;
using System.Threading;
using Interop.UIAutomationClient;
using UIA = Evritra.Voice.Localization.UIAutomation;
using Resource = System.Resources.ResourceManager;
using Culture = System.Globalization.CultureInfo;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    /// <summary>
    /// Controls the Windows 10 power mode (battery flyout power slider)
    /// </summary>
    public class WindowsPowerModeController : IDisposable
    {
        /// <summary>
        /// Keep reference to native callback so it cannot get GC'd while C++ is still referencing it
        /// </summary>
        readonly Native.EFFECTIVE_POWER_MODE_CALLBACK callbackHandler;

        /// <summary>
        /// Native power mode registration handle
        /// </summary>
        IntPtr registrationHandle = IntPtr.Zero;

        /// <summary>
        /// Current power mode
        /// </summary>
        Native.EFFECTIVE_POWER_MODE CurrentMode { get; set; }

        /// <summary>
        /// Singleton Instance
        /// </summary>
        private static WindowsPowerModeController _instance;

        #region private static fields
        /// <summary>
        /// Matches the battery button by its AutomationId, and the AND at the next line restricts
        /// matches to button elements. These conditions do not depend on the UI language, so they
        /// are built once, when the type is initialized, and reused on every call.
        /// </summary>
        static readonly IUIAutomationCondition batteryButtonAutomationIdCondition = UIAHelper.Automation.CreatePropertyCondition((int)UIAutomationPropertyType.UIA_AutomationIdPropertyId, "{7820AE75-23E3-4229-82C1-E41CB67D5B9C}");
        static readonly IUIAutomationCondition batteryButtonCondition = UIAHelper.Automation.CreateAndCondition(UIAHelper.conditionButton, batteryButtonAutomationIdCondition);
        const string NotifyIconOverflowPaneClassName = "NotifyIconOverflowWindow";

        /// <summary>
        /// Chevron button, matched by AutomationId and button type. It is only searched for when
        /// the battery button is not found directly on the taskbar, and invoking it opens the
        /// notification overflow pane.
        /// </summary>
        static readonly IUIAutomationCondition notificationChevronAutomationIdCondition = UIAHelper.Automation.CreatePropertyCondition((int)UIAutomationPropertyType.UIA_AutomationIdPropertyId, "1502");
        static readonly IUIAutomationCondition notificationChevronButtonCondition = UIAHelper.Automation.CreateAndCondition(UIAHelper.conditionButton, notificationChevronAutomationIdCondition);

        /// <summary>
        /// The AC and DC sliders differ only by AutomationId, and both must also be slider items.
        /// SetPowerManagementMode searches the battery window for both and uses the AC one when it
        /// exists.
        /// </summary>
        static readonly IUIAutomationCondition powerSliderACAutomationIdCondition = UIAHelper.Automation.CreatePropertyCondition((int)UIAutomationPropertyType.UIA_AutomationIdPropertyId, "ACPowerOverlaySlider");
        static readonly IUIAutomationCondition powerSliderACCondition = UIAHelper.Automation.CreateAndCondition(UIAHelper.conditionSliderItem, powerSliderACAutomationIdCondition);
        static readonly IUIAutomationCondition powerSliderDCAutomationIdCondition = UIAHelper.Automation.CreatePropertyCondition((int)UIAutomationPropertyType.UIA_AutomationIdPropertyId, "DCPowerOverlaySlider");
        static readonly IUIAutomationCondition powerSliderDCCondition = UIAHelper.Automation.CreateAndCondition(UIAHelper.conditionSliderItem, powerSliderDCAutomationIdCondition);

        /// <summary>
        /// These match elements by localized names, so they stay null until
        /// InitializeUsingOSLanguage runs through the CurrentCulture setter. SetPowerManagementMode
        /// assigns the culture before it reads any of them.
        /// </summary>
        static IUIAutomationCondition taskbarPaneCondition = null;
        static IUIAutomationCondition overflowPaneCondition = null;
        static IUIAutomationCondition batteryInformationWindowCondition = null;

        /// <summary>
        /// Read when the conditions are built and again inside both window handlers, which compare
        /// window titles against the same localized strings.
        /// </summary>
        static Resource AutomationResource = null;
        static Culture _currentCulture = null;

        #endregion

        #region private fields
        const string ACPowerOverlayAutomationId = "ACPowerOverlaySlider";
        const string DCPowerOverlayAutomationId = "DCPowerOverlaySlider";
        const string BatteryButtonAutomationId = "{7820AE75-23E3-4229-82C1-E41CB67D5B9C}";
        const string ChevronButtonAutomationId = "1502";
        /// <summary>
        /// Each is signaled by its window handler and waited on by SetPowerManagementMode. Each is
        /// Reset just before the Invoke that should open its window, so a signal left over from an
        /// earlier call cannot satisfy a new wait.
        /// </summary>
        readonly ManualResetEvent overflowWindowOpenEvent = new ManualResetEvent(false);
        readonly ManualResetEvent batteryWindowOpenEvent = new ManualResetEvent(false);
        const string className = "WindowsPowerModeController";

        #endregion

        #region public properties

        /// <summary>
        /// Singleton Instance
        /// </summary>
        public static WindowsPowerModeController Instance
        {
            get
            {
                // The instance is created on first access and then reused. Because the constructor
                // registers the native callback, the first read of Instance is also the point
                // where power mode notifications start.
                if (_instance == null)
                {
                    _instance = new WindowsPowerModeController();
                }

                return _instance;
            }
        }

        private static Culture CurrentCulture
        {
            get
            {
                return _currentCulture;
            }
            set
            {
                // Assigning the same culture returns early, so the conditions are rebuilt only
                // when the OS language differs from the previous call. For example, the first call
                // with a culture builds them, and later calls with that same culture skip the
                // rebuild.
                if (value == _currentCulture)
                {
                    return;
                }

                _currentCulture = value;
                WindowsPowerModeController.InitializeUsingOSLanguage();
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsPowerModeController"/> class.
        /// </summary>
        WindowsPowerModeController()
        {
            // Register for power mode notifications
            callbackHandler = PowerModeChanged;
            // Passes the delegate stored in the readonly field rather than a new conversion of the
            // method. The delegate the native side holds therefore stays reachable as long as this
            // instance does. The returned handle is released in Dispose, and on a non-zero error
            // code the failure is only logged and construction continues.
            int err = Native.PowerRegisterForEffectivePowerModeNotificationsWrapper(callbackHandler, IntPtr.Zero, out registrationHandle);
            if(err != 0)
            { // in practice this will only occur on incompatible hardware, since we've already checked for capability.
                Logger.Instance.Error(className, className, string.Format("Error registering for power mode notifications: {0}", err));
            }
        }

        /// <summary>
        /// This creates a language dependent condition collection cache
        /// </summary>
        private static void InitializeUsingOSLanguage()
        {
            // Loads the localized names of the taskbar, the overflow pane and the battery
            // information window for CurrentCulture. Each name becomes a case-insensitive Name
            // condition joined with a pane or window control-type condition.
            AutomationResource = new Resource(typeof(UIA.WindowsPowerModeController));

            var taskbarPanePropertyCondition = UIAHelper.Automation.CreatePropertyConditionEx(
                (int)UIAutomationPropertyType.UIA_NamePropertyId,
                AutomationResource.GetString("WindowsPowerMode_Taskbar", CurrentCulture),
                PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);

            taskbarPaneCondition = UIAHelper.Automation.CreateAndCondition(
                UIAHelper.conditionPane,
                taskbarPanePropertyCondition);

            var overflowPropertyCondition = UIAHelper.Automation.CreatePropertyConditionEx(
                (int)UIAutomationPropertyType.UIA_NamePropertyId, 
                AutomationResource.GetString("WindowsPowerMode_OverflowPane", CurrentCulture), 
                PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);

            var overflowClassNameCondition = UIAHelper.Automation.CreatePropertyConditionEx(
                (int)UIAutomationPropertyType.UIA_ClassNamePropertyId,
                WindowsPowerModeController.NotifyIconOverflowPaneClassName,
                PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);

            // A pane counts as the overflow pane if either its localized name or its class name
            // matches. This lets the search still succeed when the localized name differs from
            // what the resources hold.
            overflowPaneCondition = UIAHelper.Automation.CreateAndCondition(
                UIAHelper.conditionPane,
                UIAHelper.Automation.CreateOrCondition(
                    overflowPropertyCondition,
                    overflowClassNameCondition));

            var batteryInformationPropertyCondition = UIAHelper.Automation.CreatePropertyConditionEx(
                (int)UIAutomationPropertyType.UIA_NamePropertyId,
                AutomationResource.GetString("WindowsPowerMode_BatteryInformation", CurrentCulture),
                PropertyConditionFlags.PropertyConditionFlags_IgnoreCase);

            batteryInformationWindowCondition = UIAHelper.Automation.CreateAndCondition(
                UIAHelper.conditionWindow,
                batteryInformationPropertyCondition);

        }

        /// <summary>
        ///  Checks if power mode is supported on the system
        /// </summary>
        /// <returns>true if power mode is supported, else false</returns>
        public bool GetPowerManagementModeCapability()
        {
            // A positive result from the native check means supported; zero or any negative value
            // is reported as unsupported and logged as a warning.
            if (Native.WindowsPowerModeCapabilityCheck() > 0)
            {
                Logger.Instance.Debug(className, "GetPowerManagementModeCapability", "Power mode is supported");
                return true;
            }
            Logger.Instance.Warn(className, "GetPowerManagementModeCapability", "Power mode is not supported");
            return false;
        }

        /// <summary>
        /// Sets the power mode performance level
        /// </summary>
        /// <param name="requestMode">The mode to set; callers should check capability first.</param>
        /// <returns>True on success false on failure or when unsupported (<see cref="GetPowerManagementModeCapability"/>)</returns>
        public bool SetPowerManagementMode(PerformanceMode requestMode)
        {
            if (GetPowerManagementModeCapability() == false)
            { // callers should check capability first; this just avoids unpredictable behavior.
                return false;
            }
            try
            {
                // Assigning the culture must come first, because the setter is what fills
                // taskbarPaneCondition, overflowPaneCondition and
                // batteryInformationWindowCondition used below.
                CurrentCulture = GetAppLang.GetOSLanguage();

                // decodeIconStreams fills the static list that isBatteryIconEnabled scans, so the
                // two calls must stay in this order. If no entry is recognized as the battery
                // icon, the check returns false and the call stops here.
                IconStreamDecoder.decodeIconStreams();
                if (!IconStreamDecoder.isBatteryIconEnabled())
                { // if this is not enabled, modifying power mode is a bad experience, in that the user must dig through the overflow area to change the setting again
                    Logger.Instance.Error(className, "SetPowerManagementMode", "The Battery icon is not enabled, nothing to do");
                    return false;
                }

                // The taskbar is searched only among the direct children of the desktop root
                // element, not deeper in the tree.
                IUIAutomationElement taskbar = UIAHelper.Automation.GetRootElement().FindFirst(TreeScope.TreeScope_Children, taskbarPaneCondition);
                if (taskbar == null)
                {
                    Logger.Instance.Error(className, "SetPowerManagementMode", "Failed to find the Taskbar, nothing to do");
                    return false;
                }

                IntPtr hwndBatteryWindow = IntPtr.Zero;

                // Local function that captures hwndBatteryWindow so it can hand the window handle
                // back to the enclosing method. It accepts only a window with the
                // Windows.UI.Core.CoreWindow class whose title equals the localized battery
                // information name, ignoring case. It unsubscribes itself before signaling, so
                // later window openings are not examined.
                void OnBatteryWindowOpen(object sender, IntPtr hwnd)
                {
                    WindowWrapper newWindow = WindowManager.Instance.GetWindow(hwnd);
                    if(newWindow != null && 
                        newWindow.WindowClassName != null && 
                        newWindow.WindowText != null &&
                        newWindow.WindowClassName.Equals("Windows.UI.Core.CoreWindow", StringComparison.InvariantCultureIgnoreCase) &&  
                        newWindow.WindowText.Equals(AutomationResource.GetString("WindowsPowerMode_BatteryInformation", CurrentCulture), StringComparison.InvariantCultureIgnoreCase)
                        )
                    {
                        Logger.Instance.Debug(className, "OnBatteryWindowOpen", "Determined battery information window opened. Setting event.");
                        WindowManager.Instance.NewWindowOpened -= OnBatteryWindowOpen;
                        hwndBatteryWindow = hwnd;
                        batteryWindowOpenEvent.Set();
                    }
                    else
                    {
                        Logger.Instance.Debug(className, "OnBatteryWindowOpen", "Determined this is not the battery information window (" + newWindow?.WindowClassName + " - " + newWindow?.WindowText + "). Ignoring.");
                    }
                }

                // The battery button is looked for among the taskbar's descendants first. When it
                // is absent, the icon sits in the overflow area, and the branch below opens that
                // area through the chevron before searching again.
                IUIAutomationElement batteryButton = taskbar.FindFirst(TreeScope.TreeScope_Descendants, batteryButtonCondition);
                if (batteryButton == null)
                {
                    Logger.Instance.Debug(className, "SetPowerManagementMode", "Failed to find the battery button, trying the overflow area...");
                    IUIAutomationElement notificationChevron = taskbar.FindFirst(TreeScope.TreeScope_Descendants, notificationChevronButtonCondition);
                    if (notificationChevron == null)
                    {
                        Logger.Instance.Error(className, "SetPowerManagementMode", "Failed to find the chevron button, nothing to do");
                        return false;
                    }
                    IUIAutomationInvokePattern chevronButtonInvokePattern = (IUIAutomationInvokePattern)notificationChevron.GetCurrentPattern(UIAHelper.UIA_InvokePatternId);
                    if (chevronButtonInvokePattern == null)
                    {
                        Logger.Instance.Error(className, "SetPowerManagementMode", "Failed to find the chevron button invoke pattern, nothing to do");
                        return false;
                    }

                    // The event is reset and the handler subscribed before Invoke. This way a
                    // foreground change that happens as soon as the chevron is pressed is still
                    // seen.
                    overflowWindowOpenEvent.Reset();
                    WindowManager.Instance.ForegroundWindowChanged += OnOverflowWindowOpen;
                    Logger.Instance.Debug(className, "SetPowerManagementMode", "Opening overflow window...");
                    chevronButtonInvokePattern.Invoke();

                    // Waits up to three seconds. On timeout the handler has not removed itself, so
                    // it is removed here before returning false.
                    if (!overflowWindowOpenEvent.WaitOne(TimeSpan.FromSeconds(3)))
                    {
                        Logger.Instance.Error(className, "SetPowerManagementMode", "Timeout waiting for overflow window to open, nothing to do");
                        WindowManager.Instance.ForegroundWindowChanged -= OnOverflowWindowOpen;
                        return false;
                    }

                    // On success the handler has already unsubscribed itself, and it is removed
                    // again here so that no overflow handler stays attached.
                    WindowManager.Instance.ForegroundWindowChanged -= OnOverflowWindowOpen;
                    
                    // find battery button: Effective immediately there is an automation object for the shell/overflow window!
                    IUIAutomationElement overflowPane = UIAHelper.Automation.GetRootElement().FindFirst(TreeScope.TreeScope_Children, overflowPaneCondition);
                    if (overflowPane == null)
                    {
                        Logger.Instance.Error(className, "SetPowerManagementMode", "Failed to find the notification overflow pane, nothing to do");
                        return false;
                    }

                    batteryButton = overflowPane.FindFirst(TreeScope.TreeScope_Descendants, batteryButtonCondition);
                    if (batteryButton == null)
                    {
                        Logger.Instance.Error(className, "SetPowerManagementMode", "Failed to find battery button in the overflow pane, giving up...");
                        return false;
                    }
                }
                IUIAutomationInvokePattern batteryButtonInvokePattern = (IUIAutomationInvokePattern)batteryButton.GetCurrentPattern(UIAHelper.UIA_InvokePatternId);
                if (batteryButtonInvokePattern == null)
                {
                    Logger.Instance.Error(className, "SetPowerManagementMode", "Failed to find the battery button invoke pattern, nothing to do");
                    return false;
                }

                // Uses the same order as for the overflow window: reset, subscribe, then invoke,
                // so that a window opening right after the click is caught.
                batteryWindowOpenEvent.Reset();
                WindowManager.Instance.NewWindowOpened += OnBatteryWindowOpen;
                Logger.Instance.Debug(className, "SetPowerManagementMode", "Opening battery information window...");
                batteryButtonInvokePattern.Invoke(); 

                // If the first three-second wait fails, the button is invoked once more. If the
                // first wait succeeded, the manual-reset event stays set, so the next wait returns
                // at once. In total the method waits at most about six seconds.
                if (!batteryWindowOpenEvent.WaitOne(TimeSpan.FromSeconds(3)))
                {
                    Logger.Instance.Debug(className, "SetPowerManagementMode", "Timeout waiting for battery window to open. Retrying...");
                    batteryWindowOpenEvent.Reset();
                    batteryButtonInvokePattern.Invoke();
                }

                if (!batteryWindowOpenEvent.WaitOne(TimeSpan.FromSeconds(3)))
                {
                    Logger.Instance.Error(className, "SetPowerManagementMode", "Timeout waiting for battery window to open (again).");
                    WindowManager.Instance.NewWindowOpened -= OnBatteryWindowOpen;
                    return false;
                }

                WindowManager.Instance.NewWindowOpened -= OnBatteryWindowOpen;
                // The handler sets this handle before it signals, so a zero here means the event
                // was signaled without the handle being captured.
                if (hwndBatteryWindow == IntPtr.Zero)
                {
                    Logger.Instance.Error(className, "SetPowerManagementMode", "...unable to find battery information window!");
                    return false;
                }

                // find power slider
                IUIAutomationElement batteryWindow = null;
                try
                {
                    // Converts the captured handle into an automation element. Any exception from
                    // this call is logged and reported as failure, not passed on to the caller.
                    batteryWindow = UIAHelper.Automation.ElementFromHandle(hwndBatteryWindow); // the batteryWindow should be found immediately
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(className, "SetPowerManagementMode", "Exception getting automation element: " + e.Message);
                    return false;
                }

                if (batteryWindow == null)
                {
                    Logger.Instance.Error(className, "SetPowerManagementMode", "Unable to get automation element from handle");
                    return false;
                }

                // ACPower takes priority, if active
                IUIAutomationElement powerSliderAC = batteryWindow.FindFirst(TreeScope.TreeScope_Descendants, powerSliderACCondition);
                IUIAutomationElement powerSliderDC = batteryWindow.FindFirst(TreeScope.TreeScope_Descendants, powerSliderDCCondition);
                // Both sliders are searched before either is used. Every path through the AC
                // branch returns, so the DC branch is reached only when no AC slider exists.
                if (powerSliderAC != null)
                {
                    IUIAutomationRangeValuePattern rangeValuePattern = (IUIAutomationRangeValuePattern)powerSliderAC.GetCurrentPattern(UIAHelper.UIA_RangeValuePatternId);
                    if (rangeValuePattern == null)
                    {
                        Logger.Instance.Error(className, "SetPowerManagementMode", "Failed to get the range value pattern, nothing to do");
                        return false;
                    }
                    double max = rangeValuePattern.CurrentMaximum;
                    double min = rangeValuePattern.CurrentMinimum;
                    // The middle value is half of the range's span, not min plus half, and when
                    // that half leaves 50 after mod 100, 50 is added. For example, min 0 and max
                    // 200 give half 100, and 100 % 100 is 0, so the result is 100. Min 0 and max
                    // 100 give half 50, and 50 % 100 is 50, so the result becomes 100.
                    double intervalOffset = ((max - min) / 2) % 100 != 50 ? ((max - min) / 2) : ((max - min) / 2 + 50);
                    switch (requestMode)
                    {
                        case PerformanceMode.BatterySaver:
                            Logger.Instance.Info(className, "SetPowerManagementMode", "Requested battery saver. Mode is not valid for AC... Going with BetterBattery.");
                        // goto case makes BatterySaver on AC behave exactly like BetterBattery, so
                        // the slider is set to its minimum.
                        goto case PerformanceMode.BetterBattery;
                        case PerformanceMode.BetterBattery:
                            Logger.Instance.Info(className, "SetPowerManagementMode", string.Format("Setting to better battery mode ({0})", min));
                            rangeValuePattern.SetValue(min);
                            return true;
                        case PerformanceMode.BetterPerformance:
                            Logger.Instance.Info(className, "SetPowerManagementMode", string.Format("Setting to better performance ({0})", intervalOffset));
                            rangeValuePattern.SetValue(intervalOffset);
                            return true;
                        case PerformanceMode.BestPerformance:
                            Logger.Instance.Info(className, "SetPowerManagementMode", string.Format("Setting to best performance ({0})", max));
                            rangeValuePattern.SetValue(max);
                            return true;
                        default:
                            Logger.Instance.Error(className, "SetPowerManagementMode", string.Format("Unexpected mode requested: {0}", requestMode));
                            return false;
                    }
                }

                // DCPower takes priority if ACPower does not exist for the system and is Not Connected
                if (powerSliderDC != null)
                {
                    IUIAutomationRangeValuePattern rangeValuePattern = (IUIAutomationRangeValuePattern)powerSliderDC.GetCurrentPattern(UIAHelper.UIA_RangeValuePatternId);
                    if (rangeValuePattern == null)
                    {
                        Logger.Instance.Error(className, "SetPowerManagementMode", "Failed to get the range value pattern, nothing to do");
                        return false;
                    }
                    double max = rangeValuePattern.CurrentMaximum;
                    double min = rangeValuePattern.CurrentMinimum;
                    // Uses the same formula as the AC branch. Here BatterySaver sets the minimum,
                    // while BetterBattery subtracts 100 from the offset.
                    double intervalOffset = ((max - min) / 2) % 100 != 50 ? ((max - min) / 2) : ((max - min) / 2 + 50);
                    switch (requestMode)
                    {
                        case PerformanceMode.BatterySaver:
                            Logger.Instance.Info(className, "SetPowerManagementMode", string.Format("Setting to battery saver ({0})", min));
                            rangeValuePattern.SetValue(min);
                            return true;
                        case PerformanceMode.BetterBattery:
                            Logger.Instance.Info(className, "SetPowerManagementMode", string.Format("Setting to better battery mode ({0})", (intervalOffset - 100)));
                            // Worked example: with min 0 and max 200 the offset is 100, so
                            // BetterBattery sets 0 here.
                            rangeValuePattern.SetValue(intervalOffset - 100);
                            return true;
                        case PerformanceMode.BetterPerformance:
                            Logger.Instance.Info(className, "SetPowerManagementMode", string.Format("Setting to better performance ({0})", intervalOffset));
                            rangeValuePattern.SetValue(intervalOffset);
                            return true;
                        case PerformanceMode.BestPerformance:
                            Logger.Instance.Info(className, "SetPowerManagementMode", string.Format("Setting to best performance ({0})", max));
                            rangeValuePattern.SetValue(max);
                            return true;
                        default:
                            Logger.Instance.Error(className, "SetPowerManagementMode", string.Format("Unexpected mode requested: {0}", requestMode));
                            return false;
                    }
                }
                else
                {
                    // Reached only when neither slider was found in the battery window.
                    Logger.Instance.Error(className, "SetPowerManagementMode", "Failed to find a slider, nothing to do");
                    return false;
                }
            }
            catch (NullReferenceException e)
            {
                // Only NullReferenceException is caught here, so any other exception from the
                // automation calls reaches the caller. The one exception is ElementFromHandle,
                // which has its own catch above.
                Logger.Instance.Error(className, "SetPowerManagementMode", "Exception: " + e.Message + ", UIAutomation likely failed to find an element");
                return false;
            }
        }

        /// <summary>
        /// Gets the current power mode performance level
        /// </summary>
        /// <returns>Performance mode or null if <see cref="GetPowerManagementModeCapability"/> reports false.</returns>
        public PerformanceMode? GetPowerManagementMode()
        {
            if (GetPowerManagementModeCapability() == false)
            { // callers should check capability first; this just avoids unpredictable behavior.
                return null;
            }
            // CurrentMode holds whatever the native callback last reported. Both high performance
            // and balanced map to BetterPerformance, while Invalid and any unlisted value give
            // null.
            switch (CurrentMode)
            {
                case Native.EFFECTIVE_POWER_MODE.EffectivePowerModeMaxPerformance:
                    return PerformanceMode.BestPerformance;
                case Native.EFFECTIVE_POWER_MODE.EffectivePowerModeHighPerformance:
                case Native.EFFECTIVE_POWER_MODE.EffectivePowerModeBalanced:
                    return PerformanceMode.BetterPerformance;
                case Native.EFFECTIVE_POWER_MODE.EffectivePowerModeBetterBattery:
                    return PerformanceMode.BetterBattery;
                case Native.EFFECTIVE_POWER_MODE.EffectivePowerModeBatterySaver:
                    return PerformanceMode.BatterySaver;
                case Native.EFFECTIVE_POWER_MODE.EffectivePowerModeInvalid:
                default:
                    return null;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // The handle is zeroed after unregistering, so calling Dispose again does nothing.
            if (registrationHandle != IntPtr.Zero)
            {
                Native.PowerUnregisterFromEffectivePowerModeNotificationsWrapper(registrationHandle);
                registrationHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Push change notifications here
        /// </summary>
        /// <param name="mode">New mode</param>
        /// <param name="Context">Unknown</param>
        void PowerModeChanged(Native.EFFECTIVE_POWER_MODE mode, System.IntPtr Context)
        {
            // Runs when the native side invokes the callback; this is the only place CurrentMode
            // is written.
            CurrentMode = mode;
        }

        private void OnOverflowWindowOpen(object sender, IntPtr hwnd)
        {
            // Pauses 20 ms before reading the window. A missing window, class name or title
            // becomes an empty string, so the comparisons below cannot throw on null.
            System.Threading.Thread.Sleep(20);
            WindowWrapper newWindow = WindowManager.Instance.GetWindow(hwnd);
            var classname = newWindow?.WindowClassName ?? string.Empty;
            var windowtext = newWindow?.WindowText ?? string.Empty;
            // Accepts the window if either its title matches the localized overflow pane name or
            // its class matches the overflow class name, both ignoring case.
            if (windowtext.Equals(AutomationResource.GetString("WindowsPowerMode_OverflowPane", CurrentCulture), StringComparison.InvariantCultureIgnoreCase) || 
                classname.Equals(WindowsPowerModeController.NotifyIconOverflowPaneClassName, StringComparison.InvariantCultureIgnoreCase)) 
            {
                Logger.Instance.Debug(className, "OnOverflowWindowOpen", "Determined overflow information window opened. Setting event.");
                WindowManager.Instance.ForegroundWindowChanged -= OnOverflowWindowOpen;
                overflowWindowOpenEvent.Set();
                return;
            }

            Logger.Instance.Debug(className, "OnOverflowWindowOpen", "Determined this is not the overflow information window (ClassName=" + classname + ", WindowText=" + windowtext +"). Ignoring.");
        }

        /// <summary>
        /// Performance levels of the Windows power mode slider
        /// </summary>
        public enum PerformanceMode
        {
            /// <summary>
            /// Minimum battery draw scenario  
            /// </summary>
            BatterySaver = 0,
            /// <summary>
            /// Lower than <see cref="BetterPerformance"/>; still designed to extend battery life where possible, at the expense of performance
            /// </summary>
            BetterBattery,
            /// <summary>
            /// Balanced
            /// </summary>
            BetterPerformance,
            /// <summary>
            /// Maximize performance, at the expense of battery life
            /// </summary>
            BestPerformance
        }
    }

}
