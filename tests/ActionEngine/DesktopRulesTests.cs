using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Evritra.Voice.ActionEngine;
using Evritra.Voice.ActionEngine.WindowManagement;
using Xunit;

namespace Evritra.Voice.Tests.ActionEngine
{
    /// <summary>
    /// Rules the desktop skills rest on: reading the Office Draw tab's tool names, the snap areas,
    /// the pinyin of app names and the input record SendInput takes.
    /// </summary>
    public class DesktopRulesTests
    {
        private static readonly CultureInfo English = new CultureInfo("en-US");

        [Theory]
        [InlineData("Pen: Dark red, 0.5 mm", EditTool_Common.ToolType.Pen, "Dark red")]
        [InlineData("Highlighter: Yellow, 6 mm", EditTool_Common.ToolType.Highlighter, "Yellow")]
        [InlineData("pencil: Gray", EditTool_Common.ToolType.Pencil, "Gray")]
        public void DrawTabItemName_GivesToolAndColour(string itemName, EditTool_Common.ToolType tool, string color)
        {
            var parsed = EditTool_Common.ParseInkItemName(itemName, English);

            Assert.Equal(tool, parsed.tool);
            Assert.Equal(color, parsed.color);
        }

        [Theory]
        [InlineData("Eraser")]
        [InlineData("Draw")]
        public void DrawTabItemName_OfNoInkTool_GivesNoTool(string itemName)
        {
            Assert.Null(EditTool_Common.ParseInkItemName(itemName, English).tool);
        }

        [Fact]
        public void EveryToolAndColour_HasAnOnScreenNameAndParsesFromSpeech()
        {
            foreach (EditTool_Common.ToolColor color in Enum.GetValues(typeof(EditTool_Common.ToolColor)))
            {
                Assert.False(string.IsNullOrEmpty(EditTool_Common.LocalizedName(color, English)), color.ToString());
                Assert.True(Enum.TryParse(color.ToString().ToLowerInvariant(), true, out EditTool_Common.ToolColor parsed));
                Assert.Equal(color, parsed);
            }
            foreach (EditTool_Common.ToolType tool in Enum.GetValues(typeof(EditTool_Common.ToolType)))
            {
                Assert.False(string.IsNullOrEmpty(EditTool_Common.LocalizedName(tool, English)), tool.ToString());
            }
            Assert.Equal(EditTool_Common.ToolColor.Red, EditTool_Common.BaseColor(EditTool_Common.ToolColor.DarkRed));
            Assert.Equal(EditTool_Common.ToolColor.Blue, EditTool_Common.BaseColor(EditTool_Common.ToolColor.LightBlue));
        }

        [Theory]
        [InlineData("left", 0, 0, 0.5, 1)]
        [InlineData("right", 0.5, 0, 0.5, 1)]
        [InlineData("bottom", 0, 0.5, 1, 0.5)]
        [InlineData("top right", 0.5, 0, 0.5, 0.5)]
        [InlineData("Lower-Left", 0, 0.5, 0.5, 0.5)]
        public void SnapDirection_GivesItsPartOfTheWorkArea(string direction, double x, double y, double w, double h)
        {
            Assert.Equal((x, y, w, h), WindowManager.SnapFraction(direction));
        }

        [Theory]
        [InlineData("left right")]
        [InlineData("center")]
        [InlineData(null)]
        public void SnapDirection_OfNoArea_GivesNothing(string direction)
        {
            Assert.Null(WindowManager.SnapFraction(direction));
        }

        [Theory]
        [InlineData("微信", "weixin")]
        [InlineData("联想电脑管家", "lianxiangdiannaoguanjia")]
        [InlineData("QQ浏览器2", "QQliulanqi2")]
        public void ChineseAppName_IsMatchedByItsPinyin(string name, string pinyin)
        {
            Assert.Equal(pinyin, UninstallAppManager.Instance.ConvertChineseToPinyin(name));
        }

        [Fact]
        public void InputRecord_HasTheSizeSendInputExpects()
        {
            // SendInput rejects a batch whose cbSize is not that of the native INPUT.
            Assert.Equal(IntPtr.Size == 8 ? 40 : 28, Marshal.SizeOf(typeof(Native.INPUT)));
        }
    }
}
