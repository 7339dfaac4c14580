/*
 * Checks that the service controller forwards an app operation from one channel client to the main
 * client and passes the main client's answer back to the sender. The test joins the service in two
 * ways. As the main client it uses ChannelClient, whose handler answers with
 * MessageAssembler.ResponseStatus. As the sender it uses a raw TcpClient that speaks the package
 * protocol through LoopbackChannel. Both joins use the fixed port 8346, so the class sits in the
 * Channel8346 collection.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Evritra.Voice.AssistantService;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Message;
using Evritra.Voice.Tests.Channel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Voice.Tests.Service
{
    /// <summary>
    /// The service's controller (009) on the real channel port 8346.
    /// </summary>
    [Collection("Channel8346")]
    public class VoiceServiceTests
    {
        private const int Port = 8346;

        [Fact]
        public void Controller_ForwardsContentForTheMainClient_AndReturnsItsAnswerToTheSender()
        {
            VoiceServiceController.Instance.Initial(null);
            // Answers with the operation's action and target, status OK and the text "done", on
            // the serial it was given.
            ChannelClientMessageHandler mainClient = (message, serial) =>
            {
                JObject operation = JObject.Parse(message);
                ChannelClient.Instance.ResponseMessage(
                    MessageAssembler.ResponseStatus(ServiceType.ServiceTypeUnknown, (string)operation["content"]["action"], (int)ErrorCode.OK, (string)operation["content"]["target"], "done", null), serial);
            };
            try
            {
                ChannelClient.Instance.Start("floatingpoint", "127.0.0.1", Port);
                LoopbackChannel.WaitFor(() => ChannelClient.Instance.State == ChannelState.ChannelConnected);
                ChannelClient.Instance.ChannelMessageEvent += mainClient;

                using (TcpClient sender = new TcpClient("127.0.0.1", Port))
                {
                    NetworkStream stream = sender.GetStream();
                    // The sender registers as a music client and reads the registration answer
                    // before sending anything else.
                    LoopbackChannel.Write(stream, PackageType.Request, 1, "{\"msg\":\"connect\",\"command\":\"register\",\"content\":{\"name\":\"music\",\"type\":\"music\"}}");
                    LoopbackChannel.Read(stream);

                    // The message has no command field; the answer is expected to take its command
                    // from the content's action and its keyword from the target.
                    LoopbackChannel.Write(stream, PackageType.Request, 9, "{\"msg\":\"app\",\"content\":{\"action\":\"openapp\",\"target\":\"notepad\"}}");
                    var (_, serial, body) = LoopbackChannel.Read(stream);
                    // Serial 9 must come back unchanged through both hops, so that the sender can
                    // match the answer to its request.
                    Assert.Equal(9, serial);
                    Assert.Equal("openapp", (string)body["command"]);
                    Assert.Equal("notepad", (string)body["content"]["keyword"]);
                    Assert.Equal(0, (int)body["content"]["status"]);
                }
            }
            finally
            {
                // The handler is removed first, so nothing answers while the service and channel
                // shut down.
                ChannelClient.Instance.ChannelMessageEvent -= mainClient;
                VoiceServiceController.Instance.Unintial();
                LoopbackChannel.Stop();
            }
        }
    }
}
