using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Windows;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.NamedPipe;

namespace VoiceAssistantSubtitle.NamedPipeClient
{
    /// <summary>
    /// The subtitle window's end of the duplex pipe to the main client: requests go out through
    /// the proxy, and what the main client sends comes in through Callback.
    /// </summary>
    public class ServiceProxyManager
    {
        private static readonly string ClassName = nameof(ServiceProxyManager);
        private static readonly object _sLock = new object();
        private static ServiceProxyManager _instance;

        private DuplexChannelFactory<IWcfNamedPipeService> _factory;
        private IWcfNamedPipeService _proxy;

        private ServiceProxyManager()
        {
        }

        public static ServiceProxyManager Instance
        {
            get
            {
                lock (_sLock)
                {
                    return _instance ?? (_instance = new ServiceProxyManager());
                }
            }
        }

        public SubtitleCallback Callback { get; } = new SubtitleCallback();

        public ClientState State { get; private set; } = ClientState.None;

        /// <summary>
        /// Opens the pipe to the main client and hands it this process id and the callback
        /// channel; the main client answers with SendSubtitleViewModel.
        /// </summary>
        public void SetProxy()
        {
            Logger.Instance.Info(ClassName, nameof(SetProxy), "Begin");
            try
            {
                this.CloseProxy();
                this._factory = new DuplexChannelFactory<IWcfNamedPipeService>(new InstanceContext(this.Callback),
                    new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(WcfNamedPipeServiceHost.PipeAddress));
                this._proxy = this._factory.CreateChannel();
                ((ICommunicationObject)this._proxy).Faulted += this.OnChannelFaulted;
                this._proxy.InitChannel(Process.GetCurrentProcess().Id);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(SetProxy), "Failed for {0}", ex.Message);
            }
        }

        public void SetState(ClientState state)
        {
            Logger.Instance.Info(ClassName, nameof(SetState), "{0} -> {1}", this.State, state);
            this.State = state;
            if (state == ClientState.Closed)
            {
                this.CloseProxy();
            }
        }

        public void StartTranslate() => this.Send(nameof(StartTranslate), p => p.StartTranslate());

        public void StopTranslate() => this.Send(nameof(StopTranslate), p => p.StopTranslate());

        public void ChangeSourceLanguage(string language) => this.Send(nameof(ChangeSourceLanguage), p => p.ChangeSourceLanguage(language));

        public void ChangeTargetLanguage(string language) => this.Send(nameof(ChangeTargetLanguage), p => p.ChangeTargetLanguage(language));

        public void OpenSettingsWindow() => this.Send(nameof(OpenSettingsWindow), p => p.OpenSettingsWindow());

        public void AutoSaveRecordingSwitch(bool autoSave) => this.Send(nameof(AutoSaveRecordingSwitch), p => p.AutoSaveRecordingSwitch(autoSave));

        public void ChangeVSIAuthStatus(bool status) => this.Send(nameof(ChangeVSIAuthStatus), p => p.ChangeVSIAuthStatus(status));

        /// <summary>
        /// The main client stops the subtitles and answers with ExitSubtitleProcess when the
        /// window may close.
        /// </summary>
        public void CheckForCloseSubtitle() => this.Send(nameof(CheckForCloseSubtitle), p => p.CheckForCloseSubtitle());

        private void Send(string name, Action<IWcfNamedPipeService> call)
        {
            IWcfNamedPipeService proxy = this._proxy;
            if (proxy == null)
            {
                Logger.Instance.Error(ClassName, name, "No channel to the main client");
                return;
            }
            try
            {
                call(proxy);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, name, "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// The main client went away: without it there is nothing to show, so a started window
        /// closes, on its own thread.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
            Logger.Instance.Error(ClassName, nameof(OnChannelFaulted), "Channel to the main client faulted, state={0}", this.State);
            this.CloseProxy();
            if (this.State == ClientState.Started)
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(this.Callback.ExitSubtitleProcess));
            }
        }

        /// <summary>
        /// Drops the channel at once: it may be called from inside a callback of the same channel
        /// (ExitSubtitleProcess closes the window), where a graceful close would wait on itself.
        /// The main client drops its end when its next call fails.
        /// </summary>
        private void CloseProxy()
        {
            var channel = this._proxy as ICommunicationObject;
            this._proxy = null;
            if (channel != null)
            {
                channel.Faulted -= this.OnChannelFaulted;
                channel.Abort();
            }
            this._factory?.Abort();
            this._factory = null;
        }
    }
}
