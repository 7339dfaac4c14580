using System;
using System.Globalization;
using System.Linq;
using Evritra.Voice.Localization.UIAutomation;

namespace Evritra.Voice.ActionEngine
{
    /// <summary>
    /// The drawing tools and ink colours a spoken request names, and how they appear in the names
    /// of the Office Draw tab's items, such as "Pen: Dark red, 0.5 mm". The on-screen names come
    /// from the EditTool resources of the Office language, under the enum member's name.
    /// </summary>
    public static class EditTool_Common
    {
        public enum ToolType
        {
            Pen,
            Pencil,
            Highlighter,
            Eraser,
            Lasso,
        }

        public enum ToolColor
        {
            Aqua, Aquamarine, Black, Blue, Brown, Cyan, DarkBlue, DarkGray, DarkGreen, DarkPurple, DarkRed,
            DarkYellow, Gray, Green, Indigo, LightBlue, LightGray, LightGreen, LightOrange, LightPink, LightRed,
            LightYellow, Lime, Magenta, Maroon, Navy, Olive, Orange, Pink, Purple, Red, Rose, Silver, Tan,
            Turquoise, Violet, White, Yellow,
        }

        /// <summary>
        /// The tools that draw ink in a colour; the others (eraser, lasso) are plain buttons.
        /// </summary>
        public static bool IsInkTool(ToolType tool)
        {
            return tool == ToolType.Pen || tool == ToolType.Pencil || tool == ToolType.Highlighter;
        }

        /// <summary>
        /// The on-screen name of a tool or colour in the culture; null when there is none.
        /// </summary>
        public static string LocalizedName(Enum value, CultureInfo culture)
        {
            return EditTool.ResourceManager.GetString(value.ToString(), culture);
        }

        /// <summary>
        /// The shade-free colour of a shade: DarkRed and LightRed give Red; a colour without a
        /// shade gives itself.
        /// </summary>
        public static ToolColor BaseColor(ToolColor color)
        {
            string name = color.ToString();
            foreach (string shade in new[] { "Dark", "Light" })
            {
                if (name.StartsWith(shade, StringComparison.Ordinal) && Enum.TryParse(name.Substring(shade.Length), out ToolColor baseColor))
                {
                    return baseColor;
                }
            }
            return color;
        }

        /// <summary>
        /// Reads a Draw tab ink item name of the form "Tool: Colour, width": the tool whose
        /// localized name the part before ':' is, and the colour text between ':' and ','. Null
        /// tool for a name of another form.
        /// </summary>
        public static (ToolType? tool, string color) ParseInkItemName(string itemName, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(itemName))
            {
                return (null, null);
            }
            int colon = itemName.IndexOf(':');
            if (colon <= 0)
            {
                return (null, null);
            }
            string toolText = itemName.Substring(0, colon).Trim();
            ToolType? tool = Enum.GetValues(typeof(ToolType)).Cast<ToolType>()
                .Where(IsInkTool)
                .Where(t => string.Equals(LocalizedName(t, culture), toolText, StringComparison.CurrentCultureIgnoreCase))
                .Select(t => (ToolType?)t)
                .FirstOrDefault();
            string rest = itemName.Substring(colon + 1);
            int comma = rest.IndexOf(',');
            string color = (comma >= 0 ? rest.Substring(0, comma) : rest).Trim();
            return (tool, color);
        }
    }
}
