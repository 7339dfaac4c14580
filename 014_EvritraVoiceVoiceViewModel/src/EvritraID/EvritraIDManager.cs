using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceViewModel.EvritraID
{
    /// <summary>
    /// Entry to the EvritraID account of the main client: the sign-in service of this build is the
    /// EvritraID SDK (EvritraIDPRCInstance).
    /// </summary>
    public class EvritraIDManager
    {
        private static readonly object _sLock = new object();
        private static EvritraIDManager _instance;
        private readonly IEvritraIDInterface _service = EvritraIDPRCInstance.Instance;

        public static EvritraIDManager Instance
        {
            get
            {
                lock (_sLock)
                {
                    return _instance ?? (_instance = new EvritraIDManager());
                }
            }
        }

        private EvritraIDManager()
        {
        }

        /// <summary>
        /// The sign-in service; the main client initialises it and signs in and out through it.
        /// </summary>
        public EvritraIDPRCInstance Service
        {
            get { return EvritraIDPRCInstance.Instance; }
        }

        /// <summary>
        /// UnKnow until the service has initialised, then OFFLINE or ONLINE.
        /// </summary>
        public EvritraIDLoginStatus GetUserLoginStatus()
        {
            EvritraIDLoginStatus status = _service.LoginStatus;
            Logger.Instance.Info(nameof(EvritraIDManager), nameof(GetUserLoginStatus), "status is {0}", status);
            return status;
        }
    }
}
