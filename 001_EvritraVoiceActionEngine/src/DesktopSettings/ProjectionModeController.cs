/*
 * Reads and switches the Windows display topology (computer only, duplicate, extend, second screen
 * only) through the display-configuration wrappers imported from ConnectConfigureDisplaysWrapper.
 * GetCurrentProjectionMode sizes the path and mode buffers, queries the current database and maps
 * the returned topology id onto ProjectionMode. GetNextProjectionMode builds on that reading to
 * step through a fixed cycle, and TrySetProjectionModeTo applies one topology flag with Apply.
 * Every member is static and the class keeps no state between calls, so the display system itself
 * is the only shared state.
 */
using Evritra.Voice.Common;

using static Evritra.Voice.ActionEngine.DesktopSettings.ConnectConfigureDisplaysWrapper;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public class ProjectionModeController
    {
        private static readonly string ClassName = nameof(ProjectionModeController);

        /// <summary>
        /// Each primary mode is a single bit (1, 2, 4, 8), and the aliases share those values, so
        /// PCScreenOnly is the same value as OnlyComputer and a switch case on one also matches the
        /// other.
        /// </summary>
        public enum ProjectionMode : uint
        {
            OnlyComputer =  1,
            Mirror =        2,
            Extend =        4,
            OnlyProjector = 8,
            PCScreenOnly = OnlyComputer,
            Duplicate = Mirror,
            SecondScreenOnly = OnlyProjector
        }

        private static void SetCloneDisplays()
        {
            // No paths or modes are passed; with only a topology flag plus Apply, Windows takes
            // the matching configuration from its own database, and the same pattern is used by
            // the other three setters.
            SetDisplayConfig(0, System.IntPtr.Zero, 0, System.IntPtr.Zero, SdcFlags.TopologyClone | SdcFlags.Apply);
        }

        private static void SetExtendDisplays()
        {
            SetDisplayConfig(0, System.IntPtr.Zero, 0, System.IntPtr.Zero, SdcFlags.TopologyExtend | SdcFlags.Apply);
        }

        private static void SetExternalDisplay()
        {
            SetDisplayConfig(0, System.IntPtr.Zero, 0, System.IntPtr.Zero, SdcFlags.TopologyExternal | SdcFlags.Apply);
        }

        private static void SetInternalDisplay()
        {
            SetDisplayConfig(0, System.IntPtr.Zero, 0, System.IntPtr.Zero, SdcFlags.TopologyInternal | SdcFlags.Apply);
        }

        public static ProjectionMode GetCurrentProjectionMode()
        {
            uint pathCount;
            uint modeCount;
            // The buffer sizes come first so that the arrays given to QueryDisplayConfig are large
            // enough for the current paths and modes.
            GetDisplayConfigBufferSizes(QueryDisplayFlags.DatabaseCurrent, out pathCount, out modeCount);

            var pathInfoArray = new DisplayConfigPathInfo[pathCount];
            var modeInfoArray = new DisplayConfigModeInfo[modeCount];

            // With DatabaseCurrent the call also fills topologyId, which is the only result used;
            // the filled arrays are not read.
            QueryDisplayConfig(QueryDisplayFlags.DatabaseCurrent, ref pathCount, pathInfoArray, ref modeCount, modeInfoArray, out DisplayConfigTopologyId topologyId);

            switch (topologyId)
            {
                case DisplayConfigTopologyId.Internal: return ProjectionMode.OnlyComputer;
                case DisplayConfigTopologyId.Extend: return ProjectionMode.Extend;
                case DisplayConfigTopologyId.External: return ProjectionMode.OnlyProjector;
                // Clone and any other topology id are reported as Mirror.
                default: return ProjectionMode.Mirror;
            }            
        }

        public static ProjectionMode GetNextProjectionMode()
        {
            var currentProjectionMode = GetCurrentProjectionMode();            
            // This starting value is kept for any value outside the four cases, for example a cast
            // value of 16.
            ProjectionMode nextProjectionMode = ProjectionMode.OnlyComputer;
            switch (currentProjectionMode)
            {
                case ProjectionMode.Mirror:
                    nextProjectionMode = ProjectionMode.Extend;
                    break;
                case ProjectionMode.Extend:
                    nextProjectionMode = ProjectionMode.OnlyProjector;
                    break;
                case ProjectionMode.OnlyProjector:
                    nextProjectionMode = ProjectionMode.OnlyComputer;
                    break;
                case ProjectionMode.OnlyComputer:
                    nextProjectionMode = ProjectionMode.Mirror;
                    break;
                default:
                    break;
            }
            return nextProjectionMode;
        }

        /// <summary>
        /// Returns true whenever no exception escapes, so true means only that nothing threw; a
        /// mode outside the four cases does nothing and still returns true.
        /// </summary>
        public static bool TrySetProjectionModeTo(ProjectionMode projectionMode)
        {
            try
            {
                switch (projectionMode)
                {
                    case ProjectionMode.Mirror:
                        SetCloneDisplays();
                        break;
                    case ProjectionMode.Extend:
                        SetExtendDisplays();
                        break;
                    case ProjectionMode.OnlyProjector:
                        SetExternalDisplay();
                        break;
                    case ProjectionMode.OnlyComputer:
                        SetInternalDisplay();
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch
            {
                // Any exception from the display calls is logged here and the method falls through
                // to return false.
                Logger.Instance.Error(ClassName, nameof(TrySetProjectionModeTo), "Exception caught in TrySetProjectionModeTo. Projection mode cannot be controled.");
            }

            return false;
        }
    }
}
