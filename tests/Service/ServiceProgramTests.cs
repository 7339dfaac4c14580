/*
 * Runs the service executable under mono as a separate process, drives it through its arguments
 * and standard input, and talks to its channel on port 8346 with LoopbackChannel. Start sets the
 * working directory and the SERVICEAGENT_DIR variable that install and uninstall use, and
 * redirects input and output. WaitUntilRunning reads output until the service reports it is
 * running; only then do tests connect, and each ends the process with a stop line. The last test
 * instead starts the controller inside the test process, pointed at a temporary install path
 * holding a script that records its launch arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evritra.Voice.AssistantService;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.Message;
using Evritra.Voice.Tests.Channel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace Evritra.Voice.Tests.Service
{
    /// <summary>
    /// The service program as the README runs it: VoiceAssistantService.exe under Mono with the
    /// service host stand-in (install, uninstall, the power and session controls), and its
    /// launch of the main client on demand.
    /// </summary>
    [Collection("Channel8346")]
    public class ServiceProgramTests
    {
        /// <summary>
        /// The channel's fixed port. The collection shares it with the channel tests so they never
        /// run at once.
        /// </summary>
        private const int Port = 8346;

        private static Process Start(string arguments, string serviceAgentDir = null)
        {
            var info = new ProcessStartInfo("mono", "VoiceAssistantService.exe " + arguments)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Set to an empty value when no directory is given, so an inherited value never
            // reaches the service.
            info.EnvironmentVariables["SERVICEAGENT_DIR"] = serviceAgentDir ?? string.Empty;
            return Process.Start(info);
        }

        private static string Run(string arguments, string serviceAgentDir)
        {
            using (Process service = Start(arguments, serviceAgentDir))
            {
                // Reads all output first, which returns only when the process closes its output,
                // then allows 30 seconds for the exit.
                string output = service.StandardOutput.ReadToEnd();
                Assert.True(service.WaitForExit(30000));
                return output;
            }
        }

        private static void WaitUntilRunning(Process service)
        {
            string line;
            do
            {
                // A null line means the output ended, so the service exited before reporting it
                // was running, and the test fails.
                line = service.StandardOutput.ReadLine();
                Assert.NotNull(line);
            } while (!line.StartsWith("QUATAVIKService: running"));
        }

        [Fact]
        public void Service_AnswersARegisteredClientsIntentOnItsSerial_AndClosesTheChannelOnStop()
        {
            string intent = JsonConvert.SerializeObject(new ClientMessage
            {
                Msg = "Cognition",
                Command = "Cognition_Intent",
                Content = new ContentData
                {
                    ContentType = typeof(DCCSResponseData),
                    Content = new DCCSResponseData { Version = "2.0", Module = "TranslationAssist", Action = "LaunchTranslation", Properties = new PropertyData[0] },
                },
            });
            using (Process service = Start(string.Empty))
            {
                service.StandardInput.AutoFlush = true;
                WaitUntilRunning(service);
                // Reporting running is followed by a wait until the port actually accepts a
                // connection.
                LoopbackChannel.WaitFor(() => LoopbackChannel.CanConnect(Port));
                using (TcpClient client = new TcpClient("127.0.0.1", Port))
                {
                    NetworkStream stream = client.GetStream();
                    // Registers as music and reads the register answer before sending anything
                    // else.
                    LoopbackChannel.Write(stream, PackageType.Request, 1, LoopbackChannel.Register("music"));
                    LoopbackChannel.Read(stream);
                    LoopbackChannel.Write(stream, PackageType.Request, 5, intent);

                    var (_, serial, body) = LoopbackChannel.Read(stream);
                    // The answer carries serial 5, the intent's own serial.
                    Assert.Equal(5, serial);
                    SkillIntentCallback callback = body.ToObject<SkillIntentCallback>();
                    Assert.Equal(ProcessResult.Success, callback.Result);
                    Assert.Equal("ActivateTranslation", callback.Action.ActionName);
                    Assert.Equal("True", callback.Action.ActionData);

                    // The same intent with the other action must give the opposite ActionData.
                    LoopbackChannel.Write(stream, PackageType.Request, 6, intent.Replace("LaunchTranslation", "ExitTranslation"));
                    callback = LoopbackChannel.Read(stream).body.ToObject<SkillIntentCallback>();
                    Assert.Equal(ProcessResult.Success, callback.Result);
                    Assert.Equal("False", callback.Action.ActionData);
                }
                // A stop line ends the service. Afterwards the port must refuse connections, which
                // shows the channel was closed.
                service.StandardInput.WriteLine("stop");
                Assert.True(service.WaitForExit(10000));
            }
            Assert.False(LoopbackChannel.CanConnect(Port));
        }

        [Fact]
        public void Install_RecordsTheService_AndUninstallRemovesItOnce()
        {
            // A fresh directory for each run, so a registration left by another run cannot make
            // install pass.
            string dir = Path.Combine(Path.GetTempPath(), "serviceagent-" + Guid.NewGuid().ToString("N"));
            string registration = Path.Combine(dir, "QUATAVIKService");
            try
            {
                Run("/install", dir);
                Assert.True(File.Exists(registration));

                Assert.Contains("Uninstall Success", Run("/uninstall", dir));
                Assert.False(File.Exists(registration));
                // With the registration already removed, a second uninstall reports failure.
                Assert.Contains("Uninstall Failed", Run("/uninstall", dir));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Another program holds the port while the service starts, so its channel cannot listen
        /// and would try again only after 10 s; a resume or an unlock has it check at once.
        /// </summary>
        [Theory]
        [InlineData("power 18")]
        [InlineData("session 8")]
        public void ResumeAndUnlock_ReopenTheChannelThatCouldNotListen(string control)
        {
            var holder = new TcpListener(IPAddress.Loopback, Port);
            holder.Start();
            using (Process service = Start(string.Empty))
            {
                service.StandardInput.AutoFlush = true;
                try
                {
                    WaitUntilRunning(service);
                    // Holds the port one second longer, so the service's channel tries to listen
                    // while the port is taken.
                    Thread.Sleep(1000);
                    holder.Stop();

                    // The control line is sent with the port free. It must make the channel listen
                    // without waiting for its own retry.
                    service.StandardInput.WriteLine(control);

                    LoopbackChannel.WaitFor(() => LoopbackChannel.CanConnect(Port));
                }
                finally
                {
                    // Frees the port and ends the service by its stop line, killing it if it has
                    // not exited within 10 seconds, so the next test can use the port.
                    holder.Stop();
                    service.StandardInput.WriteLine("stop");
                    if (!service.WaitForExit(10000))
                    {
                        service.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Content for the main client while it is not connected starts the floating point of the
        /// PC manager that holds it (widget\SpeedBall.exe under EvritraInstallPath), and reaches
        /// it once it registers.
        /// </summary>
        [Fact]
        public void ContentForTheMainClient_StartsTheFloatingPoint_AndReachesItOnceRegistered()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pcmanager-" + Guid.NewGuid().ToString("N"));
            string ball = Path.Combine(dir, "widget", "SpeedBall.exe");
            string launched = ball + ".args";
            Directory.CreateDirectory(Path.GetDirectoryName(ball));
            // The executable at the expected path is a shell script that writes its arguments to
            // launched. The test reads that file to see how it was started.
            File.WriteAllText(ball, "#!/bin/sh\necho \"$@\" > \"" + launched + "\"\n");
            Process.Start("chmod", "+x " + ball).WaitForExit();
            RegistryKey pcManager = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\PcManager");
            // The previous install path is saved and restored in finally, or deleted if there was
            // none.
            object installPath = pcManager.GetValue("EvritraInstallPath");
            pcManager.SetValue("EvritraInstallPath", dir);
            // Starts the controller inside this process, so its channel listens on the fixed port.
            VoiceServiceController.Instance.Initial(null);
            try
            {
                LoopbackChannel.WaitFor(() => LoopbackChannel.CanConnect(Port));
                using (TcpClient sender = new TcpClient("127.0.0.1", Port))
                using (TcpClient mainClient = new TcpClient())
                {
                    NetworkStream stream = sender.GetStream();
                    LoopbackChannel.Write(stream, PackageType.Request, 1, LoopbackChannel.Register("music"));
                    LoopbackChannel.Read(stream);
                    // A request with serial 9 for the main client, sent while no floatingpoint
                    // client is registered.
                    LoopbackChannel.Write(stream, PackageType.Request, 9, "{\"msg\":\"app\",\"content\":{\"action\":\"openapp\",\"target\":\"notepad\"}}");

                    // The script must have been started with exactly the expected single argument.
                    // echo ends that output with a newline.
                    LoopbackChannel.WaitFor(() => File.Exists(launched) && File.ReadAllText(launched) == "quatavik\n");

                    mainClient.Connect("127.0.0.1", Port);
                    NetworkStream main = mainClient.GetStream();
                    LoopbackChannel.Write(main, PackageType.Request, 1, LoopbackChannel.Register("floatingpoint"));
                    LoopbackChannel.Read(main);
                    // After registering, the main client receives the held content as a request.
                    var (_, serial, body) = LoopbackChannel.Read(main);
                    Assert.Equal("notepad", (string)body["content"]["target"]);
                    LoopbackChannel.Write(main, PackageType.Response, serial, "{\"result\":true}");
                    // The main client's answer is passed back to the sender on the original serial
                    // 9.
                    Assert.Equal(9, LoopbackChannel.Read(stream).serial);
                }
            }
            finally
            {
                VoiceServiceController.Instance.Unintial();
                LoopbackChannel.Stop();
                if (installPath == null) pcManager.DeleteValue("EvritraInstallPath");
                else pcManager.SetValue("EvritraInstallPath", installPath);
                Directory.Delete(dir, true);
            }
        }
    }
}
