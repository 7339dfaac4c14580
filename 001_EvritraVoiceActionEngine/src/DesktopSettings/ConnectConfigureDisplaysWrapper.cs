/*
 * Declares the user32 display configuration (CCD) entry points, with the flag enums and
 * sequential-layout structs they marshal. The usual order is to size the buffers with
 * GetDisplayConfigBufferSizes, fill path and mode arrays of those sizes with QueryDisplayConfig,
 * and switch the topology with SetDisplayConfig. SetDisplayConfig takes its arrays as IntPtr, so a
 * topology-only call can pass IntPtr.Zero with counts of zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    /// <summary>
    /// The display configuration calls (CCD API of user32) that set and read the projection
    /// topology.
    /// </summary>
    public static class ConnectConfigureDisplaysWrapper
    {
        /// <summary>
        /// Combined with |. A topology bit such as TopologyExtend together with Apply makes
        /// SetDisplayConfig switch the topology, while Validate only checks the request.
        /// </summary>
        [Flags]
        public enum SdcFlags : uint
        {
            TopologyInternal = 0x00000001,
            TopologyClone = 0x00000002,
            TopologyExtend = 0x00000004,
            TopologyExternal = 0x00000008,
            UseSuppliedDisplayConfig = 0x00000020,
            Validate = 0x00000040,
            Apply = 0x00000080,
            SaveToDatabase = 0x00000200,
            AllowChanges = 0x00000400,
        }

        /// <summary>
        /// OnlyActivePaths limits QueryDisplayConfig to the displays in use. DatabaseCurrent is the
        /// flag under which the call fills currentTopologyId.
        /// </summary>
        [Flags]
        public enum QueryDisplayFlags : uint
        {
            AllPaths = 0x00000001,
            OnlyActivePaths = 0x00000002,
            DatabaseCurrent = 0x00000004,
        }

        /// <summary>
        /// The non-zero values equal the topology bits of SdcFlags. For example, Extend (4) casts
        /// to TopologyExtend (4), so a topology that was read can be passed back when setting.
        /// </summary>
        public enum DisplayConfigTopologyId : uint
        {
            Zero = 0,
            Internal = 0x00000001,
            Clone = 0x00000002,
            Extend = 0x00000004,
            External = 0x00000008,
        }

        /// <summary>
        /// A 64-bit adapter identifier split into two halves; the field order and types follow the
        /// Win32 LUID, so the struct marshals as it is.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DisplayConfigRational
        {
            public uint Numerator;
            public uint Denominator;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DisplayConfigPathSourceInfo
        {
            public LUID AdapterId;
            public uint Id;
            /// <summary>
            /// An index into the mode array that QueryDisplayConfig returns with the paths.
            /// </summary>
            public uint ModeInfoIdx;
            public uint StatusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DisplayConfigPathTargetInfo
        {
            public LUID AdapterId;
            public uint Id;
            public uint ModeInfoIdx;
            public uint OutputTechnology;
            public uint Rotation;
            public uint Scaling;
            public DisplayConfigRational RefreshRate;
            public uint ScanLineOrdering;
            /// <summary>
            /// This is a Win32 BOOL, held as int so it keeps its 4-byte size in the layout.
            /// </summary>
            public int TargetAvailable;
            public uint StatusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DisplayConfigPathInfo
        {
            public DisplayConfigPathSourceInfo SourceInfo;
            public DisplayConfigPathTargetInfo TargetInfo;
            public uint Flags;
        }

        /// <summary>
        /// A mode (source, target or desktop image) as a 64-byte union after its header; only the
        /// header is read here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DisplayConfigModeInfo
        {
            public uint InfoType;
            public uint Id;
            public LUID AdapterId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] ModeInfo;
        }

        /// <summary>
        /// The array pointers may be IntPtr.Zero when the flags carry only a topology. The call
        /// returns 0 on success and a Win32 error code otherwise.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetDisplayConfig(uint numPathArrayElements, IntPtr pathArray, uint numModeArrayElements, IntPtr modeArray, SdcFlags flags);

        /// <summary>
        /// Gives the element counts that QueryDisplayConfig's two arrays need for the same flags.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetDisplayConfigBufferSizes(QueryDisplayFlags flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        /// <summary>
        /// The counts are ref: on entry they give the array sizes, and on return they give how many
        /// elements were written. If the configuration changes after the sizes were read, the call
        /// fails with an insufficient-buffer error and must be sized again.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int QueryDisplayConfig(QueryDisplayFlags flags, ref uint numPathArrayElements, [Out] DisplayConfigPathInfo[] pathInfoArray,
            ref uint numModeInfoArrayElements, [Out] DisplayConfigModeInfo[] modeInfoArray, out DisplayConfigTopologyId currentTopologyId);
    }
}
