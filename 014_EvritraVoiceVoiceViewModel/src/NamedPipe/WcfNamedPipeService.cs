/*
 * Serves the subtitle window's requests over a named pipe and turns them into calls on the shared
 * subtitle view model held by ViewModelManager. The window calls InitChannel first: it stores the
 * window's callback channel and process id in WcfNamedPipeCallbackProxy and pushes the current
 * view model and VSI authorisation back through it. Later requests start, stop or reconfigure the
 * subtitles, change the save switches, or ask the main client to open the settings view.
 * WcfNamedPipeServiceHost builds one service object and listens at PipeAddress; Open must run
 * before the window can connect, and Close drops the host so a later Open builds a new one.
 */
using System;
using System.ServiceModel;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.Model;

namespace Evritra.Voice.VoiceViewModel.NamedPipe
{
    /// <summary>
    /// The main client's side of the subtitle pipe: the subtitle window's requests drive the
    /// subtitle view model; replies and state go back through WcfNamedPipeCallbackProxy.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WcfNamedPipeService : IWcfNamedPipeService
    {
        private static readonly string ClassName = nameof(WcfNamedPipeService);

        /// <summary>
        /// Until this runs, Callback is null and every proxy send is skipped without error.
        /// </summary>
        public void InitChannel(int processID)
        {
            Logger.Instance.Info(ClassName, nameof(InitChannel), "Begin and processID is {0}", processID);
            WcfNamedPipeCallbackProxy.Instance.SubtitleProcessID = processID;
            // OperationContext.Current is null outside a WCF call, which leaves Callback null. A
            // new window's channel replaces any earlier one, and the two sends below already go to
            // it.
            WcfNamedPipeCallbackProxy.Instance.Callback = OperationContext.Current?.GetCallbackChannel<ISubtileCallback>();
            WcfNamedPipeCallbackProxy.Instance.SendSubtitleViewModel(ViewModelManager.Instance.SubtitleViewModelInstance);
            WcfNamedPipeCallbackProxy.Instance.ChangeVSIAuthStatus(ViewModelManager.Instance.SettingViewModelInstance.IsVsiAvailable);
        }

        public void StartTranslate()
        {
            ViewModelManager.Instance.SubtitleViewModelInstance.StartCommand.Execute(null);
        }

        public void StopTranslate()
        {
            ViewModelManager.Instance.SubtitleViewModelInstance.StopCommand.Execute(null);
        }

        public void ChangeSourceLanguage(string language)
        {
            // Exceptions from the language commands are logged here and are not passed back to the
            // window as a fault.
            Execute(nameof(ChangeSourceLanguage), () => ViewModelManager.Instance.SubtitleViewModelInstance.ChangeSourceCommand.Execute(language));
        }

        public void ChangeTargetLanguage(string language)
        {
            Execute(nameof(ChangeTargetLanguage), () => ViewModelManager.Instance.SubtitleViewModelInstance.ChangeTargetCommand.Execute(language));
        }

        public void OpenSettingsWindow()
        {
            ViewModelManager.Instance.ChangeViewEvent?.Invoke(new ChangeViewEventArgs
            {
                FromView = ViewType.Subtitle,
                ToView = ViewType.SettingView,
                Placement = EM_Placement.Screen
            });
        }

        public void AutoSaveRecordingSwitch(bool autoSave)
        {
            var subtitle = ViewModelManager.Instance.SubtitleViewModelInstance;
            // The single switch from the window sets transcript saving and audio saving to the
            // same value.
            subtitle.ToSaveTextFile = autoSave;
            subtitle.ToSaveAudioFile = autoSave;
        }

        /// <summary>
        /// The authorisation comes from the service only; the window's report is logged.
        /// </summary>
        public void ChangeVSIAuthStatus(bool status)
        {
            Logger.Instance.Info(ClassName, nameof(ChangeVSIAuthStatus), "subtitle window reports {0}", status);
        }

        /// <summary>
        /// Stops the subtitles, asks whether to keep the files, and closes the window when the
        /// user agrees.
        /// </summary>
        public void CheckForCloseSubtitle()
        {
            var subtitle = ViewModelManager.Instance.SubtitleViewModelInstance;
            // The subtitles stop whatever the user answers; only a true result from the prompt
            // sends ExitSubtitleProcess, and otherwise the window stays open.
            subtitle.StopCommand.Execute(null);
            if (subtitle.PromptForSaveTextOrAudioFile(null, true))
            {
                WcfNamedPipeCallbackProxy.Instance.ExitSubtitleProcess();
            }
        }

        /// <summary>
        /// Runs the action and logs any exception under the calling method's name instead of
        /// letting it reach the WCF caller.
        /// </summary>
        private static void Execute(string name, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, name, "Failed for {0}", ex.Message);
            }
        }
    }

    /// <summary>
    /// Hosts WcfNamedPipeService on the pipe the subtitle window connects to.
    /// </summary>
    public class WcfNamedPipeServiceHost
    {
        /// <summary>
        /// The subtitle window's proxy connects to this address.
        /// </summary>
        public const string PipeAddress = "net.pipe://localhost/Evritra/QUATAVIK/Subtitle";

        private static readonly string ClassName = nameof(WcfNamedPipeServiceHost);
        private static readonly object _sLock = new object();
        private static WcfNamedPipeServiceHost _instance;
        /// <summary>
        /// Null until Open succeeds, and null again after Close.
        /// </summary>
        private ServiceHost _host;

        public static WcfNamedPipeServiceHost Instance
        {
            get
            {
                lock (_sLock)
                {
                    return _instance ?? (_instance = new WcfNamedPipeServiceHost());
                }
            }
        }

        private WcfNamedPipeServiceHost()
        {
        }

        public bool Open()
        {
            try
            {
                // A repeated Open while a host exists reports success without building a second
                // host.
                if (_host != null)
                {
                    return true;
                }
                // Handing ServiceHost an object requires InstanceContextMode.Single, which the
                // service declares, so every connection shares this one object;
                // ConcurrencyMode.Multiple lets their calls run at the same time.
                var host = new ServiceHost(new WcfNamedPipeService());
                host.AddServiceEndpoint(typeof(IWcfNamedPipeService), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), PipeAddress);
                host.Open();
                // Set only after host.Open succeeds, so a failed Open leaves _host null and the
                // next Open tries again.
                _host = host;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(Open), "Failed for {0}", ex.Message);
                return false;
            }
        }

        public void Close()
        {
            try
            {
                _host?.Close();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(Close), "Failed for {0}", ex.Message);
                // When a graceful Close throws, Abort tears the host down; either way _host is
                // cleared below.
                _host?.Abort();
            }
            _host = null;
        }
    }
}
