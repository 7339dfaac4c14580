/*
 * Checks ClientSkillModuleController.PerformIntent. An unknown module, a null intent, and a card
 * reply without properties all give Unsupported. The Power module's confirmation card is taken
 * through a full ask-and-answer round trip. The controller is the process-wide instance,
 * initialised once by the static field initializer before the first test uses it.
 */
using System.Collections.Generic;
using Evritra.Voice.Client.SkillModules;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Newtonsoft.Json;
using Xunit;

namespace Evritra.Voice.Tests.ClientSkills
{
    public class ClientSkillModuleControllerTests
    {
        private static readonly ClientSkillModuleController Controller = Start();

        private static ClientSkillModuleController Start()
        {
            ClientSkillModuleController.Instance.Initial();
            return ClientSkillModuleController.Instance;
        }

        /// <summary>
        /// With no properties passed, params gives an empty array rather than null.
        /// </summary>
        private static DCCSResponseData Intent(string module, string action, params PropertyData[] properties)
        {
            return new DCCSResponseData { Version = "2.0", Module = module, Action = action, Properties = properties };
        }

        [Theory]
        [InlineData("NoSuchModule", "ShutDown")]    // unknown module: no skill
        [InlineData("Power", null)]                 // no intent
        [InlineData("Power", "UIInput_QUATAVIK")]   // a card reply without its properties
        public void PerformIntent_AnswersUnsupported(string module, string action)
        {
            ClientSkillModule skill = Controller.GetSkillModule(module);
            // A null action stands for a null intent.
            DCCSResponseData intent = action == null ? null : Intent(module, action);

            SkillModuleResult result = Controller.PerformIntent(skill, intent);

            Assert.Equal(ProcessResult.Unsupported, result.Result);
            Assert.Equal(SpeechStrings.Unsupported, result.Response);
        }

        [Fact]
        public void ConfirmationCard_RoundTrip_CancelFromTheCardGivesTaskCancelled()
        {
            ClientSkillModule power = Controller.GetSkillModule("Power");

            // First turn: the module only asks, handing its entity values to the card.
            SkillModuleResult asked = Controller.PerformIntent(power, Intent("Power", "ShutDown"));
            // The first turn returns an "AddWidget" action whose ActionData is a WidgetData
            // serialised as JSON.
            Assert.Equal("AddWidget", asked.Action.ActionName);
            var card = JsonConvert.DeserializeObject<WidgetData>(asked.Action.ActionData);
            Assert.Equal("ShutDown", card.EntityValues["Confirmation"]);

            // The card answers with its values in Properties[0].Values[0].
            card.EntityValues["Confirmation"] = DisplayStrings.Cancel;
            // The reply carries the edited EntityValues, serialised as JSON, in Values[0].
            var reply = new PropertyData { Key = "UIInput", Values = new[] { JsonConvert.SerializeObject(card.EntityValues) } };
            // This is the same action that gives Unsupported without properties; with the reply
            // property it completes the card.
            SkillModuleResult answered = Controller.PerformIntent(power, Intent("Power", "UIInput_QUATAVIK", reply));

            Assert.Equal(ProcessResult.Success, answered.Result);
            Assert.Equal(SpeechStrings.TaskCancelled, answered.Response);
            Assert.True(answered.UIInputProcessSkillResult);
            // After the cancel, the Power module's own EntityValues hold true for "ShutDown".
            Assert.Equal(true, power.EntityValues["ShutDown"]);
        }
    }
}
