// Stand-in for the speech recognizer and cloud language understanding (a host) that produce the
// intents: connects to the service's channel, submits one DCCS result as the Cognition
// ClientMessage and prints the SkillIntentCallback that comes back.
// It registers as "music", so the main client's place ("floatingpoint") stays free.
using System;
using System.IO;
using System.Threading;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Message;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.FrontEnd
{
    static class Program
    {
        /// <summary>
        /// IntentFrontEnd.exe (intent.json | '{"Version":"2.0","Module":..,"Action":..}') [port]
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: IntentFrontEnd.exe (intent.json | 'intent json') [port]");
                return 2;
            }

            JObject intent = JObject.Parse(File.Exists(args[0]) ? File.ReadAllText(args[0]) : args[0]);
            int port = args.Length > 1 ? int.Parse(args[1]) : 8346;

            ChannelClient client = ChannelClient.Instance;
            client.MessageTimeout = 40000;
            client.ChannelMessageEvent += (message, serial) => Console.WriteLine("service asks: " + message);
            client.Start("music", "127.0.0.1", port);
            for (int i = 0; i < 50 && client.State != ChannelState.ChannelConnected; i++)
            {
                Thread.Sleep(100);
            }
            if (client.State != ChannelState.ChannelConnected)
            {
                Console.Error.WriteLine("no service on 127.0.0.1:" + port + " (" + client.State + ")");
                return 1;
            }

            ClientMessage request = new ClientMessage
            {
                Version = (string)intent["Version"] ?? "2.0",
                Msg = ServiceMessages.Cognition.ToString(),
                Command = CognitionCommand.Cognition_Intent.ToString(),
                Content = new ContentData { Name = (string)intent["Module"], ContentType = typeof(DCCSResponseData), Content = intent },
            };

            string answer = null;
            ManualResetEvent done = new ManualResetEvent(false);
            client.SendMessage(JsonConvert.SerializeObject(request), (reason, msg) =>
            {
                answer = reason == MsgFinishReason.OK ? msg : null;
                done.Set();
            });
            done.WaitOne();
            client.Stop();

            if (answer == null)
            {
                Console.Error.WriteLine("no answer from the service");
                return 1;
            }
            Console.WriteLine(JToken.Parse(answer).ToString(Formatting.Indented));
            return 0;
        }
    }
}
