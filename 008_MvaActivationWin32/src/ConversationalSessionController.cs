/*
 * Wraps the Windows conversational agent session for a voice assistant app and forwards its
 * events. InitSession must run first: it unlocks the limited-access feature, works out a
 * capability level and creates the audio handler. RequestAgentStateChange, StartAudio and
 * StopSession all depend on that capability and handler. The _sessionStatus field moves among
 * unavilable, Idle and Capturing. The session object is released after init and after capture, and
 * each later call fetches it again through GetCurrentSession. Session signals reach
 * ActivationEvent, and captured bytes reach AudioDataEvent.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.ConversationalAgent;
using Windows.ApplicationModel.Background;

namespace MvaActivation.Win32
{
    public class ConversationalSessionController
    {
        private static string ClassName = typeof(ConversationalSessionController).Name;
        private static ConversationalSessionController _sInstance;
        private static object _sLock = new object();
        private const string _MVATriggerName = "QUATAVIK MVA Trigger";

        private ConversationalAgentSession _session;
        private MvaAudioHandler _mvaAudioHandler;

        public ActivationEventHandler ActivationEvent;
        public AudioDataEventHandler AudioDataEvent;

        private SessionStatus _sessionStatus;

        private SessionCapbility _sessionCapability;

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static ConversationalSessionController Instance
        {
            // Double-checked creation. The outer test skips the lock once the instance exists. The
            // inner test stops a second instance if two threads both saw null before one of them
            // took the lock.
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ConversationalSessionController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Init App's MVA session on app launching/resuming
        /// </summary>
        /// <returns>SessionCapbility</returns>
        public SessionCapbility InitSession()
        {
            // When the feature can't be unlocked, Unavilable is returned but the stored capability
            // and status fields are left as they were.
            if (!LafCheck())
            {
                return SessionCapbility.Unavilable;
            }

            // A session in use by audio capture is kept, with the capability found for it.
            if (_sessionStatus == SessionStatus.Capturing)
            {
                return _sessionCapability;
            }

            // Both fields are reset before the try block, so an exception caught below leaves the
            // result at Unavilable/unavilable.
            _sessionCapability = SessionCapbility.Unavilable;
            _sessionStatus = SessionStatus.unavilable;
            try
            {
                if (_session == null)
                {
                    _session = GetCurrentSession();
                }

                if (_session != null)
                {
                    if (_mvaAudioHandler == null)
                    {
                        _mvaAudioHandler = new MvaAudioHandler();
                        // Removing the handler before adding it keeps OnAudioDataEvent attached at
                        // most once.
                        _mvaAudioHandler.AudioDataEvent -= OnAudioDataEvent;
                        _mvaAudioHandler.AudioDataEvent += OnAudioDataEvent;
                    }

                    // Each later test raises the level over the one before it. With voice
                    // activation available and IsHwkws returning false, the result is
                    // SwkwsAvailable.
                    _sessionCapability = SessionCapbility.SessionAvailable;
                    _sessionStatus = SessionStatus.Idle;

                    if (_session.IsVoiceActivationAvailable)
                    {
                        _sessionCapability = SessionCapbility.SwkwsAvailable;
                        if (IsHwkws())
                        {
                            _sessionCapability = SessionCapbility.HwkwsAvailable; // optional, skip
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            // Mark _session for disposal once done.
            if (_session != null)
            {
                // The capability found above outlives the session object. Later calls get a fresh
                // session through GetCurrentSession, which attaches the event handlers again.
                _session.Dispose();
                _session = null;
            }

            return _sessionCapability;
        }

        /// <summary>
        /// Uninit App's MVA session on app suspending (or enter background)
        /// </summary>
        public async void UninitSession()
        {
            // Sends Inactive only when a session object is held and both the status and the
            // capability show an earlier successful init. Otherwise it does nothing.
            if ((_session != null)
                && (_sessionStatus != SessionStatus.unavilable)
                && (_sessionCapability != SessionCapbility.Unavilable)) 
            {
                await _session.RequestAgentStateChangeAsync(ConversationalAgentState.Inactive);
            }
        }

        /// <summary>
        /// Register MVA background task
        /// </summary>
        public bool RegisterMVATask()
        {
            bool bTaskExist = false;
    
            try
            {
                // Looks for an existing registration by name, ignoring case, so repeated calls
                // don't register a second task.
                foreach (var cur in BackgroundTaskRegistration.AllTasks)
                {
                    var backgroundTaskRegistration = (BackgroundTaskRegistration)cur.Value;
                    if (string.Compare(backgroundTaskRegistration.Name, _MVATriggerName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        bTaskExist = true;
                        break;
                    }
                }
                if (!bTaskExist)
                {
                    var builder = new BackgroundTaskBuilder();
                    var trigger = new ConversationalAgentTrigger();
                    builder.TaskEntryPoint = "MvaBackgroundTask.VoiceActivationTask";
                    builder.Name = _MVATriggerName;
                    builder.SetTrigger(trigger);
                    // The task runs the named entry point whenever the conversational agent
                    // trigger fires. The method reports true when the task already existed or was
                    // just registered, and false when the search or registration threw first.
                    var registration = builder.Register();
                    bTaskExist = true;
                }
            }
            catch (Exception)
            {
            }
            return bTaskExist;
        }

        /// <summary>
        /// Unregister MVA background task
        /// </summary>
        public void UnregisterMvaTask()
        {
            try
            {
                foreach (var cur in BackgroundTaskRegistration.AllTasks)
                {
                    var backgroundTaskRegistration = (BackgroundTaskRegistration)cur.Value;
                    if (string.Compare(backgroundTaskRegistration.Name, _MVATriggerName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Passing true also cancels an instance of the task that is running. Only
                        // the first registration with the matching name is removed.
                        backgroundTaskRegistration.Unregister(true);
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task<bool> RequestAgentStateChange(ActivationState state)
        {
            bool bRet = false;
            // A capability of Unavilable means InitSession has not succeeded, so no state request
            // is sent.
            if (_sessionCapability == SessionCapbility.Unavilable)
            {
                return bRet;
            }

            if (_session == null)
            {
                _session = GetCurrentSession();
            }
            if (_session == null)
            {
                return bRet;
            }

            // Maps the app's states onto the platform's. Processing becomes Working, and any value
            // outside the four cases falls back to Inactive.
            ConversationalAgentState eState = ConversationalAgentState.Inactive;
            switch (state)
            {
                case ActivationState.Inactive:   eState = ConversationalAgentState.Inactive;  break;
                case ActivationState.Dectecting: eState = ConversationalAgentState.Detecting; break;
                case ActivationState.Listening:  eState = ConversationalAgentState.Listening; break;
                case ActivationState.Processing: eState = ConversationalAgentState.Working; break;
            }
            var response = await _session.RequestAgentStateChangeAsync(eState);

            // Only a Success response counts. Any other response value yields false.
            if (response == ConversationalAgentSessionUpdateResponse.Success)
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Request QUATAVIK Service to start capturing audio
        /// </summary>
        /// <returns>true: success need to start, false: the session can't start</returns>
        public async Task<bool> StartAudio()
        {
            // A capability other than Unavilable also means InitSession created _mvaAudioHandler,
            // which the call below relies on.
            if (_sessionCapability == SessionCapbility.Unavilable)
            {
                return false;
            }

            // Repeated starts while capturing return true without touching the handler.
            if (_sessionStatus == SessionStatus.Capturing)
            {
                return true;
            }

            if (_sessionStatus != SessionStatus.Idle)
            {
                return false;
            }

            if (_session == null)
            {
                _session = GetCurrentSession();
            }
            if (_session == null)
            {
                return false;
            }

            // On success the session object is kept in _session, because StopSession passes it
            // back to StopAudioAsync.
            bool bRet = await _mvaAudioHandler.StartAudioAsync(_session);
            if (bRet)
            {
                _sessionStatus = SessionStatus.Capturing;
                return true;
            }

            // Mark _session for disposal once done.
            _session.Dispose();
            // After a failed start the status stays Idle, so a later call can retry with a freshly
            // fetched session.
            _session = null;

            return false;
        }

        /// <summary>
        /// Request QUATAVIK Service to listen HWKWS (optional)
        /// </summary>
        /// <returns>true: success need to start, false: the session can't start</returns>
        public async Task<bool> ListenHwkws()
        {
            bool bRet = false;
            // EnableHwkws reports unavilable for either argument, so this method returns false.
            HwkwsStatus status = await EnableHwkws(true);
            if (HwkwsStatus.ok == status) 
            {
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Request to end the current QUATAVIK session
        /// </summary>
        /// <returns>true: done (so no need to stop)</returns>
        public async Task<bool> StopSession()
        {
            bool bRet = false;
            // Nothing is running in these states, so true tells the caller there is nothing to
            // stop.
            if ((_sessionStatus == SessionStatus.unavilable)
                || (_sessionStatus == SessionStatus.Idle))
            {
                bRet = true;
                return bRet;
            }

            if (_sessionStatus == SessionStatus.Listening) // only HWKWS
            {
                HwkwsStatus status = await EnableHwkws(false);
                // Turning keyword listening off returns to Idle, unless the keyword service
                // reports itself unavilable. Either way the method returns false.
                _sessionStatus = ((status == HwkwsStatus.unavilable) ? SessionStatus.unavilable : SessionStatus.Idle);
                return bRet;
            }

            if (null != _session)
            {
                // Stops capture on the same session that StartAudio used, then releases it and
                // returns to Idle. The result is still false, so the caller knows a stop took
                // place.
                await _mvaAudioHandler.StopAudioAsync(_session);

                // Mark _session for disposal once done.
                _session.Dispose();
                _session = null;

                _sessionStatus = SessionStatus.Idle;
            }

            return bRet;
        }

        /// <summary>
        /// Asks the platform to unlock the conversational agent limited-access feature with a
        /// feature id, a token and an attestation text. Available and AvailableWithoutToken both
        /// count as unlocked.
        /// </summary>
        private bool LafCheck()
        {
            var laf = Windows.ApplicationModel.LimitedAccessFeatures.TryUnlockFeature(
                            "com.microsoft.windows.applicationmodel.conversationalagent_v1",
                            "YOUR_LAF_TOKEN",
                            "YOUR_PUBLISHER_ID has registered their use of com.microsoft.windows.applicationmodel.conversationalagent_v1 with Microsoft and agrees to the terms of use.");

            if ((laf.Status == Windows.ApplicationModel.LimitedAccessFeatureStatus.Available)
                || (laf.Status == Windows.ApplicationModel.LimitedAccessFeatureStatus.AvailableWithoutToken))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the current session with its events attached, so a detected keyword or an
        /// interruption reaches ActivationEvent.
        /// </summary>
        private ConversationalAgentSession GetCurrentSession()
        {
            var session = ConversationalAgentSession.GetCurrentSessionSync();
            if (session != null)
            {
                session.SignalDetected += SignalDetectedEventReceived;
                session.SessionInterrupted += SessionInterruptedEventReceived;
                session.SystemStateChanged += SystemStateChangedEventReceived;
            }
            return session;
        }

        /// <summary>
        /// Always reports no hardware keyword spotter, so InitSession never goes past
        /// SwkwsAvailable.
        /// </summary>
        private bool IsHwkws()
        {
            return false;
        }

        private async Task<HwkwsStatus> EnableHwkws(bool enable)
        {
            return HwkwsStatus.unavilable;
        }

        /// <summary>
        /// Relays each buffer from the audio handler unchanged. The call is skipped when nobody has
        /// subscribed.
        /// </summary>
        private void OnAudioDataEvent(byte[] data)
        {
            AudioDataEvent?.Invoke(data);
        }

        private void SystemStateChangedEventReceived(ConversationalAgentSession sender, ConversationalAgentSystemStateChangedEventArgs args)
        {
            // Reads the kind of system state change and discards it. No state in this class
            // changes.
            _ = args.SystemStateChangeType;
        }

        private void SignalDetectedEventReceived(ConversationalAgentSession sender, object args)
        {
            // A detected signal is passed to subscribers together with the platform's event
            // argument object.
            ActivationEvent?.Invoke(ActivationEventType.SignalDetected, args);
        }

        private void SessionInterruptedEventReceived(ConversationalAgentSession sender, object args)
        {
            // An interruption is reported through the same event as signals and is told apart by
            // its ActivationEventType value. The stored status is not changed here.
            ActivationEvent?.Invoke(ActivationEventType.SessionInterrupted, args);
        }
    }
}
