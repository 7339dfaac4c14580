using System;
using System.Net.Sockets;
using System.Reflection;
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
    /// The service (009) as it runs: started and stopped by the service host's controls, on the
    /// real channel port 8346 (the only test class that takes it).
    /// </summary>
    [Collection("Channel8346")]
    public class VoiceServiceTests
    {
        private const int Port = 8346;

        /// <summary>
        /// A control as the service host sends it (0 start, 1 stop) to ServiceWrapper's callback.
        /// </summary>
        private static void Control(uint control, string param = null)
        {
            Assembly service = typeof(VoiceServiceController).Assembly;
            Type wrapper = service.GetType("Evritra.Voice.VoiceAssistantService.ServiceWrapper");
            Activator.CreateInstance(wrapper, true);
            wrapper.GetMethod("ServiceCtrlHandler", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { control, 0u, param });
        }

        private static string Intent(string module, string action)
        {
            return JsonConvert.SerializeObject(new ClientMessage
            {
                Msg = "Cognition",
                Command = "Cognition_Intent",
                Content = new ContentData
                {
                    ContentType = typeof(DCCSResponseData),
                    Content = new DCCSResponseData { Version = "2.0", Module = module, Action = action, Properties = new PropertyData[0] },
                },
            });
        }

        [Fact]
        public void Service_RegistersAClient_AnswersItsIntentOnItsSerial_AndClosesTheChannelOnStop()
        {
            Control(0, "test");
            try
            {
                ChannelClient.Instance.Start("music", "127.0.0.1", Port);
                LoopbackChannel.WaitFor(() => ChannelClient.Instance.State == ChannelState.ChannelConnected);

                string answer = null;
                ManualResetEvent done = new ManualResetEvent(false);
                Assert.True(ChannelClient.Instance.SendMessage(Intent("TranslationAssist", "LaunchTranslation"), (r, m) => { answer = m; done.Set(); }));
                Assert.True(done.WaitOne(10000));
                SkillIntentCallback callback = JsonConvert.DeserializeObject<SkillIntentCallback>(answer);
                Assert.Equal(ProcessResult.Success, callback.Result);
                Assert.Equal("ActivateTranslation", callback.Action.ActionName);
                Assert.Equal("True", callback.Action.ActionData);
            }
            finally
            {
                Control(1);
            }

            Assert.False(LoopbackChannel.CanConnect(Port));
            LoopbackChannel.Stop();
        }

        [Fact]
        public void Controller_ForwardsContentForTheMainClient_AndReturnsItsAnswerToTheSender()
        {
            VoiceServiceController.Instance.Initial(null);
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
                    LoopbackChannel.Write(stream, PackageType.Request, 1, "{\"msg\":\"connect\",\"command\":\"register\",\"content\":{\"name\":\"music\",\"type\":\"music\"}}");
                    LoopbackChannel.Read(stream);

                    LoopbackChannel.Write(stream, PackageType.Request, 9, "{\"msg\":\"app\",\"content\":{\"action\":\"openapp\",\"target\":\"notepad\"}}");
                    var (_, serial, body) = LoopbackChannel.Read(stream);
                    Assert.Equal(9, serial);
                    Assert.Equal("openapp", (string)body["command"]);
                    Assert.Equal("notepad", (string)body["content"]["keyword"]);
                    Assert.Equal(0, (int)body["content"]["status"]);
                }
            }
            finally
            {
                ChannelClient.Instance.ChannelMessageEvent -= mainClient;
                VoiceServiceController.Instance.Unintial();
                LoopbackChannel.Stop();
            }
        }
    }
}
