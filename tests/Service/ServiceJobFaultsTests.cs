/*
 * Exercises the service under faults: a speech session whose main client drops off the channel,
 * and the speaker and microphone skills on a machine without an audio device or a beamforming
 * microphone. A second class checks the main client's not-found answers for a layout and for a
 * music request. The session test speaks the channel protocol by hand on port 8346 through
 * StartTranslation, and points EVRITRA_SPEECH_MIC at a temporary text file. The skill tests go
 * through Perform, which builds a version 2.0 intent and passes it to
 * ServiceSkillModuleTests.Perform.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.AssistantService;
using Evritra.Voice.Client.SkillModules;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.Message;
using Evritra.Voice.ModulePlugin;
using Evritra.Voice.Service.SkillModules;
using Evritra.Voice.Tests.Channel;
using Evritra.Voice.Tests.Common;
using Evritra.Voice.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritra.Voice.Tests.Service
{
    /// <summary>
    /// The service's speech sessions over the channel, and its audio skills on this machine, which has
    /// no audio device and no beamforming microphone.
    /// </summary>
    [Collection("Channel8346")]
    public class ServiceJobFaultsTests
    {
        private static SkillModuleResult Perform(string module, string action, params PropertyData[] properties)
        {
            // Version 2.0 is needed because the parse in ServiceSkillModuleTests.Perform refuses
            // intents of any other version.
            return ServiceSkillModuleTests.Perform(new DCCSResponseData { Version = "2.0", Module = module, Action = action, Properties = properties });
        }

        /// <summary>
        /// The main client registers and starts a translation; returns the status the service pushes
        /// (after any Stopped of the session that ended when it left).
        /// </summary>
        private static JToken StartTranslation(NetworkStream stream)
        {
            // Registers as floatingpoint and reads the registration answer, so that the next read
            // is about the translation.
            LoopbackChannel.Write(stream, PackageType.Request, 1, "{\"msg\":\"connect\",\"command\":\"register\",\"content\":{\"name\":\"fp\",\"type\":\"floatingpoint\"}}");
            LoopbackChannel.Read(stream);
            var request = new TranslationRequestData { Source = InputSourceType.MIC, FromLanguage = "english", ToLanguage = "chinese" };
            LoopbackChannel.Write(stream, PackageType.Request, 2, JsonConvert.SerializeObject(new ClientMessage
            {
                Msg = "Translation",
                Command = "Translation_Start",
                Content = new ContentData { ContentType = typeof(TranslationRequestData), Content = request },
            }));
            // The service may first push Stopped for the session that ended when the previous
            // client left; those pushes are skipped until another status arrives.
            JToken status;
            do
            {
                status = LoopbackChannel.Read(stream).body["Content"]["Content"];
            }
            while ((int)status["Status"] == (int)EngineTranslationStatus.Stopped);
            return status;
        }

        [Fact]
        public void ASpeechSession_EndsWhenItsClientLeavesTheChannel_SoTheClientCanStartAgain()
        {
            // The variable is set before Initial, and the file is deleted in finally.
            string mic = Path.GetTempFileName();
            File.WriteAllText(mic, "hello world");
            Environment.SetEnvironmentVariable("EVRITRA_SPEECH_MIC", mic);
            VoiceServiceController.Instance.Initial(null);
            try
            {
                // The service opens port 8346 asynchronously, so the test connects only once a
                // connection succeeds.
                LoopbackChannel.WaitFor(() => LoopbackChannel.CanConnect(8346));
                using (TcpClient first = new TcpClient("127.0.0.1", 8346))
                {
                    // Leaving this block disposes the first client, which drops its connection
                    // while its translation is running.
                    Assert.Equal((int)EngineTranslationStatus.Started, (int)StartTranslation(first.GetStream())["Status"]);
                }
                // The second start must come after the service has handled the disconnect, which
                // is shown by the registration going away.
                LoopbackChannel.WaitFor(() => !ServerMessageController.Instance.IsClientRegistered(ClientType.FloatingPoint));

                using (TcpClient again = new TcpClient("127.0.0.1", 8346))
                {
                    JToken status = StartTranslation(again.GetStream());
                    // No error message and a Started status show that the ended session does not
                    // block a new one.
                    Assert.Null((string)status["ErrorMsg"]);
                    Assert.Equal((int)EngineTranslationStatus.Started, (int)status["Status"]);
                }
            }
            finally
            {
                VoiceServiceController.Instance.Unintial();
                LoopbackChannel.Stop();
                File.Delete(mic);
            }
        }

        [Fact]
        public void SpeakerAndMicrophone_WithNoAudioDevice_GiveTheirFailureAnswers()
        {
            // With no audio device, the speaker answers NotSupported while the microphone below
            // answers Failed; both use the Unsupported text.
            SkillModuleResult volume = Perform("Speaker", "SetVolume", new PropertyData { Key = PropertyNames.TargetValue, Values = new[] { "40" } });
            Assert.Equal(ProcessResult.NotSupported, volume.Result);
            Assert.Equal(SpeechStrings.Unsupported, volume.Response);

            SkillModuleResult unmute = Perform("Microphone", "Unmute");
            Assert.Equal(ProcessResult.Failed, unmute.Result);
            Assert.Equal(SpeechStrings.Unsupported, unmute.Response);
        }

        [Fact]
        public void SetBeamforming_IsNotSupported_WithNoBeamformingMicrophone()
        {
            // Without a beamforming microphone the answer is Failed, with a beamforming-specific
            // text rather than the general Unsupported one.
            SkillModuleResult result = Perform("Microphone", "SetBeamforming", new PropertyData { Key = PropertyNames.BeamformingMode, Values = new[] { "Normal" } });

            Assert.Equal(ProcessResult.Failed, result.Result);
            Assert.Equal(SpeechStrings.Microphone_Beamforming_NotSupported, result.Response);
        }
    }

    /// <summary>
    /// The main client's skills that answer that what was asked for is not there.
    /// </summary>
    [Collection("EvritraPaths")]
    public class ClientSkillNotFoundTests
    {
        [Fact]
        public void LayoutAndMusic_NameWhatWasAskedFor()
        {
            // KeptFile puts the window layouts file back when the block ends; the EvritraPaths
            // collection keeps tests that use those paths from running together.
            using (new KeptFile(Paths.WindowLayoutsFilename))
            {
                LayoutManager.Instance.Initialize("en");
                ClientSkillModuleController controller = ClientSkillModuleController.Instance;
                controller.Initial();

                var layout = new DCCSResponseData { Version = "2.0", Module = "DesktopLayout", Action = "LoadLayout", Properties = new[] { new PropertyData { Key = "LayoutName", Values = new[] { "Holiday" } } } };
                // The name asked for, "Holiday", is expected back in lower case as "holiday" in
                // the no-layout text.
                Assert.Equal(string.Format(SpeechStrings.WindowManagement_NoLayout, "holiday"), controller.PerformIntent(controller.GetSkillModule("DesktopLayout"), layout).Response);

                // No music app takes the kugou-uwp: link here.
                var music = new DCCSResponseData { Version = "2.0", Module = "Music", Action = "PlayMusic", Properties = new[] { new PropertyData { Key = "singerName", Values = new[] { "Jay Chou" } } } };
                // The singer name comes back exactly as given, "Jay Chou", in the no-play text.
                Assert.Equal(string.Format(SpeechStrings.KuGOMusic_NoPlay, "Jay Chou"), controller.PerformIntent(controller.GetSkillModule("Music"), music).Response);
            }
        }
    }
}
