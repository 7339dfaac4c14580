/*
 * Checks VoiceClientModuleController.ProcessOperation both through the channel and by direct
 * calls. Request starts the loopback channel, connects ChannelClient as "floatingpoint", and
 * forwards every message the service sends into ProcessOperation under a given service name. It
 * returns the reply that comes back to ServerMessageController's callback. Direct calls check the
 * failure answers for a service with no module and for an uninitialised controller. Card checks
 * how media-card JSON becomes the MediaCardModuleEventArgs raised by MediaCardModuleEvent. Every
 * test except the uninitialised one first calls Initial with a shared dispatcher that runs on its
 * own thread.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Evritra.Voice.Common;
using Evritra.Voice.Common.MediaCard;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Message;
using Evritra.Voice.ModulePlugin;
using Evritra.Voice.Tests.Channel;
using Evritra.Voice.VoiceClientModule;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Voice.Tests.ClientModule
{
    /// <summary>
    /// The main client's module operations: the service's request reaches
    /// VoiceClientModuleController.ProcessOperation and the module's reply goes back on the
    /// request's serial. Uses the one ChannelClient of the process, so it runs in its collection.
    /// </summary>
    [Collection("Channel8346")]
    public class VoiceClientModuleControllerTests
    {
        private static VoiceClientModuleController Controller => VoiceClientModuleController.Instance;

        /// <summary>
        /// A dispatcher running on its own thread, as the main client's UI dispatcher.
        /// </summary>
        private static readonly Dispatcher UiDispatcher = StartDispatcher();

        /// <summary>
        /// The new thread stores its Dispatcher.CurrentDispatcher and then runs the message loop.
        /// Marking it as a background thread keeps it from holding the process open after the tests
        /// end.
        /// </summary>
        private static Dispatcher StartDispatcher()
        {
            Dispatcher dispatcher = null;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            // ready is set before Dispatcher.Run because Run blocks for as long as the loop is
            // alive.
            new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true }.Start();
            // Waiting here means the dispatcher is never returned while still null.
            ready.Wait();
            return dispatcher;
        }

        /// <summary>
        /// The service sends message to the connected main client, which hands it to
        /// ProcessOperation for service; returns the reply's JSON (null when none came).
        /// </summary>
        private static JObject Request(string service, string message)
        {
            // Each call takes a new free port, and ServerMessageController.Initial adds register
            // handling to it.
            int port = LoopbackChannel.Start();
            // The handler passes each message and its serial to ProcessOperation and discards the
            // out response and the return value. The caller sees only the reply the module sends
            // back on that serial.
            ChannelClientMessageHandler onRequest = (m, serial) => Controller.ProcessOperation(service, m, serial, out _);
            ChannelClient.Instance.ChannelMessageEvent += onRequest;
            try
            {
                ChannelClient.Instance.Start("floatingpoint", "127.0.0.1", port);
                LoopbackChannel.WaitFor(() => ChannelClient.Instance.State == ChannelState.ChannelConnected);
                Assert.True(ServerMessageController.Instance.IsClientRegistered(ClientType.FloatingPoint), "registered");

                string reply = null;
                ManualResetEventSlim answered = new ManualResetEventSlim();
                // The callback stores the message whatever the finish reason. A cancelled request
                // gives a null message, so Request then returns null.
                Assert.True(ServerMessageController.Instance.SendMessage(message, ClientType.FloatingPoint, (r, m) => { reply = m; answered.Set(); }, false));
                Assert.True(answered.Wait(5000));
                return reply == null ? null : JObject.Parse(reply);
            }
            finally
            {
                // The handler is removed before Stop so a later test's messages never reach this
                // service's handler.
                ChannelClient.Instance.ChannelMessageEvent -= onRequest;
                LoopbackChannel.Stop();
            }
        }

        /// <summary>
        /// Service names are matched without regard to case: "APP" here and "app" in the dictation
        /// test both reach AppControl.
        /// </summary>
        [Theory]
        [InlineData("aimeeting", "{\"content\":{\"action\":\"Dance\"}}", "AIMeeting", "Dance")]
        [InlineData("APP", "{\"content\":{\"action\":\"Dance\",\"target\":\"x\"}}", "AppControl", "Dance")]
        public void ProcessOperation_RoutesToTheModule_WhichAnswersAnUnknownActionUnsupported(string service, string message, string msg, string command)
        {
            Controller.Initial(UiDispatcher);

            JObject reply = Request(service, message);

            Assert.Equal(msg, (string)reply["msg"]);
            Assert.Equal(command, (string)reply["command"]);
            // Status 1 with the Unsupported text is an unknown action; the dictation test expects
            // status 0 for a handled one.
            Assert.Equal(1, (int)reply["content"]["status"]);
            Assert.Equal(SpeechStrings.Unsupported, (string)reply["content"]["response"]);
        }

        [Fact]
        public void ProcessOperation_App_RunsTheActionOnTheDispatcherAndAnswersIt()
        {
            Controller.Initial(UiDispatcher);
            Thread raisedOn = null;
            bool? started = null;
            // The handler records the thread it runs on, so the asserts can show the action was
            // run on UiDispatcher's thread, not on the channel's thread.
            EventHandler<bool> onDictation = (s, start) => { started = start; raisedOn = Thread.CurrentThread; };
            Controller.DictationEvent += onDictation;
            try
            {
                JObject reply = Request("app", "{\"content\":{\"action\":\"StartDictation\"}}");

                Assert.Equal(true, started);
                Assert.Equal(UiDispatcher.Thread, raisedOn);
                Assert.Equal("AppControl", (string)reply["msg"]);
                Assert.Equal(0, (int)reply["content"]["status"]);
                Assert.Equal(SpeechStrings.Dictation_On, (string)reply["content"]["response"]);
            }
            finally
            {
                Controller.DictationEvent -= onDictation;
            }
        }

        [Fact]
        public void ProcessOperation_MediaCard_AnswersAMessageItCannotParseAsUnavailable()
        {
            Controller.Initial(UiDispatcher);

            // "nosuchcard" is not a card module the controller parses, and the reply names the
            // command "unknown".
            JObject reply = Request("mediacard", "{\"content\":{\"module\":\"nosuchcard\"}}");

            Assert.Equal("MediaCard", (string)reply["msg"]);
            Assert.Equal("unknown", (string)reply["command"]);
            Assert.Equal(1, (int)reply["content"]["status"]);
            Assert.Equal("该功能暂时不可用", (string)reply["content"]["response"]);
        }

        [Theory]
        [InlineData("weather", "没有找到相关的事情处理")]
        [InlineData(null, "处理失败，换个说法试一下吧")]
        public void ProcessOperation_FailsForAServiceWithoutModule(string service, string expected)
        {
            Controller.Initial(UiDispatcher);

            // A missing or null service makes ProcessOperation return false and put its message in
            // the out response.
            Assert.False(Controller.ProcessOperation(service, "{\"content\":{\"action\":\"Open\"}}", 7, out string response));
            Assert.Equal(expected, response);
        }

        [Fact]
        public void ProcessOperation_RefusesEveryModuleUntilInitialised()
        {
            // After UnInitial, even a "common" content, which Card shows does raise
            // MediaCardModuleEvent once initialised, is refused without raising it.
            Controller.UnInitial();
            bool raised = false;
            EventHandler<MediaCardModuleEventArgs> onCard = (s, e) => raised = true;
            Controller.MediaCardModuleEvent += onCard;
            try
            {
                Assert.False(Controller.ProcessOperation("mediacard", "{\"content\":{\"module\":\"common\"}}", 7, out string response));
                Assert.Equal("我还没有准备好呢，一会儿再试试吧", response);
                Assert.False(raised);
            }
            finally
            {
                Controller.MediaCardModuleEvent -= onCard;
            }
        }

        #region Media card messages

        /// <summary>
        /// Card calls ProcessOperation directly, with no channel, on serial 42. raised is read as
        /// soon as ProcessOperation returns, so the event must be raised before the call returns.
        /// SerialNum 42 shows the request's serial is carried into the event arguments.
        /// </summary>
        private static MediaCardModuleEventArgs Card(string content)
        {
            Controller.Initial(UiDispatcher);
            MediaCardModuleEventArgs raised = null;
            EventHandler<MediaCardModuleEventArgs> onCard = (s, e) => raised = e;
            Controller.MediaCardModuleEvent += onCard;
            try
            {
                Assert.True(Controller.ProcessOperation("mediacard", "{\"content\":" + content + "}", 42, out _));
            }
            finally
            {
                Controller.MediaCardModuleEvent -= onCard;
            }
            Assert.Equal(42, raised.SerialNum);
            return raised;
        }

        [Fact]
        public void MediaCard_PlayingVideoCard_IsAnActiveCardOfItsOwnSize()
        {
            // Width and height arrive as JSON strings, and the asserts expect them as the numbers
            // 640 and 360.
            string content = "{\"module\":\"H5_CARD_RENDERER\",\"action\":\"play\",\"mediaInfo\":{\"type\":\"VodForEvritraCS\"},\"entryPage\":{\"url\":\"https://cards.test/vod\",\"width\":\"640\",\"height\":\"360\"}}";

            MediaCardMessageInfo info = Card(content).Info;

            Assert.Equal(MessageInfoType.MediaCard, info.Type);
            MediaCardInfo card = info.MediaCardInfo;
            // The mediaInfo type "VodForEvritraCS" gives the card Type "Vod", and this content
            // yields an active card with web script available.
            Assert.Equal("Vod", card.Type);
            Assert.Equal(ActionType.ActionActive, card.ActionType);
            Assert.True(card.IsWebScriptAvailable);
            Assert.Equal(1, card.DPIAdaptationIndex);
            Assert.Equal(640, card.WebWidth);
            Assert.Equal(360, card.WebHeight);
            Assert.Equal("https://cards.test/vod", card.WebUrl);
            // DeepEquals compares the JSON trees, so key order and whitespace in Message don't
            // matter. Message holds the content object, not its "content" wrapper.
            Assert.True(JToken.DeepEquals(JObject.Parse(content), JObject.Parse(card.Message)));
        }

        [Fact]
        public void MediaCard_AssistantRobotCard_IsAStaticDefaultSizeCardAskingTheSpokenQuestion()
        {
            // "wide" is not a number and no height is given. The asserts expect 380 by 600 for
            // this card.
            string content = "{\"module\":\"H5_CARD_RENDERER\",\"mediaInfo\":{\"type\":\"csRobot\",\"content\":{\"isXiaoxin\":\"TRUE\",\"input\":\"开机 慢\"}},\"entryPage\":{\"url\":\"https://cards.test/robot\",\"width\":\"wide\"}}";

            MediaCardInfo card = Card(content).Info.MediaCardInfo;

            Assert.Equal("Robot", card.Type);
            // The string "TRUE" is read as true.
            Assert.True(card.IsXiaoxin);
            Assert.Equal(1, card.DPIAdaptationIndex);
            Assert.Equal(ActionType.ActionStatic, card.ActionType);
            Assert.False(card.IsWebScriptAvailable);
            Assert.Equal(380, card.WebWidth);
            Assert.Equal(600, card.WebHeight);
            // The product serial number and the spoken input are URL-encoded into the query.
            // version and ver_gj are expected empty.
            string sn = System.Web.HttpUtility.UrlEncode(NativeWrapper.GetProductSN());
            Assert.Equal("https://cards.test/robot?channel=xiangguanjia&sn=" + sn + "&version=&ver_gj=&firstQuestion=" + System.Web.HttpUtility.UrlEncode("开机 慢") + "&opentag=false", card.WebUrl);
        }

        [Fact]
        public void MediaCard_CommonCommand_CarriesTheWholeContent()
        {
            string content = "{\"module\":\"common\",\"text\":\"已完成\"}";

            MediaCardMessageInfo info = Card(content).Info;

            // The "common" module gives a CommonCommand with no MediaCardInfo, carrying the whole
            // content in CommonCmdInfo.Message.
            Assert.Equal(MessageInfoType.CommonCommand, info.Type);
            Assert.Null(info.MediaCardInfo);
            Assert.True(JToken.DeepEquals(JObject.Parse(content), JObject.Parse(info.CommonCmdInfo.Message)));
        }

        #endregion
    }
}
