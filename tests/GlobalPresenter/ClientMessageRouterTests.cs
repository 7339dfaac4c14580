/*
 * Drives ClientMessageRouter end to end: a loopback channel is started, the router connects and
 * registers as the FloatingPoint client, and ServerMessageController sends it a message. Each test
 * then checks what comes back or what the router raises. Send holds the shared start, register,
 * send and stop sequence. Each test sets up singleton state (skill modules, the voice client
 * module controller, the speech service manager) before calling it. The tests share those
 * singletons and the channel, so the class sits in the Channel8346 collection and its tests run
 * one at a time with the other classes in it.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Evritra.Voice.Client.SkillModules;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.ModulePlugin;
using Evritra.Voice.Tests.Channel;
using Evritra.Voice.VoiceClientModule;
using Evritra.Voice.VoiceSpeechService;
using GlobalPresenter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Voice.Tests.GlobalPresenterStart
{
    /// <summary>
    /// The main client's routing of what the service sends, over the real channel on loopback.
    /// </summary>
    [Collection("Channel8346")]
    public class ClientMessageRouterTests
    {
        /// <summary>
        /// The service side sends message to the registered main client; returns its answer, or
        /// null for a push, which waits for none.
        /// </summary>
        private static string Send(ClientMessageRouter router, string message, bool push = false)
        {
            // Each call gets its own loopback channel, stopped in finally, so no connection or
            // registration carries over from one send to the next.
            int port = LoopbackChannel.Start();
            try
            {
                Assert.True(router.Start(port));
                // Sending before the router has registered would find no FloatingPoint client, so
                // this waits until ServerMessageController lists one.
                LoopbackChannel.WaitFor(() => ServerMessageController.Instance.IsClientRegistered(ClientType.FloatingPoint));
                if (push)
                {
                    // A push passes no callback, so there is nothing to wait for; the test checks
                    // what the router raised instead.
                    Assert.True(ServerMessageController.Instance.SendMessage(message, ClientType.FloatingPoint, null, false));
                    return null;
                }

                // The callback runs off the test thread, so the reply is handed over through the
                // event; the callback's reason argument is not used.
                string reply = null;
                ManualResetEventSlim answered = new ManualResetEventSlim();
                Assert.True(ServerMessageController.Instance.SendMessage(message, ClientType.FloatingPoint, (reason, m) => { reply = m; answered.Set(); }, false));
                // Ten seconds bounds the wait, so a lost answer fails the test instead of hanging
                // it.
                Assert.True(answered.Wait(10000), "answered");
                return reply;
            }
            finally
            {
                // A push returns as soon as it is sent, so this gives the router half a second to
                // handle it before the channel closes; a request has already been answered by now.
                Thread.Sleep(push ? 500 : 0);
                router.Stop();
                LoopbackChannel.Stop();
            }
        }

        [Fact]
        public void AnIntentForAClientSkill_IsAnsweredWithThatSkillsCallback_AndItsActionIsRaised()
        {
            // The router can only answer for the Dictation skill once ClientSkillModuleController
            // has been initialised with its modules.
            ClientSkillModuleController.Instance.Initial(true);
            ClientMessageRouter router = new ClientMessageRouter();
            SkillResultActionData action = null;
            // The skill's action reaches the test only through SkillActionEvent, not through the
            // callback text.
            router.SkillActionEvent += (s, a) => action = a;
            DCCSResponseData intent = new DCCSResponseData { Version = "2.0", Module = "Dictation", Action = "EnableDictation" };
            ServiceMessage message = new ServiceMessage
            {
                Msg = ServiceMessages.Cognition.ToString(),
                Command = CognitionCommand.Cognition_Intent.ToString(),
                Content = new ContentData { Name = "Dictation", Content = intent, ContentType = typeof(DCCSResponseData) },
            };

            SkillIntentCallback callback = JsonConvert.DeserializeObject<SkillIntentCallback>(Send(router, JsonConvert.SerializeObject(message)));

            Assert.Equal(ProcessResult.Success, callback.Result);
            Assert.Equal(SpeechStrings.Dictation_On, callback.Response);
            // Enabling dictation comes out as the ActivateVoiceInput action with the data "True".
            Assert.Equal("ActivateVoiceInput", action.ActionName);
            Assert.Equal("True", action.ActionData);
        }

        [Fact]
        public void AModuleOperation_ReachesProcessOperation_AndAContentMessageItsViewModel()
        {
            ClientMessageRouter router = new ClientMessageRouter();
            // UnInitial leaves the voice client module controller uninitialised, which is the
            // state the refusal case needs.
            VoiceClientModuleController.Instance.UnInitial();

            // Not initialised: ProcessOperation refuses, and the router answers for it.
            JObject refused = JObject.Parse(Send(router, "{\"msg\":\"mediacard\",\"command\":\"show\",\"content\":{}}"));
            // A refusal is status 1, with the message's msg as its keyword; the test asks only
            // that the response text is not empty.
            Assert.Equal(1, (int)refused["content"]["status"]);
            Assert.Equal("mediacard", (string)refused["content"]["keyword"]);
            Assert.False(string.IsNullOrEmpty((string)refused["content"]["response"]));

            string parsed = null;
            // ContentHandlers is keyed by ServiceType; this handler records the content it is
            // given and returns true, and the test expects status 0 in the answer.
            router.ContentHandlers[ServiceType.TP_WEATHER] = (content, serial) => { parsed = content; return true; };
            JObject shown = JObject.Parse(Send(router, "{\"msg\":\"TP_WEATHER\",\"command\":\"show\",\"content\":{\"reply\":\"sunny\"}}"));
            Assert.Equal(0, (int)shown["content"]["status"]);
            // The handler gets the content object as JSON text, so it is parsed again to read
            // "reply".
            Assert.Equal("sunny", (string)JObject.Parse(parsed)["reply"]);
        }

        [Fact]
        public void ATranslationPush_ReachesTheSpeechClient()
        {
            ClientMessageRouter router = new ClientMessageRouter();
            ServiceTranslationEventArgs raised = null;
            // Keeps only the first event, so later events from the same translation cannot
            // overwrite it.
            EventHandler<ServiceTranslationEventArgs> onEvent = (s, e) => raised = raised ?? e;
            SpeechServiceManager.Instance.Initial();
            SpeechServiceManager.Instance.SpeechTranslationEvent += onEvent;
            TranslationStatusContent status = new TranslationStatusContent { Status = EngineTranslationStatus.Started };
            ServiceMessage push = new ServiceMessage
            {
                Msg = ServiceMessages.Translation.ToString(),
                Command = "Translation_Status",
                Content = new ContentData { Name = "Translation", Content = status, ContentType = typeof(TranslationStatusContent) },
            };

            try
            {
                // Because this is a push, Send waits its half second before returning, so the
                // event has been raised by the time of the assertion.
                Send(router, JsonConvert.SerializeObject(push), true);

                Assert.Equal(SpeechServiceEventType.TaskStarted, raised.Type);
            }
            finally
            {
                // The engine now counts a translation as running: end it for the next test.
                SpeechServiceManager.Instance.TryToStopTranslationWhenDisconnect();
                // Unsubscribing keeps later tests that raise this event from writing into this
                // test's variable.
                SpeechServiceManager.Instance.SpeechTranslationEvent -= onEvent;
            }
        }
    }
}
