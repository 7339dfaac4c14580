using Evritra.Voice.Common;
using Evritra.Voice.SpeechHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ServiceStrings = Evritra.Voice.Localization.Service.StringResources;

namespace Evritra.Voice.AssistantService
{
    /// <summary>
    /// The service's side of speech translation, subtitles and voice input: starts and stops one
    /// session at a time for the client that asks, and pushes what the session hears to it as
    /// ServiceMessages of the same Msg (Translation, Subtitle, VoiceInput).
    /// </summary>
    public class VoiceSpeechController
    {
        #region Member

        private static readonly string ClassName = typeof(VoiceSpeechController).Name;
        private static VoiceSpeechController _sInstance = null;
        private static readonly object _sLock = new object();

        private readonly object _sessionLock = new object();
        private readonly CloudSpeechService _cloud = new CloudSpeechService();
        private Action<string, string> _pushToClient;
        private SpeechSession _session;

        #endregion

        #region Singleton

        public static VoiceSpeechController Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new VoiceSpeechController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        private VoiceSpeechController()
        {
        }

        #endregion

        #region Public

        /// <summary>
        /// pushToClient sends a ServiceMessage, as json, to the client of that name.
        /// </summary>
        public void Initial(Action<string, string> pushToClient)
        {
            Logger.Instance.Info(ClassName, "Initial");
            _pushToClient = pushToClient;
        }

        public void Unintial()
        {
            Logger.Instance.Info(ClassName, "Unintial");
            lock (_sessionLock)
            {
                if (_session != null)
                {
                    StopSession();
                }
            }
            _pushToClient = null;
        }

        /// <summary>
        /// Handles the Start and Stop messages of translation, subtitle and voice input; false for
        /// any other message.
        /// </summary>
        public bool ProcessClientMessage(string clientName, ushort serialNum, ClientMessage message)
        {
            string command = message?.Command ?? string.Empty;
            int split = command.LastIndexOf('_');
            if (split < 0)
            {
                return false;
            }

            SpeechKind kind;
            switch (command.Substring(0, split))
            {
                case "Translation": kind = SpeechKind.Translation; break;
                case "Subtitle": kind = SpeechKind.Subtitle; break;
                case "VoiceInput": kind = SpeechKind.VoiceInput; break;
                default: return false;
            }

            Logger.Instance.Info(ClassName, "ProcessClientMessage", "client={0}, serial={1}, command={2}", clientName, serialNum, command);
            switch (command.Substring(split + 1))
            {
                case "Start":
                    Start(kind, clientName, message.Content?.Content);
                    return true;
                case "Stop":
                    Stop(kind, clientName);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Ends the session of a client that left the channel, so that it can start one again.
        /// </summary>
        public void ClientLeft(string clientName)
        {
            Logger.Instance.Info(ClassName, "ClientLeft", "client={0}", clientName);
            lock (_sessionLock)
            {
                if (_session != null && _session.ClientName == clientName)
                {
                    StopSession();
                }
            }
        }

        #endregion

        #region Session

        enum SpeechKind
        {
            Translation,
            Subtitle,
            VoiceInput,
        }

        class SpeechSession
        {
            public SpeechKind Kind;
            public string ClientName;
            public string FromLanguage;
            public string ToLanguage;
            public string SavingPathName;
            public List<AudioDevice> Devices;
            public DateTime StartTime;
            public ManualResetEvent StopEvent = new ManualResetEvent(false);
            public Thread Thread;
        }

        private void Start(SpeechKind kind, string clientName, object request)
        {
            lock (_sessionLock)
            {
                // The three requests share their fields; voice input always listens to the microphone.
                var data = ReadRequest(request);
                var session = new SpeechSession
                {
                    Kind = kind,
                    ClientName = clientName,
                    FromLanguage = data?.FromLanguage,
                    ToLanguage = data?.ToLanguage,
                    SavingPathName = kind == SpeechKind.VoiceInput ? null : data?.SaveingPathName,
                };
                var source = kind == SpeechKind.VoiceInput ? InputSourceType.MIC : data?.Source ?? InputSourceType.NON;
                string errorMsg = data == null ? "Invalid request" : null;

                // One session at a time, whoever asks, as the speech client allows one of the three.
                if (errorMsg == null && _session != null)
                {
                    errorMsg = kind == SpeechKind.VoiceInput ? ServiceStrings.VOICEINPUT_ALREADY_USED : ServiceStrings.TRANSLATION_ALREADY_USED;
                }
                if (errorMsg == null && !_cloud.IsSupported(session.FromLanguage))
                {
                    errorMsg = "Source language is not supported";
                }
                if (errorMsg == null && !_cloud.IsSupported(session.ToLanguage))
                {
                    errorMsg = "Target language is not supported";
                }
                if (errorMsg == null)
                {
                    session.Devices = OpenDevices(source);
                    if (session.Devices == null)
                    {
                        errorMsg = string.Format("No audio device for {0}", source);
                    }
                }

                if (errorMsg != null)
                {
                    Logger.Instance.Error(ClassName, "Start", "{0} start failed: {1}", kind, errorMsg);
                    string errorCode = kind == SpeechKind.VoiceInput ? "VOICEINPUT_START_FAILED" : "TRANSLATION_START_FAILED";
                    Push(kind, clientName, EngineTranslationStatus.StartFailed, errorCode, errorMsg, -1, null);
                    return;
                }

                session.StartTime = DateTime.Now;
                session.Thread = new Thread(() => RunSession(session)) { IsBackground = true, Name = "Speech " + kind };
                _session = session;
                Push(kind, clientName, EngineTranslationStatus.Started, null, null, -1, null);
                session.Thread.Start();
                Logger.Instance.Info(ClassName, "Start", "{0} started for {1}, {2} to {3}", kind, clientName, session.FromLanguage, session.ToLanguage);
            }
        }

        /// <summary>
        /// Stops the asker's session of that kind; the asker is told Stopped in any case, so a
        /// client that lost track of its session returns to idle.
        /// </summary>
        private void Stop(SpeechKind kind, string clientName)
        {
            lock (_sessionLock)
            {
                if (_session != null && _session.Kind == kind && _session.ClientName == clientName)
                {
                    StopSession();
                }
                else
                {
                    Push(kind, clientName, EngineTranslationStatus.Stopped, null, null, -1, null);
                }
            }
        }

        /// <summary>
        /// Ends the running session and tells its client; the caller holds _sessionLock.
        /// </summary>
        private void StopSession()
        {
            var session = _session;
            _session = null;
            session.StopEvent.Set();
            session.Thread.Join();
            Push(session.Kind, session.ClientName, EngineTranslationStatus.Stopped, null, null, -1, null);
            Logger.Instance.Info(ClassName, "StopSession", "{0} stopped for {1}", session.Kind, session.ClientName);
        }

        private static List<AudioDevice> OpenDevices(InputSourceType source)
        {
            var devices = new List<AudioDevice>();
            if (source == InputSourceType.MIC || source == InputSourceType.BOTH)
            {
                devices.Add(AudioDevice.Open(false));
            }
            if (source == InputSourceType.SPEAKER || source == InputSourceType.BOTH)
            {
                devices.Add(AudioDevice.Open(true));
            }
            return devices.Count == 0 || devices.Contains(null) ? null : devices;
        }

        /// <summary>
        /// Hears the devices in turn until stopped; each sentence is recognized, translated and
        /// pushed, first as new, then as complete.
        /// </summary>
        private void RunSession(SpeechSession session)
        {
            int sentenceCount = 0;
            try
            {
                while (!session.StopEvent.WaitOne(0))
                {
                    foreach (var device in session.Devices)
                    {
                        var heard = device.Listen(session.StopEvent);
                        if (heard == null)
                        {
                            continue;
                        }

                        var now = DateTime.Now;
                        Push(session.Kind, session.ClientName, EngineTranslationStatus.Sound, null, null, device.Intensity, null);

                        var sentence = new SpeechSentenceData
                        {
                            SentenceId = (++sentenceCount).ToString(),
                            IsNew = true,
                            SourceText = _cloud.Recognize(heard, session.FromLanguage),
                            CurrentTime = now,
                            CurrentOffset = now - session.StartTime,
                        };
                        sentence.TargetText = _cloud.Translate(sentence.SourceText, session.FromLanguage, session.ToLanguage);
                        Push(session.Kind, session.ClientName, EngineTranslationStatus.Translating, null, null, -1, sentence);

                        sentence.IsNew = false;
                        sentence.IsEnd = true;
                        Push(session.Kind, session.ClientName, EngineTranslationStatus.Translating, null, null, -1, sentence);
                        WriteTranscript(session, sentence);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "RunSession", "Exception={0}", ex.Message);
            }
        }

        /// <summary>
        /// Appends the sentence to the file the request named: "time **** offset", source, target.
        /// </summary>
        private static void WriteTranscript(SpeechSession session, SpeechSentenceData sentence)
        {
            if (string.IsNullOrEmpty(session.SavingPathName))
            {
                return;
            }

            try
            {
                File.AppendAllText(session.SavingPathName, string.Format("{0} **** {1}{4}{2}{4}{3}{4}",
                    sentence.CurrentTime, sentence.CurrentOffset, sentence.SourceText, sentence.TargetText, Environment.NewLine));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "WriteTranscript", "Failed for {0}", ex.Message);
            }
        }

        #endregion

        #region Messages

        private static TranslationRequestData ReadRequest(object request)
        {
            try
            {
                return request == null ? null : JObject.FromObject(request).ToObject<TranslationRequestData>();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ReadRequest", "Exception={0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends one status to the client as a ServiceMessage whose content is the status content
        /// of that kind; the three status enums hold their members at the same values.
        /// </summary>
        private void Push(SpeechKind kind, string clientName, EngineTranslationStatus status, string errorCode, string errorMsg, int intensity, SpeechSentenceData data)
        {
            object content;
            switch (kind)
            {
                case SpeechKind.Subtitle:
                    content = new SubtitleStatusContent { Status = (EngineSubtitleStatus)(int)status, ErrorCode = errorCode, ErrorMsg = errorMsg, Intensity = intensity, Data = data };
                    break;
                case SpeechKind.VoiceInput:
                    content = new VoiceInputStatusContent { Status = (EngineVoiceInputStatus)(int)status, ErrorCode = errorCode, ErrorMsg = errorMsg, Intensity = intensity, Data = data };
                    break;
                default:
                    content = new TranslationStatusContent { Status = status, ErrorCode = errorCode, ErrorMsg = errorMsg, Intensity = intensity, Data = data };
                    break;
            }

            string msg = kind.ToString();
            var message = new ServiceMessage
            {
                Msg = msg,
                Command = msg + "_Status",
                Content = new ContentData { Name = msg, ContentType = content.GetType(), Content = content },
            };

            try
            {
                _pushToClient?.Invoke(clientName, JsonConvert.SerializeObject(message));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Push", "client={0}, Exception={1}", clientName, ex.Message);
            }
        }

        #endregion
    }
}
