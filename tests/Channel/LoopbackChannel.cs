using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evritra.Voice.Message;
using Evritra.Voice.ModulePlugin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Voice.Tests.Channel
{
    /// <summary>
    /// Every test that uses the one ChannelServer and ChannelClient of the process runs in this
    /// collection, one at a time. The tests of the service take the real port 8346; the others
    /// start the ChannelServer on a free port first, so ServerMessageController.Initial adds its
    /// register handling to that channel.
    /// </summary>
    [CollectionDefinition("Channel8346")]
    public class Channel8346Collection
    {
    }

    internal static class LoopbackChannel
    {
        /// <summary>
        /// Starts the channel on a free port, then init (ServerMessageController.Initial unless
        /// given) adds the register handling to it.
        /// </summary>
        public static int Start(Func<bool> init = null)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            ChannelServer.Instance.StartChannel("127.0.0.1", port);
            (init ?? (() => ServerMessageController.Instance.Initial()))();
            WaitFor(() => CanConnect(port));
            return port;
        }

        public static void Stop()
        {
            ChannelClient.Instance.Stop();
            ServerMessageController.Instance.Uninitial();
            // The listening thread of this run ends before the next run starts one.
            Thread.Sleep(300);
        }

        public static bool CanConnect(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }
    
        /// <summary>
        /// The register request of a client whose name is its type.
        /// </summary>
        public static string Register(string type)
        {
            return new JObject
            {
                { "msg", "connect" }, { "command", "register" },
                { "content", new JObject { { "name", type }, { "type", type } } },
            }.ToString();
        }

        /// <summary>
        /// A raw package on the channel, as a client without ChannelClient sends it.
        /// </summary>
        public static void Write(NetworkStream stream, PackageType type, ushort serial, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            byte[] package = ChannelPackage.PackageBuffer((byte)type, serial, body, body.Length);
            stream.Write(package, 0, package.Length);
        }

        public static (PackageType type, ushort serial, JObject body) Read(NetworkStream stream)
        {
            stream.ReadTimeout = 10000;
            ChannelPackageHeader hdr = ChannelPackage.GetHeader(ReadExactly(stream, ChannelPackage.HeaderSize));
            Assert.Equal(ChannelPackage.PACK_FLAG, hdr.flag);
            byte[] body = ReadExactly(stream, hdr.contentLength);
            return ((PackageType)hdr.type, hdr.serialnum, JObject.Parse(Encoding.UTF8.GetString(body)));
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) throw new IOException("closed");
                read += n;
            }
            return buffer;
        }
    }
}
