using System;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using Evritra.Voice.VoiceViewModel.ViewModel.Subtitle;

namespace Evritra.Voice.VoiceViewModel.NamedPipe
{
    /// <summary>
    /// The main client's way to the subtitle window: every call goes through the callback channel
    /// the window handed over with InitChannel. Without a window nothing is sent; a call on a
    /// channel that has gone away drops the channel.
    /// </summary>
    public class WcfNamedPipeCallbackProxy
    {
        private static readonly string ClassName = nameof(WcfNamedPipeCallbackProxy);
        private static readonly object _sLock = new object();
        private static WcfNamedPipeCallbackProxy _instance;

        public static WcfNamedPipeCallbackProxy Instance
        {
            get
            {
                lock (_sLock)
                {
                    return _instance ?? (_instance = new WcfNamedPipeCallbackProxy());
                }
            }
        }

        private WcfNamedPipeCallbackProxy()
        {
        }

        /// <summary>
        /// The subtitle window's callback channel, null while no window is connected.
        /// </summary>
        public ISubtileCallback Callback { get; set; }

        /// <summary>
        /// The process id the subtitle window gave with InitChannel.
        /// </summary>
        public int SubtitleProcessID { get; set; }

        private void Send(string name, Action<ISubtileCallback> call)
        {
            ISubtileCallback callback = Callback;
            if (callback == null)
            {
                return;
            }
            try
            {
                call(callback);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, name, "Failed for {0}", ex.Message);
                if (ReferenceEquals(Callback, callback))
                {
                    Callback = null;
                }
            }
        }

        public void SendStartEventToClient() => Send(nameof(SendStartEventToClient), c => c.Start());

        public void SendStopEventToClient() => Send(nameof(SendStopEventToClient), c => c.Stop());

        public void SendTranslateDataToClient(TranslateItem item) => Send(nameof(SendTranslateDataToClient), c => c.SetTranslateText(item));

        public void ProcessingComplete(bool isSuccess) => Send(nameof(ProcessingComplete), c => c.ProcessingComplete(isSuccess, 0));

        public void OnTranscribeError(string errorCode) => Send(nameof(OnTranscribeError), c => c.OnTranscribeError(errorCode));

        public void ChangeVSIAuthStatus(bool status) => Send(nameof(ChangeVSIAuthStatus), c => c.ChangeVSIAuthStatus(status));

        public void ChageLanguageDesc(string desc) => Send(nameof(ChageLanguageDesc), c => c.ChangeLanguageDesc(desc));

        public void ChageSupportedLanguage(SubtitleConfigLocal config) => Send(nameof(ChageSupportedLanguage), c => c.ChangeSupportedLanguage(config));

        public void SendSubtitleViewModel(SubtitleViewModelManager viewModel) => Send(nameof(SendSubtitleViewModel), c => c.SendSubtitleViewModel(viewModel));

        public void ExitSubtitleProcess() => Send(nameof(ExitSubtitleProcess), c => c.ExitSubtitleProcess());
    }
}
