/*
 * Checks the subtitle window's view model against the named-pipe callback it listens on, without
 * opening a pipe: values go through a DataContractSerializer round trip, as across the pipe, and
 * are then passed to the callback's methods directly. One test loads a whole
 * SubtitleViewModelManager into a view model inside a separate AppDomain that is unloaded
 * afterwards. The other drives start, translated text, processing and stop through the callback
 * and checks that ClearData detaches the view model from later callbacks.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.ViewModel.Subtitle;
using VoiceAssistantSubtitle.NamedPipeClient;
using VoiceAssistantSubtitle.ViewModel;
using Xunit;

namespace Evritra.Voice.Tests.Subtitle
{
    /// <summary>
    /// WCF's duplex named pipes do not run under Mono, so the pipe is followed through its
    /// serializer and the callback the window's channel is opened with.
    /// </summary>
    public class SubtitleViewModelTests
    {
        /// <summary>
        /// Writes the value with DataContractSerializer and reads a new object back, so a test
        /// fails if a member the view model needs is not carried.
        /// </summary>
        private static T CrossThePipe<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewinds before reading, or ReadObject would start at the end of the stream.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// The main client's subtitle view model stays subscribed to the speech client of its
        /// domain with handlers that need WPF, so it is built in a domain of its own.
        /// </summary>
        [Fact]
        public void SendSubtitleViewModel_LoadsTheMainClientsStateIntoTheWindow()
        {
            InMainClientDomain(LoadTheMainClientsState);
        }

        internal static void InMainClientDomain(CrossAppDomainDelegate test)
        {
            // The new domain copies the current setup, so it loads the same assemblies and
            // configuration.
            AppDomain domain = AppDomain.CreateDomain("main client", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The delegate runs inside the new domain; the test body is a static method, so no
                // instance has to cross into it.
                domain.DoCallBack(test);
            }
            finally
            {
                // Unloads the domain even when the test throws, dropping the subscriptions made
                // inside it.
                AppDomain.Unload(domain);
            }
        }

        private static void LoadTheMainClientsState()
        {
            var manager = new SubtitleViewModelManager
            {
                CurrentTranslateItem = new TranslateItem { SentenceId = "1", SourceText = "hello", TargetText = "ni hao" },
                IsVsiAuthorized = true,
                EngineStateForUser = SpeechEngineStateEnum.Started,
            };
            var viewModel = new SubtitleViewModel();
            var callback = ServiceProxyManager.Instance.Callback;
            // LoadData is subscribed only for this call and removed in the finally block.
            callback.SendSubtitleViewModelEvent += viewModel.LoadData;
            try
            {
                callback.SendSubtitleViewModel(CrossThePipe(manager));

                Assert.Equal("ni hao", viewModel.CurrentTranslateItem.TargetText);
                Assert.True(viewModel.IsVsiAuthorized);
                // EngineStateForUser Started shows up in the view model as IsStarted.
                Assert.True(viewModel.IsStarted);
            }
            finally
            {
                callback.SendSubtitleViewModelEvent -= viewModel.LoadData;
                viewModel.ClearData();
            }
        }

        [Fact]
        public void Callbacks_UpdateTheSubtitleAndTheSessionState()
        {
            var viewModel = new SubtitleViewModel();
            var callback = ServiceProxyManager.Instance.Callback;
            int sourceChanges = 0, starts = 0;
            viewModel.OnSourceTextChanged += () => sourceChanges++;
            viewModel.TranslateStarted += (s, e) => starts++;
            try
            {
                callback.Start();
                callback.SetTranslateText(CrossThePipe(new TranslateItem { SentenceId = "7", SourceText = "good morning", TargetText = "zao shang hao" }));
                Assert.True(viewModel.IsStarted);
                Assert.Equal(1, starts);
                Assert.Equal("zao shang hao", viewModel.CurrentTranslateItem.TargetText);
                Assert.Equal(1, sourceChanges);

                // Stopping through the command sets IsProcessing until the callback reports
                // ProcessingComplete and Stop.
                viewModel.StartStopCommand.Execute("close");
                Assert.True(viewModel.IsProcessing);
                callback.ProcessingComplete(true, 0);
                callback.Stop();
                Assert.False(viewModel.IsProcessing);
                Assert.False(viewModel.IsStarted);

                // Once stopped, the same command does not enter processing again.
                viewModel.StartStopCommand.Execute("close");
                Assert.False(viewModel.IsProcessing);
            }
            finally
            {
                viewModel.ClearData();
            }

            // After ClearData the view model no longer reacts to Start, so the count stays at one.
            callback.Start();
            Assert.Equal(1, starts);
        }
    }
}
