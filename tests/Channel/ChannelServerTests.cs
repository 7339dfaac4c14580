/*
 * Starts the service's channel through LoopbackChannel and speaks to it as a raw TCP client,
 * writing and reading framed packages by hand. The tests cover registration by name, a second
 * registration under the same name, recovery after a header with an oversized length, and matching
 * of requests and answers by serial number in both directions. Each test stops the channel in
 * finally. Membership in the shared collection keeps xUnit from running these tests in parallel
 * with others on the same fixed port.
 */
using System.Net.Sockets;
using System.Threading;
using Evritra.Voice.Common;
using Evritra.Voice.Message;
using Evritra.Voice.ModulePlugin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Voice.Tests.Channel
{
    /// <summary>
    /// The service's side of the channel (007) spoken to with raw packages on loopback.
    /// </summary>
    [Collection("Channel8346")]
    public class ChannelServerTests
    {
        /// <summary>
        /// A known name is accepted with errcode "0" and the three feature flags set. An unknown
        /// name gets "failed" with "11101" and is not registered. Either way the answer echoes the
        /// request's serial number 7.
        /// </summary>
        [Theory]
        [InlineData("floatingpoint", ClientType.FloatingPoint, "success", "0")]
        [InlineData("nobody", ClientType.Unknown, "failed", "11101")]
        public void Register_AcceptsTheKnownClientNamesWithTheServiceFlags_AndRefusesOthers(string name, ClientType type, string result, string errcode)
        {
            int port = LoopbackChannel.Start();
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    LoopbackChannel.Write(stream, PackageType.Request, 7, LoopbackChannel.Register(name));

                    var answer = LoopbackChannel.Read(stream);
                    Assert.Equal(PackageType.Response, answer.type);
                    Assert.Equal(7, answer.serial);
                    Assert.Equal("register", (string)answer.body["command"]);
                    Assert.Equal(result, (string)answer.body["content"]["result"]);
                    Assert.Equal(errcode, (string)answer.body["content"]["errcode"]);
                    if (result == "success")
                    {
                        Assert.True((bool)answer.body["content"]["data"]["cognitiveenabled"]);
                        Assert.True((bool)answer.body["content"]["data"]["translationenabled"]);
                        Assert.True((bool)answer.body["content"]["data"]["dictationenabled"]);
                    }
                    Assert.Equal(result == "success", ServerMessageController.Instance.IsClientRegistered(type));
                }
            }
            finally
            {
                LoopbackChannel.Stop();
            }
        }

        [Fact]
        public void AClientThatRegistersAgain_StaysRegistered_WhenItsOldConnectionCloses()
        {
            int port = LoopbackChannel.Start();
            ManualResetEvent oldLeft = new ManualResetEvent(false);
            // Only the ClientLogout notification matters; it marks the moment the service has
            // handled the old connection closing.
            NotifyEventHanler onLogout = (notify, type, ctx, n) => { if (notify == MessageNotify.ClientLogout) oldLeft.Set(); };
            ServerMessageController.Instance.NotifyEvent += onLogout;
            try
            {
                using (TcpClient again = new TcpClient("127.0.0.1", port))
                {
                    // The old connection registers first and the new one second, both under
                    // "floatingpoint"; leaving this block closes only the old one.
                    using (TcpClient old = new TcpClient("127.0.0.1", port))
                    {
                        LoopbackChannel.Write(old.GetStream(), PackageType.Request, 1, LoopbackChannel.Register("floatingpoint"));
                        LoopbackChannel.Read(old.GetStream());
                        LoopbackChannel.Write(again.GetStream(), PackageType.Request, 1, LoopbackChannel.Register("floatingpoint"));
                        LoopbackChannel.Read(again.GetStream());
                    }
                    // Waits up to 5 seconds for the logout before checking that the newer
                    // connection still holds the registration.
                    Assert.True(oldLeft.WaitOne(5000));
                    Assert.True(ServerMessageController.Instance.IsClientRegistered(ClientType.FloatingPoint));
                }
            }
            finally
            {
                ServerMessageController.Instance.NotifyEvent -= onLogout;
                LoopbackChannel.Stop();
            }
        }

        [Fact]
        public void AHeaderClaimingMoreThanThePackageLimit_IsDropped_AndTheNextPackageIsAnswered()
        {
            int port = LoopbackChannel.Start();
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    // A valid package with 16 content bytes, so only the length field below is
                    // made wrong.
                    byte[] huge = ChannelPackage.PackageBuffer((byte)PackageType.Request, 1, new byte[16], 16);
                    // Overwrites the 4 bytes at offset 4, where this test places the header's
                    // content length, with one more than the limit.
                    System.BitConverter.GetBytes(ChannelPackage.MAX_CONTENT_LENGTH + 1).CopyTo(huge, 4);
                    stream.Write(huge, 0, huge.Length);
                    // Gives the service time to read and discard the bad package before the next
                    // one arrives.
                    Thread.Sleep(500);

                    LoopbackChannel.Write(stream, PackageType.Request, 2, LoopbackChannel.Register("floatingpoint"));
                    // An answer carrying serial number 2 shows the service kept the connection and
                    // read the next package as a fresh one.
                    Assert.Equal(2, LoopbackChannel.Read(stream).serial);
                }
            }
            finally
            {
                LoopbackChannel.Stop();
            }
        }

        [Fact]
        public void Plugin_MatchesRequestsAndAnswersBySerialNumber_BothWays()
        {
            ModulePlugin.ModulePlugin plugin = new ModulePlugin.ModulePlugin();
            // The plugin joins the running channel: its own start of port 8346 is refused.
            int port = LoopbackChannel.Start(plugin.Init);
            // Echoes the request's "n" back under the request's own serial number, so each answer
            // shows which request it belongs to.
            plugin.PluginMessageEvent += (sender, e) =>
                plugin.ResponseMessage("{\"echo\":" + JObject.Parse(e.Message)["n"] + "}", e.Clienttype, e.Serialnum);
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    LoopbackChannel.Write(stream, PackageType.Request, 3, LoopbackChannel.Register("floatingpoint"));
                    LoopbackChannel.Read(stream);

                    // The client asks twice; each answer carries its request's serial number.
                    LoopbackChannel.Write(stream, PackageType.Request, 41, "{\"msg\":\"m\",\"command\":\"c\",\"n\":41}");
                    LoopbackChannel.Write(stream, PackageType.Request, 42, "{\"msg\":\"m\",\"command\":\"c\",\"n\":42}");
                    // The two answers are read without assuming order; each echo must equal its
                    // own serial, 41 or 42.
                    for (int i = 0; i < 2; i++)
                    {
                        var answer = LoopbackChannel.Read(stream);
                        Assert.Equal(PackageType.Response, answer.type);
                        Assert.Equal(answer.serial, (int)answer.body["echo"]);
                    }

                    // The service asks; the client's answer reaches the callback of that request.
                    string reply = null;
                    MsgFinishReason reason = MsgFinishReason.Cancel;
                    ManualResetEvent done = new ManualResetEvent(false);
                    Assert.True(plugin.SendMessage("{\"ask\":1}", ClientType.ClientSkills, (r, m) => { reason = r; reply = m; done.Set(); }, false));
                    var request = LoopbackChannel.Read(stream);
                    Assert.Equal(PackageType.Request, request.type);
                    // Nonzero because serial number 0 marks a request that expects no answer.
                    Assert.NotEqual(0, request.serial);
                    // The client answers with the same serial number, which is how the plugin
                    // finds the callback.
                    LoopbackChannel.Write(stream, PackageType.Response, request.serial, "{\"answer\":1}");
                    Assert.True(done.WaitOne(5000));
                    Assert.Equal(MsgFinishReason.OK, reason);
                    Assert.Equal(1, (int)JObject.Parse(reply)["answer"]);
                }
            }
            finally
            {
                plugin.UnInit();
                LoopbackChannel.Stop();
            }
        }
    }
}
