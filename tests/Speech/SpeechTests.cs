/*
 * Drives the speech client singleton against the service's speech controller in one process. Each
 * ClientMessage the manager raises is turned into json, parsed back and handed to the controller
 * as the main client. Each json push the controller makes is parsed, recorded and routed back into
 * the manager by its Msg. The constructor points the speech environment variables at temp text
 * files whose lines become the sentences heard, subscribes to the manager's events and then starts
 * the controller; Dispose undoes this and stops any session still running. Tests start a session,
 * poll the recorded events until enough finished sentences arrive, stop, and check commands,
 * events, status and files.
 */
using Evritra.Voice.AssistantService;
using Evritra.Voice.Common;
using Evritra.Voice.SpeechHost;
using Evritra.Voice.VoiceSpeechService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Evritra.Voice.Tests.Speech
{
    /// <summary>
    /// The speech client (013) as the view models call it, joined to the service's speech handler
    /// (009) the way the channel joins them: each message goes over as json. In the channel's
    /// collection, whose service tests start the same VoiceSpeechController.
    /// </summary>
    [Collection("Channel8346")]
    public class SpeechTests : IDisposable
    {
        /// <summary>
        /// Name under which every message from the manager reaches the controller; OnPush routes
        /// only pushes addressed to this name back into the manager, so pushes to other clients,
        /// such as "music" in the refusal test, are recorded but not processed.
        /// </summary>
        const string MainClient = "floatingpoint";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes with its files.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "speech-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The manager is the shared Instance, so every handler added here is removed in Dispose,
        /// or later tests would also feed this instance's lists.
        /// </summary>
        readonly SpeechServiceManager _manager = SpeechServiceManager.Instance;
        readonly List<ClientMessage> _sent = new List<ClientMessage>();
        /// <summary>
        /// Every event from the three manager events, in arrival order; tests filter it by type
        /// through Events and use its last entry to check the final event of a session.
        /// </summary>
        readonly List<SpeechServiceEventArgs> _events = new List<SpeechServiceEventArgs>();
        /// <summary>
        /// Each push with the client it was addressed to, kept even when OnPush does not route it.
        /// </summary>
        readonly List<Tuple<string, ServiceMessage>> _pushed = new List<Tuple<string, ServiceMessage>>();

        public SpeechTests()
        {
            Directory.CreateDirectory(_dir);
            // The mic file holds two sentences and the speaker file one, so a Mic_Speaker
            // translation yields three finished sentences, which the first test expects in the
            // order mic, speaker, mic.
            Environment.SetEnvironmentVariable("EVRITRA_SPEECH_MIC", Speech("mic.txt", "hello world", "good morning"));
            Environment.SetEnvironmentVariable("EVRITRA_SPEECH_SPEAKER", Speech("speaker.txt", "from the speaker"));
            // The interval is kept small so the sentences arrive well within the roughly five
            // seconds WaitForSentences waits.
            Environment.SetEnvironmentVariable("EVRITRA_SPEECH_INTERVAL_MS", "20");

            _manager.Initial();
            _manager.SendMessageToServiceEvent += OnSend;
            _manager.SpeechTranslationEvent += OnEvent;
            _manager.SpeechSubtitleEvent += OnEvent;
            _manager.SpeechVoiceinputEvent += OnEvent;
            // The handlers are attached before the controller is started with OnPush, so no event
            // caused by the first pushes is missed.
            VoiceSpeechController.Instance.Initial(OnPush);
        }

        public void Dispose()
        {
            VoiceSpeechController.Instance.Unintial();
            _manager.SendMessageToServiceEvent -= OnSend;
            _manager.SpeechTranslationEvent -= OnEvent;
            _manager.SpeechSubtitleEvent -= OnEvent;
            _manager.SpeechVoiceinputEvent -= OnEvent;
            // Stops whatever session a failed test left running, so the shared manager begins the
            // next test Idle.
            _manager.TryToStopTranslationWhenDisconnect();
            _manager.TryToStopSubtitleWhenDisconnect();
            _manager.TryToStopVoiceinputWhenDisconnect();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes one sentence per line into the test folder and returns the path, which the
        /// constructor puts into an environment variable.
        /// </summary>
        string Speech(string name, params string[] sentences)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllLines(path, sentences);
            return path;
        }

        // The main client's channel: the ClientMessage goes to the service as json.
        void OnSend(object sender, ClientMessage message)
        {
            lock (_sent) _sent.Add(message);
            // Serialising and parsing again checks that the message survives json the way the
            // channel carries it; the parsed copy, not the manager's own object, goes to the
            // controller.
            Assert.True(MessageParser.ParseStringToMessage(JsonConvert.SerializeObject(message), out ClientMessage received));
            // A true result means the controller handled the message, even when it answers with a
            // refusal, as the second-start test shows.
            Assert.True(VoiceSpeechController.Instance.ProcessClientMessage(MainClient, 1, received));
        }

        // The service's push, as json; the main client hands it to the speech client by its Msg.
        void OnPush(string clientName, string json)
        {
            // The push is recorded before routing, so tests can check pushes made to any client.
            Assert.True(MessageParser.ParseStringToMessage(json, out ServiceMessage message));
            lock (_pushed) _pushed.Add(Tuple.Create(clientName, message));
            if (clientName != MainClient) return;
            // Msg picks one of the three manager handlers; any other Msg is recorded but not
            // routed.
            switch (message.Msg)
            {
                case "Translation": _manager.ProcessTranslationMessage(message, 0); break;
                case "Subtitle": _manager.ProcessSubtitleMessage(message, 0); break;
                case "VoiceInput": _manager.ProcessVoiceinputMessage(message, 0); break;
            }
        }

        void OnEvent(object sender, SpeechServiceEventArgs e)
        {
            lock (_events) _events.Add(e);
        }

        List<SpeechServiceEventArgs> Events(SpeechServiceEventType type)
        {
            // Copies the matching events under the lock, so the caller can enumerate them while
            // handlers keep adding.
            lock (_events) return _events.Where(e => e.Type == type).ToList();
        }

        void WaitForSentences(SpeechServiceEventType type, int count)
        {
            // Polls up to 250 times with 20 ms sleeps, about five seconds, counting only events
            // marked IsEnd, the finished sentences; partial results do not count.
            for (int i = 0; i < 250 && Events(type).Count(e => e.IsEnd) < count; i++) Thread.Sleep(20);
            // Fails the test if the loop ran out before the count was reached.
            Assert.True(Events(type).Count(e => e.IsEnd) >= count, "sentences heard");
        }

        static LanguageInfo Languages(string from, string to) => new LanguageInfo { FromLanguage = from, ToLanguage = to };

        [Fact]
        public async Task Translation_FromMicrophoneAndSpeaker_ReachesTheTranslatorAndTheTranscript()
        {
            var saving = Path.Combine(_dir, "translator");
            // Mic_Speaker becomes InputSourceType.BOTH in the request, and the saving path goes
            // through unchanged as SaveingPathName.
            Assert.True(await _manager.StartTranslation(VoiceSourceType.Mic_Speaker, Languages("english", "chinese"), saving));
            // Single also proves that starting sent exactly one message.
            var request = Assert.IsType<TranslationRequestData>(_sent.Single().Content.Content);
            Assert.Equal("Translation_Start", _sent[0].Command);
            Assert.Equal(InputSourceType.BOTH, request.Source);
            Assert.Equal(saving, request.SaveingPathName);
            Assert.Equal(SpeechServiceStatus.Started, _manager.TranslationStatus);

            WaitForSentences(SpeechServiceEventType.TranslationResult, 3);
            await _manager.StopTranslation();

            Assert.Equal(new[] { "Translation_Start", "Translation_Stop" }, _sent.Select(m => m.Command));
            var started = Assert.Single(Events(SpeechServiceEventType.TranslationStarted));
            Assert.Null(started.ErrorCode);
            var results = Events(SpeechServiceEventType.TranslationResult);
            // Each sentence arrives first as a new, unfinished result and then as its finished
            // result under the same SentenceId.
            Assert.True(results[0].IsNewSentence && !results[0].IsEnd);
            Assert.True(!results[1].IsNewSentence && results[1].IsEnd && results[1].SentenceId == results[0].SentenceId);
            var ends = results.Where(e => e.IsEnd).ToList();
            Assert.Equal(new[] { "hello world", "from the speaker", "good morning" }, ends.Take(3).Select(e => e.SourceText));
            // The target text is the source text prefixed with the target language in brackets.
            Assert.Equal("[chinese] hello world", ends[0].TargetText);
            // CurrentOffset grows from one finished sentence to the next.
            Assert.True(ends[1].CurrentOffset > ends[0].CurrentOffset);
            Assert.NotEmpty(Events(SpeechServiceEventType.RecordingSoundIntensity));
            // Once StopTranslation returns, the stop event is the last one recorded, so no result
            // arrives after it.
            Assert.Equal(SpeechServiceEventType.TranslationStopped, _events.Last().Type);
            Assert.Equal(SpeechServiceStatus.Idle, _manager.TranslationStatus);

            var transcript = File.ReadAllLines(saving);
            // Skip(1) passes over the transcript's first line; the next two are the first sentence
            // and its translation.
            Assert.Equal(new[] { "hello world", "[chinese] hello world" }, transcript.Skip(1).Take(2));
        }

        [Fact]
        public async Task Subtitle_FromTheSpeaker_ReachesTheSubtitleHost()
        {
            // A PC2PC subtitle takes the SPEAKER source, and null gives no saving path.
            Assert.True(await _manager.StartSubtitle(VoiceSourceType.PC2PC, Languages("english", "chinese"), null));
            Assert.Equal(InputSourceType.SPEAKER, Assert.IsType<SubtitleRequestData>(_sent.Single().Content.Content).Source);

            WaitForSentences(SpeechServiceEventType.TRANSLATE, 1);
            await _manager.StopSubtitle();

            Assert.Null(Assert.Single(Events(SpeechServiceEventType.STARTED)).ErrorCode);
            // Only the speaker file feeds the subtitle, so its first finished sentence is the
            // speaker sentence.
            Assert.Equal("[chinese] from the speaker", Events(SpeechServiceEventType.TRANSLATE).First(e => e.IsEnd).TargetText);
            Assert.Equal(SpeechServiceEventType.STOPED, _events.Last().Type);
            Assert.Equal(SpeechServiceStatus.Idle, _manager.SubtitleStatus);
        }

        [Fact]
        public async Task VoiceInput_FromTheMicrophone_ReachesTheVoiceInputView()
        {
            // ClipBoard voice input takes the mic file; with the same from and to language,
            // TargetText equals SourceText.
            Assert.True(await _manager.StartVoiceinput(VoiceSourceType.ClipBoard, Languages("english", "english")));
            Assert.Equal("VoiceInput_Start", _sent.Single().Command);

            WaitForSentences(SpeechServiceEventType.OneVoiceinputResultPushed, 1);
            await _manager.StopVoiceinput();

            Assert.Null(Assert.Single(Events(SpeechServiceEventType.OneVoiceinputStarted)).ErrorCode);
            var first = Events(SpeechServiceEventType.OneVoiceinputResultPushed).First(e => e.IsEnd);
            Assert.Equal("hello world", first.SourceText);
            Assert.Equal("hello world", first.TargetText);
            Assert.Equal(SpeechServiceEventType.OneVoiceinputCompleted, _events.Last().Type);
            Assert.Equal(SpeechServiceStatus.Idle, _manager.VoiceinputStatus);
        }

        [Fact]
        public async Task ASecondStart_IsRefusedByTheService_UnlessTheClientStoppedItsOwnFirst()
        {
            Assert.True(await _manager.StartTranslation(VoiceSourceType.Speaker, Languages("english", "chinese"), null));

            // Another client asks while the translation runs: refused, and the translation goes on.
            Assert.True(VoiceSpeechController.Instance.ProcessClientMessage("music", 2, new ClientMessage
            {
                Msg = "VoiceInput",
                Command = "VoiceInput_Start",
                Content = new ContentData { Content = new VoiceInputRequestData { FromLanguage = "english", ToLanguage = "english" } },
            }));
            // The refusal is pushed only to the requesting client, so OnPush records it without
            // passing it to the manager.
            var refused = Assert.IsType<VoiceInputStatusContent>(_pushed.Single(p => p.Item1 == "music").Item2.Content.Content);
            Assert.Equal(EngineVoiceInputStatus.StartFailed, refused.Status);
            Assert.Equal("VOICEINPUT_START_FAILED", refused.ErrorCode);
            Assert.Equal(SpeechServiceStatus.Started, _manager.TranslationStatus);

            // The speech client stops its own translation before it starts the subtitle.
            Assert.True(await _manager.StartSubtitle(VoiceSourceType.PC2PC, Languages("english", "chinese"), null));
            // StartSubtitle first sends Translation_Stop for the running translation, then
            // Subtitle_Start.
            Assert.Equal(new[] { "Translation_Start", "Translation_Stop", "Subtitle_Start" }, _sent.Select(m => m.Command));
            Assert.Equal(SpeechServiceStatus.Idle, _manager.TranslationStatus);
            Assert.Equal(SpeechServiceStatus.Started, _manager.SubtitleStatus);
            await _manager.StopSubtitle();
        }

        /// <summary>
        /// Four bad starts: no content, an unknown source language, no input source, and a
        /// microphone file that does not exist.
        /// </summary>
        public static IEnumerable<object[]> BadRequests => new[]
        {
            new object[] { null, "mic" },
            new object[] { new TranslationRequestData { Source = InputSourceType.MIC, FromLanguage = "klingon", ToLanguage = "english" }, "mic" },
            new object[] { new TranslationRequestData { Source = InputSourceType.NON, FromLanguage = "english", ToLanguage = "chinese" }, "mic" },
            new object[] { new TranslationRequestData { Source = InputSourceType.MIC, FromLanguage = "english", ToLanguage = "chinese" }, null },
        };

        [Theory]
        [MemberData(nameof(BadRequests))]
        public void ABadStart_IsRefused_AndTheTranslatorShowsTheError(TranslationRequestData request, string microphone)
        {
            // Overrides the constructor's value for this test only; the next test's constructor
            // sets it again.
            if (microphone == null) Environment.SetEnvironmentVariable("EVRITRA_SPEECH_MIC", Path.Combine(_dir, "absent.txt"));

            var content = request == null ? null : new ContentData { ContentType = typeof(TranslationRequestData), Content = request };
            // Sent straight through OnSend, past the manager's own checks, so the service's
            // validation is what refuses it.
            OnSend(this, new ClientMessage { Msg = "Translation", Command = "Translation_Start", Content = content });

            // The refusal raises only TranslationStopped, with no TranslationStarted before it.
            var stopped = Assert.Single(_events);
            Assert.Equal(SpeechServiceEventType.TranslationStopped, stopped.Type);
            Assert.Equal("TRANSLATION_START_FAILED", stopped.ErrorCode);
            Assert.False(string.IsNullOrEmpty(stopped.ErrorMsg));
            Assert.Equal(SpeechServiceStatus.Idle, _manager.TranslationStatus);
        }

        [Fact]
        public async Task AStartWithALanguageTheEngineDoesNotOffer_IsRefusedBeforeItIsSent()
        {
            // The manager checks the target language itself and returns false without sending
            // anything.
            Assert.False(await _manager.StartTranslation(VoiceSourceType.Both, Languages("english", "klingon"), null));

            Assert.Empty(_sent);
            var stopped = Assert.Single(Events(SpeechServiceEventType.TranslationStopped));
            Assert.Equal("Target language is not supported", stopped.ErrorMsg);
        }
    }
}
