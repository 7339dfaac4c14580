using Evritra.Voice.ActionEngine;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Client.SkillModules;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Xunit;

namespace Evritra.Voice.Tests.ActionEngine
{
    /// <summary>
    /// Rules the desktop skills rest on: what the Draw tab and the window skills ask for, as the
    /// main client runs them (no desktop window here), and the pinyin of app names.
    /// </summary>
    public class DesktopRulesTests
    {
        [Theory]
        // Neither a tool nor a colour of the Draw tab: nothing is looked for.
        [InlineData("EditTool", "UseEditTool", "EditTool", "sparkle", "EditTool_NoToolOrColorSpecified")]
        // A shade the Draw tab knows: the Office window is looked for.
        [InlineData("EditTool", "UseEditTool", "Color", "darkRed", "WindowManagement_WindowExtractionError")]
        // A snap with no direction ends there; with one, the window is looked for.
        [InlineData("WindowManagement", "SnapWindow", "MonitorEnumeration", "PrimaryDesktop", "WindowManagement_SnapError")]
        [InlineData("WindowManagement", "SnapWindow", "Direction", "top right", "WindowManagement_WindowExtractionError")]
        public void DesktopSkill_LooksForTheWindowOnlyWithWhatItCanDo(string module, string action, string key, string value, string response)
        {
            ClientSkillModuleController.Instance.Initial(true);
            var intent = new DCCSResponseData
            {
                Version = "2.0", Module = module, Action = action,
                Properties = new[] { new PropertyData { Key = key, Values = new[] { value } } },
            };

            SkillModuleResult result = ClientSkillModuleController.Instance.PerformIntent(ClientSkillModuleController.Instance.GetSkillModule(module), intent);

            Assert.Equal(SpeechStrings.ResourceManager.GetString(response, SpeechStrings.Culture), result.Response);
        }

        /// <summary>
        /// No conferencing client answers the join, so the skill ends with the handler's failure
        /// before any window is looked at.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task MeetingSkill_WhoseHandlerFails_AnswersWithTheHandlersPrompt()
        {
            var intent = new DCCSResponseData
            {
                Version = "2.0", Module = "MeetingArrange", Action = "JoinMeeting",
                Properties = new[] { new PropertyData { Key = "Ordinal", Values = new[] { "1" } } },
            };

            var answer = await AIMeetingController.PopupAIMeetingResponse(null, intent);

            Assert.Equal(ProcessResult.Failure, answer.Item1);
            Assert.Equal(SpeechStrings.AIMeeting_Join_Failed, answer.Item2);
        }

        [Fact]
        public void ChineseAppName_IsMatchedByItsPinyin()
        {
            Assert.Equal("QQliulanqi2", UninstallAppManager.Instance.ConvertChineseToPinyin("QQ浏览器2"));
        }
    }
}
