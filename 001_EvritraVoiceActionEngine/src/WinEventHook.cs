/*
 * Wraps the User32 SetWinEventHook and UnhookWinEvent calls so that a managed delegate receives
 * WinEvents in a given event range. The constructor stores the range and the handler, keeps the
 * delegate alive through a GCHandle, and calls Start. SetHook and Unhook are the overrides that
 * register and remove the native hook, and Unhook passes the inherited hookHandle. EventConstants
 * and SetHookFlags hold the numeric event IDs and flags. FindConstantName maps a value back to a
 * constant's name for display.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Evritra.Voice.ActionEngine
{
    public class WinEventHook : Hook
    {
        /// <summary>
        /// Mirrors the native WinEventProc callback signature. The instance passed to
        /// SetWinEventHook must stay reachable for as long as the hook is registered.
        /// </summary>
        public delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType,
            IntPtr hWnd, int idObject, int idChild,
            uint dwEventThread, uint dwmsEventTime);

        /// <summary>
        /// Uses reflection over the public static fields of containingType whose type is exactly T,
        /// which includes const fields. It returns the name of the first field whose value equals
        /// value, using the default equality comparer. Because reflection does not guarantee field
        /// order, a value shared by several constants can come back under any of their names.
        /// </summary>
        public static string FindConstantName<T>(Type containingType, T value)
        {
            var comparer = System.Collections.Generic.EqualityComparer<T>.Default;
            foreach (System.Reflection.FieldInfo fi in containingType.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (fi.FieldType == typeof(T))
                {
                    T fieldValue = (T)fi.GetValue(null);
                    if (comparer.Equals(value, fieldValue))
                    {
                        // Found constant value.
                        return fi.Name;
                    }
                }
            }

            // Fallback when no constant matches. For a uint of 0x4E05, the result is "19973
            // (0x4E05)".
            return string.Format("{0} (0x{1:X})", value, value);
        }

        // Winuser.h
        public static class EventConstants
        {
            /// <summary>
            /// The values are listed in ascending groups: system events, console events, UIA
            /// ranges, object events and AIA ranges. Each group has START/END bounds that can be
            /// passed as eventMin and eventMax.
            /// </summary>
            public const uint EVENT_SYSTEM_SOUND = 0x0001;
            public const uint EVENT_SYSTEM_ALERT = 0x0002;
            public const uint EVENT_SYSTEM_FOREGROUND = 0x0003;
            public const uint EVENT_SYSTEM_MENUSTART = 0x0004;
            public const uint EVENT_SYSTEM_MENUEND = 0x0005;
            public const uint EVENT_SYSTEM_MENUPOPUPSTART = 0x0006;
            public const uint EVENT_SYSTEM_MENUPOPUPEND = 0x0007;
            public const uint EVENT_SYSTEM_CAPTURESTART = 0x0008;
            public const uint EVENT_SYSTEM_CAPTUREEND = 0x0009;
            public const uint EVENT_SYSTEM_MOVESIZESTART = 0x000A;
            public const uint EVENT_SYSTEM_MOVESIZEEND = 0x000B;
            public const uint EVENT_SYSTEM_CONTEXTHELPSTART = 0x000C;
            public const uint EVENT_SYSTEM_CONTEXTHELPEND = 0x000D;
            public const uint EVENT_SYSTEM_DRAGDROPSTART = 0x000E;
            public const uint EVENT_SYSTEM_DRAGDROPEND = 0x000F;
            public const uint EVENT_SYSTEM_DIALOGSTART = 0x0010;
            public const uint EVENT_SYSTEM_DIALOGEND = 0x0011;
            public const uint EVENT_SYSTEM_SCROLLINGSTART = 0x0012;
            public const uint EVENT_SYSTEM_SCROLLINGEND = 0x0013;
            public const uint EVENT_SYSTEM_SWITCHSTART = 0x0014;
            public const uint EVENT_SYSTEM_SWITCHEND = 0x0015;
            public const uint EVENT_SYSTEM_MINIMIZESTART = 0x0016;
            public const uint EVENT_SYSTEM_MINIMIZEEND = 0x0017;
            public const uint EVENT_SYSTEM_DESKTOPSWITCH = 0x0020;
            public const uint EVENT_SYSTEM_SWITCHER_APPGRABBED = 0x0024;
            public const uint EVENT_SYSTEM_SWITCHER_APPOVERTARGET = 0x0025;
            public const uint EVENT_SYSTEM_SWITCHER_APPDROPPED = 0x0026;
            public const uint EVENT_SYSTEM_SWITCHER_CANCELLED = 0x0027;
            public const uint EVENT_SYSTEM_IME_KEY_NOTIFICATION = 0x0029;
            /// <summary>
            /// This shares 0x0001 with EVENT_SYSTEM_SOUND and EVENT_MIN, so FindConstantName may
            /// report any of those three names for that value.
            /// </summary>
            public const uint EVENT_SYSTEM_START = 0x0001;
            public const uint EVENT_SYSTEM_END = 0x00FF;
            public const uint EVENT_OEM_DEFINED_START = 0x0101;
            public const uint EVENT_OEM_DEFINED_END = 0x01FF;

            public const uint EVENT_CONSOLE_CARET = 0x4001;
            public const uint EVENT_CONSOLE_UPDATE_REGION = 0x4002;
            public const uint EVENT_CONSOLE_UPDATE_SIMPLE = 0x4003;
            public const uint EVENT_CONSOLE_UPDATE_SCROLL = 0x4004;
            public const uint EVENT_CONSOLE_LAYOUT = 0x4005;
            public const uint EVENT_CONSOLE_START_APPLICATION = 0x4006;
            public const uint EVENT_CONSOLE_END_APPLICATION = 0x4007;
            public const uint EVENT_CONSOLE_END = 0x40FF;

            public const uint EVENT_UIA_EVENTID_START = 0x4E00;
            public const uint EVENT_UIA_EVENTID_END = 0x4EFF;
            public const uint EVENT_UIA_PROPID_START = 0x7500;
            public const uint EVENT_UIA_PROPID_END = 0x75FF;

            public const uint EVENT_OBJECT_CREATE = 0x8000;
            public const uint EVENT_OBJECT_DESTROY = 0x8001;
            public const uint EVENT_OBJECT_SHOW = 0x8002;
            public const uint EVENT_OBJECT_HIDE = 0x8003;
            public const uint EVENT_OBJECT_REORDER = 0x8004;
            public const uint EVENT_OBJECT_FOCUS = 0x8005;
            public const uint EVENT_OBJECT_SELECTION = 0x8006;
            public const uint EVENT_OBJECT_SELECTIONADD = 0x8007;
            public const uint EVENT_OBJECT_SELECTIONREMOVE = 0x8008;
            public const uint EVENT_OBJECT_SELECTIONWITHIN = 0x8009;
            public const uint EVENT_OBJECT_STATECHANGE = 0x800A;
            public const uint EVENT_OBJECT_LOCATIONCHANGE = 0x800B;
            public const uint EVENT_OBJECT_NAMECHANGE = 0x800C;
            public const uint EVENT_OBJECT_DESCRIPTIONCHANGE = 0x800D;
            public const uint EVENT_OBJECT_VALUECHANGE = 0x800E;
            public const uint EVENT_OBJECT_PARENTCHANGE = 0x800F;
            public const uint EVENT_OBJECT_HELPCHANGE = 0x8010;
            public const uint EVENT_OBJECT_DEFACTIONCHANGE = 0x8011;
            public const uint EVENT_OBJECT_ACCELERATORCHANGE = 0x8012;
            public const uint EVENT_OBJECT_INVOKED = 0x8013;
            public const uint EVENT_OBJECT_TEXTSELECTIONCHANGED = 0x8014;
            public const uint EVENT_OBJECT_CONTENTSCROLLED = 0x8015;
            public const uint EVENT_SYSTEM_ARRANGMENTPREVIEW = 0x8016;
            public const uint EVENT_OBJECT_END = 0x80FF;

            public const uint EVENT_AIA_START = 0xA000;
            public const uint EVENT_AIA_END = 0xAFFF;

            /// <summary>
            /// The full range across all groups. Passing these two values to the range constructor
            /// subscribes to every event.
            /// </summary>
            public const uint EVENT_MIN = 0x00000001;
            public const uint EVENT_MAX = 0x7FFFFFFF;
        }

        /// <summary>
        /// The values are bit flags combined with OR. WINEVENT_OUTOFCONTEXT is 0, so it only means
        /// that INCONTEXT is not set.
        /// </summary>
        public static class SetHookFlags
        {
            public const uint WINEVENT_OUTOFCONTEXT = 0;
            public const uint WINEVENT_INCONTEXT = 4;
            public const uint WINEVENT_SKIPOWNTHREAD = 1;
            public const uint WINEVENT_SKIPOWNPROCESS = 2;
        }

        /// <summary>
        /// The delegate handed to native code. It is kept in a field, as well as in the GCHandle,
        /// so it is not collected while the hook is active.
        /// </summary>
        private readonly WinEventDelegate m_procDelegate;
        private readonly uint m_eventMin;
        private readonly uint m_eventMax;
        private readonly bool m_ignoreOwnProcess;

        /// <summary>
        /// A normal-type GCHandle keeps the delegate reachable from the GC until Free is called. It
        /// is freed in both Dispose and the finalizer.
        /// </summary>
        private GCHandle m_procDelegatePin;

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll")]
        private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc,
            WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);
        
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("User32.dll")]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        /// <summary>
        /// The handle is allocated before Start, so the delegate is already held when the native
        /// hook receives its callback pointer.
        /// </summary>
        public WinEventHook(WinEventDelegate handler, uint eventMin, uint eventMax, bool ignoreOwnProcess)
        {
            m_procDelegate = handler;
            m_eventMin = eventMin;
            m_eventMax = eventMax;
            m_ignoreOwnProcess = ignoreOwnProcess;
            m_procDelegatePin = GCHandle.Alloc(m_procDelegate); // Pin the callback delegate.

            Start();
        }

        /// <summary>
        /// Subscribes to a single event by using the same ID as both the minimum and the maximum.
        /// </summary>
        public WinEventHook(WinEventDelegate handler, uint eventId, bool ignoreOwnProcess)
            : this(handler, eventId, eventId, ignoreOwnProcess)
        {
        }

        /// <summary>
        /// The IsAllocated check keeps the finalizer from freeing the handle a second time after
        /// Dispose has already freed it.
        /// </summary>
        ~WinEventHook()
        {
            if (m_procDelegatePin.IsAllocated)
            {
                m_procDelegatePin.Free();
            }
        }

        /// <summary>
        /// Frees the delegate handle, then defers to the base class for the rest of the cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (m_procDelegatePin.IsAllocated)
            {
                m_procDelegatePin.Free();
            }
            base.Dispose();
        }

        /// <summary>
        /// With ignoreOwnProcess set, the flags become 0 | 2 = 2, which filters out events raised
        /// by this process.
        /// </summary>
        protected override IntPtr SetHook()
        {
            uint setHookFlags = SetHookFlags.WINEVENT_OUTOFCONTEXT;

            if (m_ignoreOwnProcess)
            {
                setHookFlags |= SetHookFlags.WINEVENT_SKIPOWNPROCESS;
            }

            // A null module handle goes with out-of-context delivery. A process ID and thread ID
            // of 0 ask for events from every process and thread on the desktop.
            return SetWinEventHook(m_eventMin, m_eventMax, IntPtr.Zero, m_procDelegate, 0, 0, setHookFlags);
        }

        /// <summary>
        /// The return value of UnhookWinEvent is not checked.
        /// </summary>
        protected override void Unhook()
        {
            UnhookWinEvent(hookHandle);
        }
    }
}
