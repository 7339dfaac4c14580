using System;
using System.Collections.Generic;
using System.IO;
using Evritra.Voice.Common;
using Evritra.Voice.Localization.Service;
using Evritra.Voice.VoiceHelper.ViewModel;
using Xunit;

namespace Evritra.Voice.Tests.VoiceHelper
{
    /// <summary>
    /// In the channel's collection: the service's start there loads the process's one logger too.
    /// </summary>
    [Collection("Channel8346")]
    public class ViewModelManagerTests
    {
        private static List<MainWindowEventArgs> Handle(string commandLine)
        {
            var raised = new List<MainWindowEventArgs>();
            EventHandler<MainWindowEventArgs> handler = (sender, e) => raised.Add(e);
            ViewModelManager.Instance.MainWindowEvent += handler;
            try
            {
                ViewModelManager.Instance.HandleCommandLineArgs(commandLine);
            }
            finally
            {
                ViewModelManager.Instance.MainWindowEvent -= handler;
            }
            // The 30 s auto-close may raise CloseClient from an earlier case; only requests count.
            raised.RemoveAll(e => e.Type == MainWindowEventType.CloseClient);
            return raised;
        }

        [Fact]
        public void ShowToastToken_AsksTheWindowForTheStoreToast()
        {
            var raised = Handle("lvh:showtoast");

            var toast = Assert.Single(raised);
            Assert.Equal(MainWindowEventType.ShowToast, toast.Type);
            Assert.Equal(StringResources.NavigateToMSStoreToast, toast.Args);
        }

        /// <summary>
        /// A launch activates the Store app with the text after the token as its arguments (no
        /// Windows here: the activation fails); the call is read from the log it writes.
        /// </summary>
        [Fact]
        public void LaunchUwpToken_ActivatesTheStoreAppWithTheTextAfterTheToken()
        {
            string folder = Path.Combine(Path.GetTempPath(), "voicehelper-" + Guid.NewGuid().ToString("N"));
            string log = Path.Combine(folder, "VoiceHelper.log");
            Logger.Instance.LoadConfig2(log, log, "INFO");
            try
            {
                Assert.Empty(Handle("lvh:launchuwpms-settings:"));

                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    Assert.Contains("Native::LaunchWinRTApp_ModelId:\r\nappUserModelId=E046963F.EvritraVoice_k1h2ywk1493x8!App, arguments=ms-settings:", reader.ReadToEnd());
                }
            }
            finally
            {
                // A second load of the same repository turns the logger off again.
                Logger.Instance.LoadConfig2(log, log, "INFO");
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// An argument with neither token, or none at all, is ignored.
        /// </summary>
        [Theory]
        [InlineData("lvh:other")]
        [InlineData(null)]
        public void OtherArguments_RaiseNoWindowEventAndDoNotThrow(string commandLine)
        {
            Assert.Empty(Handle(commandLine));
        }
    }
}
