/*
 * Runs a process-wide singleton between a local ChannelServer and the rest of the plugin: it
 * handles register requests from connecting clients, keeps one ClientContext per ClientType, and
 * forwards other incoming JSON messages through MessageEvent and channel lifecycle changes through
 * NotifyEvent. Outgoing messages go through SendMessage, which sends straight to a registered
 * client or, for the two launchable types, starts a background thread that launches the client
 * program and waits for it to register. A manual-reset wait handle per launchable type links the
 * two paths: registration sets it, disconnect and a fresh launch reset it, and the launch thread
 * waits on it. Initial must run before any client can register, and Uninitial stops the channel.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Newtonsoft.Json.Linq;

namespace Evritra.Voice.ModulePlugin
{
    public class ServerMessageController
    {
        /// <summary>
        /// Raised for every parsed message that is not a register request, with the sender's
        /// ClientType and the serial number needed to answer it through ResponseMessage.
        /// </summary>
        public MessageEventHanler MessageEvent;
        /// <summary>
        /// Raised for ServerStart, ServerStop, ClientLogin and ClientLogout; for the client notices
        /// objPara carries the ClientContext, and nPara is 0 in every call made here.
        /// </summary>
        public NotifyEventHanler NotifyEvent;
        private static ServerMessageController _sInstance = null;
        /// <summary>
        /// Registered clients keyed by type, so at most one context per type; the send, response,
        /// register and disconnect paths lock on the dictionary itself.
        /// </summary>
        private Dictionary<Common.ClientType, ClientContext> _clientList;
        /// <summary>
        /// Only FloatingPoint and Kuwo have an entry, which is what makes a type launchable; each
        /// handle is signaled while that client is registered.
        /// </summary>
        private Dictionary<Common.ClientType, EventWaitHandle> _isLaunchableList;
        private static string ClassName = typeof(ServerMessageController).Name;
        private static object _sLock = new object();

        /// <summary>
        /// Feature switches set by Initial and reported to every client in its register response;
        /// CognitiveEnabled false also refuses FloatingPoint registration.
        /// </summary>
        public bool CognitiveEnabled { get; private set; }
        public bool TranslationEnabled { get; private set; }
        public bool VoiceinputEnabled { get; private set; }

        /// <summary>
        /// Per-type locks; the FloatingPoint and Kuwo launch threads take theirs so only one
        /// launch-and-wait per type runs at a time.
        /// </summary>
        private readonly object _client_FloatingPoint_Mutex = new object();
        private readonly object _client_PCManager_Mutex = new object();
        private readonly object _client_Kuwo_Mutex = new object();
        private readonly object _client_MusicXT_Mutex = new object();
        private readonly object _client_Assistant_Mutex = new object();
        private readonly object _client_MediaCard_Mutex = new object();

        /// <summary>
        /// Private so instances come only from Instance; the wait handles start unsignaled because
        /// no client is registered yet.
        /// </summary>
        private ServerMessageController()
        {
            _clientList = new Dictionary<Common.ClientType, ClientContext>();
            _isLaunchableList = new Dictionary<Common.ClientType, EventWaitHandle>
            {
                { Common.ClientType.FloatingPoint, new EventWaitHandle(false, EventResetMode.ManualReset) },
                { Common.ClientType.Kuwo, new EventWaitHandle(false, EventResetMode.ManualReset) }
            };
        }

        public static ServerMessageController Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // the inner one stops two first callers from each creating one.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ServerMessageController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Stores the feature switches, attaches the channel handlers before starting the channel
        /// so its start notice is not missed, and always returns true.
        /// </summary>
        public bool Initial(bool cognitiveEnabled = true, bool translationEnabled = true, bool voiceinputEnabled = true)
        {
            CognitiveEnabled = cognitiveEnabled;
            TranslationEnabled = translationEnabled;
            VoiceinputEnabled = voiceinputEnabled;

            ChannelServer.Instance.ChannelMessageEvent += OnChannelMessageEvent;
            ChannelServer.Instance.ChannelNotifyEvent += OnChannelNotifyEvent;
            ChannelServer.Instance.StartChannel("127.0.0.1", 8346);

            return true;
        }

        /// <summary>
        /// Stops the channel while the handlers are still attached, then detaches them in reverse
        /// order of Initial.
        /// </summary>
        public void Uninitial()
        {
            ChannelServer.Instance.StopChannel();
            ChannelServer.Instance.ChannelNotifyEvent -= OnChannelNotifyEvent;
            ChannelServer.Instance.ChannelMessageEvent -= OnChannelMessageEvent;
        }

        public bool IsClientRegistered(Common.ClientType clientType)
        {
            if (_clientList.ContainsKey(clientType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the message was handed to ChannelServer for a registered client or a
        /// launch thread was started, and false when the client is absent and isNeedLaunch is
        /// false, the type cannot be launched, or an exception occurs.
        /// </summary>
        public bool SendMessage(string message, Common.ClientType clienttype, Common.MessageCallback callback = null, bool isNeedLaunch = true, string parameter = null)
        {
            try
            {
                Common.Logger.Instance.Debug(ClassName, "SendMessage", "ClientType is {0}, Message is {1}", clienttype, message);

                Common.LogonState logonState = Common.NativeHelper.GetLogonState();
                Common.Logger.Instance.Debug(ClassName, "SendMessage", "Logon state is {0}", logonState.ToString());

                // the message shouldn't be send when lock screen page, and no user is logged in
                if (logonState == Common.LogonState.Locked)
                {
                    Common.Logger.Instance.Info(ClassName, "SendMessage", "Stop Proceed when lock screen page, and no user is logged in", clienttype.ToString());

                    // Returns true although nothing is sent, so a locked session is not reported
                    // to the caller as a failure.
                    return true;
                }

                // Lookup and send run under the dictionary lock so a disconnect cannot remove the
                // context between the check and the send.
                lock (_clientList)
                {
                    if (_clientList.ContainsKey(clienttype))
                    {
                        ClientContext ctx = _clientList[clienttype];
                        Common.Logger.Instance.Debug(ClassName, "SendMessage", "client {0} is registed, processing 1 message is: {1}", clienttype.ToString(), message);

                        return ChannelServer.Instance.SendMessage(ctx, message, callback, false);
                    }
                }

                // Reached when the type has no registered context; the launch path runs outside
                // the lock because it only starts a thread.
                Common.Logger.Instance.Debug(ClassName, "SendMessage", "client {0}  isn't registed, isNeedLaunch: {1} processing 2 message is: {2}", clienttype.ToString(), isNeedLaunch, message);
                if (isNeedLaunch)
                {
                    Common.Logger.Instance.Info(ClassName, "SendMessage", "Call LaunchAndSendMessage ({0}), processing 3 message is: {1}", clienttype.ToString(), message);

                    return LaunchAndSendMessage(clienttype, message, callback, parameter);
                }

                return false;
            }
            catch (System.Exception ex)
            {
                Common.Logger.Instance.Error(ClassName, "SendMessage", "exception is {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Answers a client request by serial number; returns false without sending when that type
        /// is not registered, for example after it disconnected.
        /// </summary>
        public bool ResponseMessage(string message, Common.ClientType clienttype, ushort serialnum)
        {
            lock (_clientList)
            {
                if (_clientList.ContainsKey(clienttype))
                {
                    ClientContext ctx = _clientList[clienttype];
                    return ChannelServer.Instance.ResponseMessage(ctx, message, serialnum, false);
                }
            }

            return false;
        }

        /// <summary>
        /// Handles every incoming message from ChannelServer; a register request is consumed here
        /// and never reaches MessageEvent, and any parse or lookup failure is logged and the
        /// message dropped.
        /// </summary>
        private void OnChannelMessageEvent(ClientContext ctx, string message, ushort serialnum)
        {
            try
            {
                JObject dataObj = JObject.Parse(message);
                // Only the register request is spelled in lower case; a ClientMessage has Msg and
                // Command and goes on to MessageEvent.
                string msg = dataObj["msg"]?.ToString();
                string cmd = dataObj["command"]?.ToString();

                // Both fields must match exactly; a register request without content gets no
                // response at all.
                if ("connect".Equals(msg) 
                    && "register".Equals(cmd))
                {
                    lock (_clientList)
                    {
                        if (dataObj["content"] != null)
                        {
                            // The name is stored on the context even when the type turns out to be
                            // unknown or refused.
                            ctx.Name = dataObj["content"]["name"].ToString();
                            Common.ClientType clientType = MessageAssembler.ClientNameToType(dataObj["content"]["type"].ToString());

                            // An unrecognised type is refused with error 11101 and leaves the list
                            // unchanged.
                            if (clientType == Common.ClientType.Unknown)
                            {
                                string response_error_name = MessageAssembler.RegisterResponse(false, 11101, null);
                                ChannelServer.Instance.ResponseMessage(ctx, response_error_name, serialnum, false);
                                return;
                            }

                            // A new registration of a type replaces the old context, so the latest
                            // connection of that type wins and the earlier context no longer gets
                            // sends.
                            if (_clientList.ContainsKey(clientType))
                            {
                                _clientList.Remove(clientType);
                            }

                            // Checked after the removal, so a refused FloatingPoint, answered with
                            // 11103, also drops any previously stored FloatingPoint context and
                            // the list is left without one.
                            if (clientType == Common.ClientType.FloatingPoint && !CognitiveEnabled)
                            {
                                string response_disable_cognitive = MessageAssembler.RegisterResponse(false, 11103, null);
                                ChannelServer.Instance.ResponseMessage(ctx, response_disable_cognitive, serialnum, false);
                                return;
                            }

                            // Type and flag are set before the context is published; the
                            // disconnect handler later finds the entry through ctx.ClientType.
                            ctx.ClientType = clientType;
                            ctx.IsRegistered = true;
                            _clientList.Add(clientType, ctx);

                            Common.Logger.Instance.Info(ClassName, "OnChannelMessageEvent", "New Client: {0} is Registered", clientType.ToString());
                            // Signals any launch thread waiting for this type; that thread then
                            // blocks on _clientList until this handler releases it, so the
                            // register response below goes out before the queued message.
                            SetEventWaitHandle(clientType);

                            // Tells the client which features are on; the voice-input switch is
                            // sent under the key dictationenabled.
                            JObject respObj = new JObject();
                            respObj.Add("cognitiveenabled", CognitiveEnabled);
                            respObj.Add("translationenabled", TranslationEnabled);
                            respObj.Add("dictationenabled", VoiceinputEnabled);
                            string response = MessageAssembler.RegisterResponse(true, 0, respObj);
                            ChannelServer.Instance.ResponseMessage(ctx, response, serialnum, false);
                            NotifyEvent?.Invoke(MessageNotify.ClientLogin, clientType, ctx, 0);                            
                        }
                    }
                    return;
                }

                // Anything other than a register request is forwarded with the type recorded at
                // registration, so the subscriber can reply via ResponseMessage with the same
                // serialnum.
                MessageEvent?.Invoke(ctx.ClientType, message, serialnum);
            }
            catch (System.Exception ex)
            {
                Common.Logger.Instance.Error(ClassName, "OnChannelMessageEvent", "Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps channel events to NotifyEvent: start becomes ServerStart, stop and halt both become
        /// ServerStop, and a disconnect carries its ClientContext in data.
        /// </summary>
        private void OnChannelNotifyEvent(ChannelEvent evt, object data)
        {
            if (evt == ChannelEvent.TcpStarted)
            {
                NotifyEvent?.Invoke(MessageNotify.ServerStart, Common.ClientType.Unknown, null, 0);
            }
            else if (evt == ChannelEvent.TcpStopped || evt == ChannelEvent.TcpHalt)
            {
                NotifyEvent?.Invoke(MessageNotify.ServerStop, Common.ClientType.Unknown, null, 0);
            }
            else if (evt == ChannelEvent.TcpDisconnect)
            {
                ClientContext ctx = (ClientContext)data;
                if (ctx != null)
                {
                    lock (_clientList)
                    {
                        // Removes only when the stored entry is this very context, so a disconnect
                        // of a connection already replaced by a newer registration of the same
                        // type does not evict the newer one.
                        if (_clientList.ContainsKey(ctx.ClientType) && _clientList[ctx.ClientType] == ctx)
                        {
                            _clientList.Remove(ctx.ClientType);
                            // Keeps the handle matching the list: signaled only while the type is
                            // registered.
                            ResetEventWaitHandle(ctx.ClientType);
                        }
                    }
                    // ClientLogout is raised for every disconnected context, including ones that
                    // never registered or were already replaced.
                    NotifyEvent?.Invoke(MessageNotify.ClientLogout, ctx.ClientType, ctx, 0);
                }
            }
        }

        /// <summary>
        /// Types without a launch handle are ignored, so only FloatingPoint and Kuwo are ever
        /// signaled or reset.
        /// </summary>
        private void SetEventWaitHandle(Common.ClientType clientType)
        {
            if (_isLaunchableList.ContainsKey(clientType))
            {
                // 设置后，WaitHandle处于终止态
                _isLaunchableList[clientType].Set();
            }
        }

        private void ResetEventWaitHandle(Common.ClientType clientType)
        {
            if (_isLaunchableList.ContainsKey(clientType))
            {
                // 设置后，WaitHandle处于非终止态
                _isLaunchableList[clientType].Reset();
            }
        }

        /// <summary>
        /// Starts a background thread so the caller never blocks for the up-to-30-second wait; true
        /// means only that the thread started, and types other than FloatingPoint and Kuwo return
        /// false.
        /// </summary>
        private bool LaunchAndSendMessage(Common.ClientType clientType, string message, Common.MessageCallback callback = null, string parameter = null)
        {
            bool ret = false;
            if (_isLaunchableList.ContainsKey(clientType))
            {
                if (clientType == Common.ClientType.FloatingPoint)
                {
                    // Background threads do not keep the process alive, so a pending wait is
                    // abandoned at exit.
                    Thread msgThread = new Thread(LaunchAndSendMsg_FloatingPoint)
                    {
                        Name = "SendMsgToFloatingPoint",
                        IsBackground = true
                    };
                    
                    LaunchParam data = new LaunchParam { Message = message, Callback = callback };
                    // A null or empty parameter is replaced by a fixed default argument for the
                    // FloatingPoint launch; the Kuwo path passes parameter through unchanged.
                    data.Parameter = string.IsNullOrEmpty(parameter) ? "quatavik" : parameter;

                    msgThread.Start(data);
                    Common.Logger.Instance.Info(ClassName, "LaunchAndSendMessage", "(FloatingPoint) Send thread start with message: {0}", message);
                    ret = true;
                }
                else if (clientType == Common.ClientType.Kuwo)
                {
                    Thread msgThread = new Thread(LaunchAndSendMsg_Kuwo)
                    {
                        Name = "SendMsgToKuwo",
                        IsBackground = true
                    };

                    LaunchParam data = new LaunchParam { Parameter = parameter, Message = message, Callback = callback };
                    msgThread.Start(data);
                    Common.Logger.Instance.Info(ClassName, "LaunchAndSendMessage", "(MusicKuwo) Send thread start with message: {0}", message);
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs on its own thread; the type's mutex makes concurrent sends queue up, so a second
        /// caller waits for the first launch and wait to finish and, if the client registered
        /// meanwhile, skips launching.
        /// </summary>
        private void LaunchAndSendMsg_FloatingPoint(object data)
        {
            Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_FloatingPoint", "begin: {0}", (data as LaunchParam)?.Message?.ToString());
            lock (_client_FloatingPoint_Mutex)
            {
                LaunchParam parameter = data as LaunchParam;
                if (parameter == null)
                {
                    Common.Logger.Instance.Error(ClassName, "LaunchAndSendMsg_FloatingPoint", "LaunchParam is null");
                    return;
                }
                Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_FloatingPoint", "processing 1 {0}", parameter.Message);

                // Launches only when the type is not registered; otherwise it goes straight to the
                // wait, which passes at once because the handle is signaled while registered.
                if (!_clientList.ContainsKey(Common.ClientType.FloatingPoint))
                {
                    // 启动指令
                    string filePath = Common.RegistryManager.GetPCManagerInstallPath();
                    // Without an install path nothing is launched and the message is dropped.
                    if (string.IsNullOrEmpty(filePath))
                    {
                        return;
                    }

                    // Builds the executable path inside the widget subfolder of the install
                    // directory.
                    filePath = System.IO.Path.Combine(filePath, "widget");
                    string fileName = System.IO.Path.Combine(filePath, "SpeedBall.exe");
                    if (string.IsNullOrEmpty(fileName))
                    {
                        Common.Logger.Instance.Error(ClassName, "LaunchAndSendMsg_FloatingPoint", "Launch failed as fileName is null");
                        return;
                    }
                    if (!System.IO.File.Exists(fileName))
                    {
                        Common.Logger.Instance.Error(ClassName, "LaunchAndSendMsg_FloatingPoint", "Launch failed as fileName isn't exist");
                        return;
                    }

                    // On a false result the message is dropped and the handle is left as it was.
                    bool ret = Common.NativeWrapper.LaunchAdminAppInUser(fileName, parameter.Parameter);
                    if (!ret)
                    {
                        Common.Logger.Instance.Error(ClassName, "LaunchAndSendMsg_FloatingPoint", "LaunchAppInUser result is: {0}, file path is: {1}", ret, fileName);
                        return;
                    }
                    else
                    {
                        Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_FloatingPoint", "LaunchAppInUser result is: {0}, file path is: {1}", ret, fileName);
                        // Clears the signal so the wait below blocks until the launched client
                        // registers and SetEventWaitHandle signals it.
                        _isLaunchableList[Common.ClientType.FloatingPoint].Reset();
                        Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_FloatingPoint", "FloatingPoint signal is reset!");
                    }

                }

                // A null or empty message makes the call a pure launch: the program is started but
                // nothing is waited for or sent.
                if (string.IsNullOrEmpty(parameter.Message))
                {
                    Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_FloatingPoint", "message is null, return");
                    return;
                }

                // Waits up to 30000 ms for registration; on timeout the message is only logged and
                // dropped, and the callback is never handed to ChannelServer.
                if (_isLaunchableList[Common.ClientType.FloatingPoint].WaitOne(30000))
                {
                    lock (_clientList)
                    {
                        // Checked again under the lock because the client may have disconnected
                        // between the signal and this point.
                        if (_clientList.ContainsKey(Common.ClientType.FloatingPoint))
                        {
                            ClientContext ctx = _clientList[Common.ClientType.FloatingPoint];
                            ChannelServer.Instance.SendMessage(ctx, parameter.Message, parameter.Callback, false);
                            Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_FloatingPoint", "Send complete, message is: {0}", parameter.Message);
                        }
                    }
                }
                else
                {
                    Common.Logger.Instance.Error(ClassName, "LaunchAndSendMsg_FloatingPoint", "Timeout - {0}", parameter.Message);
                }
            }
        }
        
        /// <summary>
        /// Same launch-then-wait sequence as the FloatingPoint thread, under the Kuwo mutex and
        /// handle.
        /// </summary>
        private void LaunchAndSendMsg_Kuwo(object data)
        {
            Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_Kuwo", "begin: {0}", (data as LaunchParam)?.Message?.ToString());
            lock (_client_Kuwo_Mutex)
            {
                LaunchParam parameter = data as LaunchParam;
                if (parameter == null)
                {
                    Common.Logger.Instance.Error(ClassName, "LaunchAndSendMsg_Kuwo", "LaunchParam is null");
                    return;
                }
                Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_Kuwo", "processing 1 {0}", parameter.Message);

                if (!_clientList.ContainsKey(Common.ClientType.Kuwo))
                {
                    // The install location goes straight to LaunchAppInUser, whose result alone
                    // decides whether to go on; a false result drops the message.
                    string filePath = Common.RegistryManager.GetKuwoInstallLocation();
                    bool ret = Common.NativeWrapper.LaunchAppInUser(filePath, parameter.Parameter, false);
                    if (!ret)
                    {
                        Common.Logger.Instance.Error(ClassName, "LaunchAndSendMsg_Kuwo", "LaunchAppInUser result is: {0}, file path is: {1}", ret, filePath);
                        return;
                    }
                    else
                    {
                        Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_Kuwo", "LaunchAppInUser result is: {0}, file path is: {1}", ret, filePath);
                        _isLaunchableList[Common.ClientType.Kuwo].Reset();
                        Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_Kuwo", "Kuwo signal is reset!");
                    }
                }

                if (string.IsNullOrEmpty(parameter.Message))
                {
                    Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_Kuwo", "message is null, return");
                    return;
                }

                // Same 30-second wait as the FloatingPoint path; a timeout logs and drops the
                // message.
                if (_isLaunchableList[Common.ClientType.Kuwo].WaitOne(30000))
                {
                    lock (_clientList)
                    {
                        if (_clientList.ContainsKey(Common.ClientType.Kuwo))
                        {
                            ClientContext ctx = _clientList[Common.ClientType.Kuwo];
                            ChannelServer.Instance.SendMessage(ctx, parameter.Message, parameter.Callback, false);
                            Common.Logger.Instance.Info(ClassName, "LaunchAndSendMsg_Kuwo", "Send complete, message is: {0}", parameter.Message);
                        }
                    }
                }
                else
                {
                    Common.Logger.Instance.Error(ClassName, "LaunchAndSendMsg_Kuwo", "Timeout - {0}", parameter.Message);
                }
            }
        }
    }
}
