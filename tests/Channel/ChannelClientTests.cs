/*
 * Drives the process's single ChannelClient against a ChannelServer that LoopbackChannel starts on
 * a free loopback port, with ServerMessageController on the service side. The cases covered are
 * registration, matching answers to concurrent requests, server pushes on serial 0, requests the
 * client answers, timeouts, refusal while stopped, reconnecting after the service drops the
 * connection, and a refused registration name. Client and server are shared singletons, so each
 * test stops the channel and removes its handlers in finally blocks.
 */
using System;
using System.Threading;
using Evritra.Voice.Common;
using Evritra.Voice.Message;
using Evritra.Voice.ModulePlugin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Voice.Tests.Channel
{
    /// <summary>
    /// The client side of the channel (Evritra.Voice.Message) against the service's ChannelServer.
    /// </summary>
    [Collection("Channel8346")]
    public class ChannelClientTests
    {
        private static ChannelClient Client => ChannelClient.Instance;

        /// <summary>
        /// The 10 s MessageTimeout is set before each start because the timeout test lowers the
        /// same instance's timeout to 300 ms. WaitFor then polls until the state reaches
        /// ChannelConnected, or fails after its default 5 s.
        /// </summary>
        private static void Connect(int port, string name = "floatingpoint")
        {
            Client.MessageTimeout = 10000;
            Client.Start(name, "127.0.0.1", port);
            LoopbackChannel.WaitFor(() => Client.State == ChannelState.ChannelConnected);
        }

        [Fact]
        public void Client_RegistersAndExchangesRequestsAnswersAndPushesWithTheService()
        {
            int port = LoopbackChannel.Start();
            // This service-side handler answers every request with the type it came from and the
            // request's "n". That lets each answer be matched to the request that caused it.
            MessageEventHanler answer = (type, message, serial) =>
                ServerMessageController.Instance.ResponseMessage("{\"to\":\"" + type + "\",\"n\":" + JObject.Parse(message)["n"] + "}", type, serial);
            ServerMessageController.Instance.MessageEvent += answer;
            try
            {
                Connect(port);
                Assert.True(ServerMessageController.Instance.IsClientRegistered(ClientType.FloatingPoint));

                // Two requests in flight: each callback gets the answer to its own request.
                JObject first = null, second = null;
                // The count is 2, so Wait returns true only after both callbacks have signalled.
                CountdownEvent answered = new CountdownEvent(2);
                // Both callbacks signal whatever the finish reason but keep the body only on OK,
                // so a failed request shows up as a null JObject at the asserts instead of a hang.
                Assert.True(Client.SendMessage("{\"n\":1}", (r, m) => { if (r == MsgFinishReason.OK) first = JObject.Parse(m); answered.Signal(); }));
                Assert.True(Client.SendMessage("{\"n\":2}", (r, m) => { if (r == MsgFinishReason.OK) second = JObject.Parse(m); answered.Signal(); }));
                Assert.True(answered.Wait(5000));
                Assert.Equal(1, (int)first["n"]);
                Assert.Equal(2, (int)second["n"]);
                // "to" holds the enum name the handler was given, so parsing it back checks which
                // client type the service saw.
                Assert.Equal(ClientType.FloatingPoint, (ClientType)Enum.Parse(typeof(ClientType), (string)first["to"]));

                // A push without a callback and a request the client answers on its serial.
                string pushed = null;
                // It starts at 99, not 0, so the assert proves the push really arrived with serial
                // 0 rather than leaving the field untouched.
                ushort pushedSerial = 99;
                ChannelClientMessageHandler onMessage = (m, s) =>
                {
                    // Serial 0 is a push that takes no answer. Any other serial is a request,
                    // answered through ResponseMessage on that serial with the received JSON
                    // wrapped in "echo".
                    if (s == 0) { pushed = m; pushedSerial = s; }
                    else Client.ResponseMessage("{\"echo\":" + m + "}", s);
                };
                Client.ChannelMessageEvent += onMessage;
                try
                {
                    Assert.True(ServerMessageController.Instance.SendMessage("{\"push\":1}", ClientType.FloatingPoint, null, false));
                    LoopbackChannel.WaitFor(() => pushed != null);
                    Assert.Equal(0, pushedSerial);

                    string reply = null;
                    ManualResetEvent done = new ManualResetEvent(false);
                    // The request {"ask":5} should come back as {"echo":{"ask":5}} through the
                    // onMessage handler above.
                    ServerMessageController.Instance.SendMessage("{\"ask\":5}", ClientType.FloatingPoint, (r, m) => { reply = m; done.Set(); }, false);
                    Assert.True(done.WaitOne(5000));
                    Assert.Equal(5, (int)JObject.Parse(reply)["echo"]["ask"]);
                }
                finally
                {
                    Client.ChannelMessageEvent -= onMessage;
                }
            }
            finally
            {
                ServerMessageController.Instance.MessageEvent -= answer;
                LoopbackChannel.Stop();
            }
        }

        [Fact]
        public void Client_CancelsAnUnansweredRequestAfterItsTimeout_AndRefusesToSendWhileDisconnected()
        {
            // With the client stopped, SendMessage refuses at once and returns false.
            Assert.False(Client.SendMessage("{}", (r, m) => { }));

            int port = LoopbackChannel.Start();
            try
            {
                Connect(port);
                // The timeout is lowered only after connecting. No MessageEvent handler answers on
                // the service here, so the request stays unanswered.
                Client.MessageTimeout = 300;
                MsgFinishReason reason = MsgFinishReason.OK;
                string msg = "unset";
                ManualResetEvent done = new ManualResetEvent(false);
                Assert.True(Client.SendMessage("{\"n\":1}", (r, m) => { reason = r; msg = m; done.Set(); }));
                Assert.True(done.WaitOne(5000));
                // An unanswered request ends with Cancel and a null message after about 300 ms;
                // the 5 s wait only bounds the test.
                Assert.Equal(MsgFinishReason.Cancel, reason);
                Assert.Null(msg);
            }
            finally
            {
                LoopbackChannel.Stop();
            }
        }

        [Fact]
        public void Client_ConnectsAgainWhenTheServiceComesBack_AndStopsOnARefusedName()
        {
            // The service's end of the connection, which closes when the service's process ends.
            ClientContext served = null;
            // Keeps the service's ClientContext from TcpConnect so the test can close the
            // service's end of the socket itself.
            ChannelNotifyEventHanler onConnect = (evt, data) => { if (evt == ChannelEvent.TcpConnect) served = (ClientContext)data; };
            ChannelServer.Instance.ChannelNotifyEvent += onConnect;
            int port = LoopbackChannel.Start();
            try
            {
                Connect(port);

                // Uninitial followed by closing the socket makes the service go away from the
                // client's point of view.
                ServerMessageController.Instance.Uninitial();
                served.Client.Close();
                LoopbackChannel.WaitFor(() => Client.State != ChannelState.ChannelConnected);
                // As in LoopbackChannel.Stop, this pause lets the old listening thread end before
                // a new one binds the same port.
                Thread.Sleep(300);
                // The channel is restarted before Initial so that Initial adds its register
                // handling to this new channel.
                ChannelServer.Instance.StartChannel("127.0.0.1", port);
                ServerMessageController.Instance.Initial();

                // The client connects again after its reconnect interval of 5 seconds.
                LoopbackChannel.WaitFor(() => Client.State == ChannelState.ChannelConnected, 10000);
                Assert.True(ServerMessageController.Instance.IsClientRegistered(ClientType.FloatingPoint));

                // After Stop, a start with the name "nobody" is refused by the service, and the
                // state settles on ChannelRegisterFailed.
                Client.Stop();
                Client.Start("nobody", "127.0.0.1", port);
                LoopbackChannel.WaitFor(() => Client.State == ChannelState.ChannelRegisterFailed);
            }
            finally
            {
                ChannelServer.Instance.ChannelNotifyEvent -= onConnect;
                LoopbackChannel.Stop();
            }
        }
    }
}
