using System;
using System.Collections.Generic;
using Evritra.Voice.Localization.Service;
using Evritra.Voice.VoiceHelper.ViewModel;
using Xunit;

namespace Evritra.Voice.Tests.VoiceHelper
{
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
        /// A launch asks the activation manager, not the window (no Windows here: it fails and is
        /// logged); an argument with neither token, or none at all, is ignored.
        /// </summary>
        [Theory]
        [InlineData("lvh:launchuwpms-settings:")]
        [InlineData("lvh:other")]
        [InlineData(null)]
        public void OtherArguments_RaiseNoWindowEventAndDoNotThrow(string commandLine)
        {
            Assert.Empty(Handle(commandLine));
        }
    }
}
