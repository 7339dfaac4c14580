/*
 * Starts the main client as a single process: Main holds a named mutex and returns at once if it
 * already existed. OnStartup sets up logging, culture, client config and theme, then starts the
 * module layer, speech client, view-model hub and client skills. It hands the slow desktop-engine
 * setup to a pool thread, attaches the views to the router before the router connects, and
 * registers voice activation. Activation signals can arrive off the UI thread, so they are
 * marshalled through the dispatcher.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Evritra.Voice.ActionEngine.Applications;
using Evritra.Voice.ActionEngine.DesktopSettings;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Client.SkillModules;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceClientModule;
using Evritra.Voice.VoiceSpeechService;
using Evritra.Voice.VoiceViewModel;
using Evritra.Voice.VoiceViewModel.EvritraID;
using Evritra.Voice.VoiceViewModel.Model;
using MvaActivation.Win32;

namespace GlobalPresenter
{
    /// <summary>
    /// The main client: the floating point that the service launches. It connects to the
    /// service's channel and starts the client module layer, the speech client, the client
    /// skills with their engine, the view models' hub, the views and voice activation.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Source tag passed to every log call in this class.
        /// </summary>
        private const string ClassName = nameof(App);

        /// <summary>
        /// Kept in a static field so the named mutex object stays referenced for the whole life of
        /// the process.
        /// </summary>
        private static Mutex _singleInstance;

        private readonly ClientMessageRouter _router = new ClientMessageRouter();

        [STAThread]
        public static void Main()
        {
            // createdNew is false when a mutex of this name already exists, so a second launch
            // ends here before any window or service is created.
            _singleInstance = new Mutex(true, "GlobalPresenter", out bool createdNew);
            if (!createdNew)
            {
                return;
            }

            App app = new App();
            app.InitializeComponent();
            // Run starts the dispatcher loop, which raises OnStartup and later OnExit.
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Logging is configured before anything else so every later startup step can log.
            Logger.Instance.LoadConfig("QUATAVIK", "GlobalPresenter", "GlobalPresenter", "OFF");
            Logger.Instance.Info(ClassName, "OnStartup", "Begin");
            CultureInfoManager.SetClientCulture(CultureInfoManager.CurrentUICulture);
            ClientConfigManager.Instance.Init();
            ThemeManager.LoadThemeResources();

            // The module layer is given the UI dispatcher, so it has a way to reach the UI thread.
            VoiceClientModuleController.Instance.Initial(Dispatcher);
            SpeechServiceManager.Instance.Initial();
            ViewModelManager.Instance.Initial();
            ClientSkillModuleController.Instance.Initial(true);
            // The culture name is read now and passed in. InitialEngine catches and logs its own
            // failures, so startup neither waits for it nor fails because of it.
            Task.Run(() => InitialEngine(CultureInfoManager.CurrentUICulture.Name));

            // ViewHost fills the router's content handlers and subscribes to its skill actions
            // here, before _router.Start connects, so messages that arrive right after connecting
            // already find a handler.
            ViewHost.Initial(_router);
            // The first start: no area is chosen yet.
            if (string.IsNullOrEmpty(NativeWrapper.ClientReadProfileFromLVAconf("setting", "EndPoint", null)))
            {
                // An empty or missing EndPoint means no area has been chosen. ViewHost answers
                // this event by opening the OOBE window.
                ViewModelManager.Instance.RaiseMainWindowEvent(MainWindowEventType.ShowOOBE);
            }
            _router.Start();

            ViewModelManager.Instance.StartMeetingReminder();
            // The returned task is discarded; startup does not wait for the sign-in service to
            // initialize.
            _ = EvritraIDManager.Instance.Service.Initialize();

            ConversationalSessionController.Instance.ActivationEvent += OnActivation;
            // The activation task is registered only when the session reports a capability other
            // than Unavilable.
            if (ConversationalSessionController.Instance.InitSession() != SessionCapbility.Unavilable)
            {
                ConversationalSessionController.Instance.RegisterMVATask();
            }
            Logger.Instance.Info(ClassName, "OnStartup", "End");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Shutdown roughly reverses startup: the activation session and the channel stop
            // first, then the hub, speech client, skills and module layer.
            ConversationalSessionController.Instance.UninitSession();
            _router.Stop();
            ViewModelManager.Instance.StopMeetingReminder();
            ViewModelManager.Instance.UnInitial();
            SpeechServiceManager.Instance.UnInitial();
            ClientSkillModuleController.Instance.UnInitial();
            VoiceClientModuleController.Instance.UnInitial();
            base.OnExit(e);
        }

        /// <summary>
        /// The desktop skills' catalogues and watchers: slow, so off the UI thread.
        /// </summary>
        private static void InitialEngine(string language)
        {
            // The steps share one try, so the first exception skips every later step and only its
            // message is logged.
            try
            {
                AppCataloger.Instance.Update(language, true);
                LayoutManager.Instance.Initialize(language);
                SettingProfileController.Instance.Initialize(language);
                PowerPointController.Instance.Init();
                // Reading Instance only creates the singleton; the value is thrown away.
                _ = WindowManager.Instance;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "InitialEngine", "Failed for {0}", ex.Message);
            }
        }

        /// <summary>
        /// The voice activation's keyword wakes the assistant.
        /// </summary>
        private void OnActivation(ActivationEventType type, object args)
        {
            // Only SignalDetected wakes the assistant; every other activation type is ignored.
            if (type == ActivationEventType.SignalDetected)
            {
                // BeginInvoke queues the wakeup on the UI thread without blocking the activation
                // callback's thread.
                Dispatcher.BeginInvoke(new Action(() => ViewModelManager.Instance.Wakeup(true, ACTIVATION_TYPE.VOICE)));
            }
        }
    }
}
