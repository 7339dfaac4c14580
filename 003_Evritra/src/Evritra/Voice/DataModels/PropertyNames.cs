/*
 * Names the property keys a DCCS result may carry as string constants, and lists the intensity
 * words ValueHelper turns into values as an enum.
 */
namespace Evritra.Voice.DataModels.Names
{
    /// <summary>
    /// The property keys of a DCCS result, as the skill modules name them.
    /// </summary>
    public static class PropertyNames
    {
        /// <summary>
        /// Each constant's string is spelled exactly as its own name. Renaming a constant alone
        /// leaves the key the modules see unchanged, but editing the string changes it.
        /// </summary>
        public const string Application = "Application";
        public const string BeamformingMode = "BeamformingMode";
        public const string Color = "Color";
        public const string Date = "Date";
        public const string DeltaValue = "DeltaValue";
        public const string DictatedPhrase = "DictatedPhrase";
        public const string Direction = "Direction";
        public const string EditTool = "EditTool";
        public const string Entry = "Entry";
        public const string Font = "Font";
        public const string Height = "Height";
        public const string IntensityValue = "IntensityValue";
        public const string LayoutName = "LayoutName";
        public const string MonitorEnumeration = "MonitorEnumeration";
        public const string Ordinal = "Ordinal";
        public const string PowerMode = "PowerMode";
        public const string Profile = "Profile";
        public const string ProjectionMode = "ProjectionMode";
        public const string SearchUrl = "SearchUrl";
        public const string SystemPage = "SystemPage";
        public const string TargetValue = "TargetValue";
        public const string Time = "Time";
        public const string TimeSlot = "TimeSlot";
        public const string Topic = "Topic";
        public const string Width = "Width";
    }
}

namespace Evritra.Voice.DataModels
{
    /// <summary>
    /// The intensity words of a DCCS result that ValueHelper turns into values.
    /// </summary>
    public enum IntensityValues
    {
        /// <summary>
        /// The members take the implicit values 0 through 9 in declaration order. Inserting or
        /// reordering a member shifts the number of every member after it, and anything that stores
        /// or compares them as numbers would see that shift.
        /// </summary>
        max,
        more,
        over,
        little,
        much,
        normal,
        half,
        high,
        /// <summary>
        /// max2 is a member of its own with value 8, not a second name for max, which is 0.
        /// </summary>
        max2,
        hundredPercent,
    }
}
