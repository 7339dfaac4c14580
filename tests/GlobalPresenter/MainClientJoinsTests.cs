/*
 * Checks the links that starting ClientMessageRouter sets up between the main client, the service
 * and ViewModelManager. A sign-out sent to the service comes back as a VSI status change. A
 * content message answered by a view model handler goes back once, with its serial. Speech
 * capabilities reach the subtitle configuration. The first test runs the real service and channel,
 * the second plays the service itself over a TcpListener, and the third runs in a domain of its
 * own. Each test undoes its subscriptions and stops what it started in finally.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evritra.Voice.AssistantService;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels.UI;
using Evritra.Voice.Message;
using Evritra.Voice.Tests.Channel;
using Evritra.Voice.Tests.Subtitle;
using Evritra.Voice.VoiceSpeechService;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.ViewModel;
using Evritra.Voice.VoiceViewModel.ViewModel.Subtitle;
using GlobalPresenter;
using Xunit;

namespace Evritra.Voice.Tests.GlobalPresenterStart
{
    /// <summary>
    /// The main client's joins to the service and its view models' hub, as its start makes them.
    /// </summary>
    [Collection("Channel8346")]
    public class MainClientJoinsTests
    {
        [Fact]
        public void SigningOut_TheServiceAnswersTheVSIStatus_Unavailable()
        {
            // The real service is started so that the router's Start has a service to connect to.
            VoiceServiceController.Instance.Initial(null);
            ClientMessageRouter router = new ClientMessageRouter();
            bool? available = null;
            ManualResetEventSlim changed = new ManualResetEventSlim();
            // The handler runs off the test thread; the event hands the value over to the
            // assertions.
            Action<bool> onChanged = a => { available = a; changed.Set(); };
            ViewModelManager.Instance.VSIStatusChangedEvent += onChanged;
            try
            {
                router.Start();
                LoopbackChannel.WaitFor(() => ChannelClient.Instance.State == ChannelState.ChannelConnected);

                // The account as the sign-out leaves it: the sign-in stand-in gives no token.
                ViewModelManager.Instance.SendMessageToService_EvritraIDInfo(new EvritraIDData { UserID = "", Token = "" }, "EvritraID_Logout");

                // The service's answer arrives asynchronously, so the test waits up to ten seconds
                // for VSIStatusChangedEvent.
                Assert.True(changed.Wait(10000), "VSI status");
                Assert.False(available);
                // Besides the event, the setting view model's IsVsiAvailable must follow the new
                // status.
                Assert.False(ViewModelManager.Instance.SettingViewModelInstance.IsVsiAvailable);
            }
            finally
            {
                // Teardown runs in the reverse order of setup: the handler, then the router, the
                // service and the channel.
                ViewModelManager.Instance.VSIStatusChangedEvent -= onChanged;
                router.Stop();
                VoiceServiceController.Instance.Unintial();
                LoopbackChannel.Stop();
            }
        }

        [Fact]
        public void ContentItsViewModelAnswers_IsAnsweredOnce()
        {
            KGMusicViewModel music = new KGMusicViewModel();
            ClientMessageRouter router = new ClientMessageRouter();
            // The handler stores the serial on the view model before parsing, so the view model's
            // answer carries the serial of the request it answers.
            router.ContentHandlers[music.ModelServiceType] = (content, serial) => { music.SerialNum = serial; return music.ParseMessage(content); };
            // Port 0 lets the listener take a free port, which the router is then started on, so
            // the test plays the service side itself.
            TcpListener service = new TcpListener(IPAddress.Loopback, 0);
            service.Start();
            try
            {
                router.Start(((IPEndPoint)service.LocalEndpoint).Port);
                using (TcpClient client = service.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // The router's first package is its registration; replying success with the
                    // same serial lets it take requests.
                    var (_, register, _) = LoopbackChannel.Read(stream);
                    LoopbackChannel.Write(stream, PackageType.Response, register, "{\"content\":{\"result\":\"success\"}}");
                    // Serial 7 is arbitrary; it lets the test check that the answer belongs to
                    // this request.
                    LoopbackChannel.Write(stream, PackageType.Request, 7, "{\"msg\":\"KGMusic\",\"command\":\"show\",\"content\":{\"type\":\"appnotinstalled\"}}");

                    var (_, serial, answer) = LoopbackChannel.Read(stream);
                    Assert.Equal(7, serial);
                    Assert.Equal("应用未安装，请点击这里安装应用", (string)answer["content"]["response"]);
                    // Half a second with nothing more on the stream shows the router did not send
                    // a second answer for the same request.
                    Thread.Sleep(500);
                    Assert.False(stream.DataAvailable, "a second answer");
                }
            }
            finally
            {
                router.Stop();
                service.Stop();
            }
        }

        /// <summary>
        /// The subtitle view model stays subscribed to the speech client with handlers that need
        /// WPF, so the main client's start is made in a domain of its own.
        /// </summary>
        [Fact]
        public void SpeechCapabilitiesAfterStart_GiveTheSubtitlesTheDescriptionOfTheirLanguagePair()
        {
            SubtitleViewModelTests.InMainClientDomain(GiveTheSubtitlesTheirLanguagePair);
        }

        /// <summary>
        /// Pushes a config whose transcription services cover every pair of from and to languages,
        /// each described as "from&gt;to". Whatever pair the subtitles have selected therefore has
        /// a description the test can predict: IDs a and b give "a&gt;b".
        /// </summary>
        private static void GiveTheSubtitlesTheirLanguagePair()
        {
            SpeechServiceManager.Instance.Initial();
            ViewModelManager.Instance.Initial();
            // The capabilities present at start are kept so finally can put them back.
            LanguagesConfigData started = SpeechServiceManager.Instance.LanguageCapabilityInfo;
            try
            {
                SpeechServiceManager.Instance.UpdateVoiceToTextConfig(new LanguagesConfigData
                {
                    FromLanguages = started.FromLanguages,
                    ToLanguages = started.ToLanguages,
                    TransServices = started.FromLanguages.SelectMany(f => started.ToLanguages.Select(t => new TranscribeServItem { srcLang = f.ID, dstlang = t.ID, description = f.ID + ">" + t.ID })).ToList(),
                });

                SubtitleConfigLocal config = ViewModelManager.Instance.SubtitleViewModelInstance.ConfigInstance;
                // The subtitle config must take the description of the pair it currently has
                // selected.
                Assert.Equal(config.CurrentSourceLanguage.ID + ">" + config.CurrentTargetLanguage.ID, config.LanguageDesc);
            }
            finally
            {
                // Restoring the starting config and uninitialising the view models leaves this
                // domain's singletons as they were.
                SpeechServiceManager.Instance.UpdateVoiceToTextConfig(started);
                ViewModelManager.Instance.UnInitial();
            }
        }
    }
}
