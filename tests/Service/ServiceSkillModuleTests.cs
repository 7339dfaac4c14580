/*
 * Runs the service's skill modules through ServiceSkillModuleController the way the service does:
 * an intent is serialised, parsed back by ParseMessageToIntent, matched to a module and performed.
 * Controller initialises the singleton on every access, Intent builds a bare intent, and Perform
 * chains the three controller calls; ServiceJobFaultsTests uses Perform too. The tests cover a
 * card input handled in the service, the Unsupported answers, gating by intent list and logon
 * state through EVRITRA_SESSION, and a client-handled skill forwarded over a loopback channel to a
 * ChannelClient that either answers or stays silent.
 */
using System;
using System.Threading;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Message;
using Evritra.Voice.Service.SkillModules;
using Evritra.Voice.Tests.Channel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Voice.Tests.Service
{
    /// <summary>
    /// The service's skill modules (006) through ServiceSkillModuleController, as the service
    /// runs them.
    /// </summary>
    [Collection("Channel8346")]
    public class ServiceSkillModuleTests
    {
        private static ServiceSkillModuleController Controller
        {
            get
            {
                // Initial runs on each access, so every test finds an initialised controller,
                // whichever test runs first.
                ServiceSkillModuleController.Instance.Initial(true);
                return ServiceSkillModuleController.Instance;
            }
        }

        private static DCCSResponseData Intent(string module, string action, string version = "2.0")
        {
            // Properties is an empty array rather than null; tests that need properties replace
            // it.
            return new DCCSResponseData { Version = version, Module = module, Action = action, Properties = new PropertyData[0] };
        }

        internal static SkillModuleResult Perform(DCCSResponseData intent)
        {
            // The round trip through JSON sends the intent through the same parse the service uses
            // on incoming text, and a refused parse fails the test here.
            Assert.True(Controller.ParseMessageToIntent(JsonConvert.SerializeObject(intent), out DCCSResponseData parsed));
            return Controller.PerformIntent(Controller.GetServiceSkillModule(parsed), parsed);
        }

        [Fact]
        public void ServiceHandledSkill_TakesACardsInputFromTheFirstPropertyValue_WithoutCreatingItsResponseAgain()
        {
            DCCSResponseData card = Intent("Microphone", "UIInput_QUATAVIK");
            // The card's input is JSON in the first value of the first property; MicrophoneOnOff
            // false is expected to leave mute as it was, which gives Microphone_UnchangedMute.
            card.Properties = new[] { new PropertyData { Key = "Entry", Values = new[] { "{\"MicrophoneOnOff\":false}" } } };

            SkillModuleResult result = Perform(card);

            Assert.Equal(ProcessResult.Success, result.Result);
            Assert.Equal(SpeechStrings.Microphone_UnchangedMute, result.Response);
            // The action data is a WidgetData whose entity values come from the card input and
            // whose DCCSResponse holds the intent, its action included.
            WidgetData widget = JsonConvert.DeserializeObject<WidgetData>(result.Action.ActionData);
            Assert.Equal(false, widget.EntityValues["MicrophoneOnOff"]);
            Assert.Equal("UIInput_QUATAVIK", widget.DCCSResponse.Action);
        }

        [Fact]
        public void Controller_AnswersUnsupported_ForAnUnknownModuleANullIntentAnAnyOtherVersion()
        {
            DCCSResponseData unknown = Intent("NoSuchModule", "Do");
            // An unknown module yields no module object, and PerformIntent given that null still
            // answers, with Failed and Unsupported.
            Assert.Null(Controller.GetServiceSkillModule(unknown));
            SkillModuleResult result = Controller.PerformIntent(Controller.GetServiceSkillModule(unknown), unknown);
            Assert.Equal(ProcessResult.Failed, result.Result);
            Assert.Equal(SpeechStrings.Unsupported, result.Response);

            // A known module with a null intent gives the same Failed and Unsupported answer.
            result = Controller.PerformIntent(Controller.GetServiceSkillModule("TranslationAssist"), null);
            Assert.Equal(ProcessResult.Failed, result.Result);
            Assert.Equal(SpeechStrings.Unsupported, result.Response);

            // ParseMessageToIntent refuses version 1.0, and also an intent that carries no Version
            // at all.
            Assert.False(Controller.ParseMessageToIntent(JsonConvert.SerializeObject(Intent("TranslationAssist", "LaunchSubtitle", "1.0")), out _));
            Assert.False(Controller.ParseMessageToIntent("{\"Module\":\"TranslationAssist\",\"Action\":\"LaunchSubtitle\"}", out _));
        }

        [Theory]
        // An action in neither intent list.
        [InlineData("TranslationAssist", "LaunchEverything", null, "Unsupported")]
        // Client-handled skills need a user at the desktop, service-handled ones a session.
        [InlineData("Battery", "QueryRemainingTime", "locked", "NeedLogin")]
        [InlineData("TranslationAssist", "LaunchSubtitle", "none", "NeedLogin")]
        public void ServiceSkillModule_GatesByIntentListThenLogonState(string module, string action, string session, string response)
        {
            // A null session leaves the variable unset, so the first case is refused by the intent
            // list alone; finally clears it so later tests see no session override.
            Environment.SetEnvironmentVariable("EVRITRA_SESSION", session);
            try
            {
                SkillModuleResult result = Perform(Intent(module, action));
                // The expected text is looked up by resource name in SpeechStrings' own culture;
                // for example Battery with session "locked" expects the NeedLogin text.
                Assert.Equal(SpeechStrings.ResourceManager.GetString(response, SpeechStrings.Culture), result.Response);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EVRITRA_SESSION", null);
            }
        }

        /// <summary>
        /// The channel client first answers with a full SkillIntentCallback, and every field must
        /// come back in the result. With its handler removed nothing answers, and the controller
        /// gives Error with the timeout text.
        /// </summary>
        [Fact]
        public void ClientHandledSkill_ReturnsTheMainClientsAnswer_OrTheTimeoutAnswerWhenItGivesNone()
        {
            int port = LoopbackChannel.Start();
            string received = null;
            // Records what the service forwarded and answers on the same serial, so the answer is
            // matched to that request.
            ChannelClientMessageHandler answer = (message, serial) =>
            {
                received = message;
                ChannelClient.Instance.ResponseMessage(JsonConvert.SerializeObject(new SkillIntentCallback
                {
                    Result = ProcessResult.Success,
                    Response = "42%",
                    TTSType = SkillTTSType.SSML,
                    Wakeup = true,
                    HidePanel = true,
                    UIInputProcessSkillResult = true,
                    Action = new SkillResultActionData { ActionName = "AddWidget", ActionData = "{}" },
                }), serial);
            };
            try
            {
                // Joining as floatingpoint gives the controller a main client to forward the
                // Battery intent to.
                ChannelClient.Instance.Start("floatingpoint", "127.0.0.1", port);
                LoopbackChannel.WaitFor(() => ChannelClient.Instance.State == ChannelState.ChannelConnected);
                ChannelClient.Instance.ChannelMessageEvent += answer;

                SkillModuleResult result = Perform(Intent("Battery", "QueryRemainingPercentage"));

                // The forwarded message is a Cognition_Intent whose content carries the intent,
                // action included.
                JObject sent = JObject.Parse(received);
                Assert.Equal("Cognition", (string)sent["Msg"]);
                Assert.Equal("Cognition_Intent", (string)sent["Command"]);
                Assert.Equal("QueryRemainingPercentage", (string)sent["Content"]["Content"]["Action"]);
                Assert.Equal(ProcessResult.Success, result.Result);
                Assert.Equal("42%", result.Response);
                Assert.Equal(SkillTTSType.SSML, result.TTSType);
                Assert.True(result.Wakeup && result.HidePanel && result.UIInputProcessSkillResult);
                Assert.Equal("AddWidget", result.Action.ActionName);

                ChannelClient.Instance.ChannelMessageEvent -= answer;
                // No handler now, so the request goes unanswered until the controller's timeout.
                result = Perform(Intent("Battery", "QueryRemainingPercentage"));
                Assert.Equal(ProcessResult.Error, result.Result);
                Assert.Equal(SpeechStrings.Processing_Timeout, result.Response);
            }
            finally
            {
                // Removing the handler again in finally covers a failure before the removal above.
                ChannelClient.Instance.ChannelMessageEvent -= answer;
                LoopbackChannel.Stop();
            }
        }
    }
}
