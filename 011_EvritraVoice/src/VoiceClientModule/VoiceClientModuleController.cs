/*
 * Routes voice service requests to module handlers and passes their results and UI requests back
 * out. A caller first hands in a Dispatcher through Initial(Dispatcher). Until that happens,
 * ProcessOperation refuses all work. After it, ProcessOperation lowercases the service name, looks
 * up one of the module singletons and passes it the raw message and serial number. The AIMeeting
 * and MediaCard modules call the internal *Execute methods, which raise the public events for
 * subscribers. ResponseOfOperation sends status replies over the shared ChannelClient, and
 * SendMessageToService pushes JSON messages the other way.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.MediaCard;
using Evritra.Voice.DataModels;
using Evritra.Voice.VoiceClientModule.Module;
using Evritra.Voice.VoiceClientModule.Module.AppControl;
using Evritra.Voice.VoiceModuleClient.Module.AIMeeting;
using Evritra.Voice.VoiceModuleClient.Module.MediaCard;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Evritra.Voice.VoiceClientModule
{
    public class VoiceClientModuleController
    {
        #region ctor
        
        private static string ClassName = typeof(VoiceClientModuleController).Name;

        private static VoiceClientModuleController _sInstance;

        private static object _sLock = new object();

        /// <summary>
        /// Set only by Initial(Dispatcher) and cleared by UnInitial. Module handlers queue their
        /// work on it with BeginInvoke, so it has to be non-null before a message reaches them.
        /// </summary>
        internal Dispatcher CurrentDispatcher { get; private set; }
        /// <summary>
        /// ProcessOperation checks this flag. It becomes true only when Initial receives a non-null
        /// dispatcher.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public event EventHandler<UninstallAppItem> UninstallEvent_UWP;
        /// <summary>
        /// These events are raised synchronously from the internal *Execute methods below, so every
        /// handler runs before the module that triggered it continues. The AIMeeting module reads
        /// back the ReturnVal left in the args' Info.
        /// </summary>
        public event EventHandler<Boolean> TranslationEvent;
        public event EventHandler<Boolean> DictationEvent;
        public event EventHandler<MediaCardModuleEventArgs> MediaCardModuleEvent;
        public event EventHandler<AIMeetingModuleEventArgs> AIMeetingModuleEvent;

        /// <summary>
        /// Keys are lowercase because ProcessOperation lowercases the service name before lookup,
        /// so "MediaCard" and "mediacard" both reach ModuleClientMediaCard.Instance. Any other name
        /// gets the not-found reply. Building this field also creates the three module singletons.
        /// </summary>
        private Dictionary<string, ModuleClient> _clientModules = new Dictionary<string, VoiceClientModule.Module.ModuleClient>()
        {
            {"aimeeting", ModuleClientAIMeeting.Instance},
            {"app", ModuleClientAppControl.Instance},
            {"mediacard", ModuleClientMediaCard.Instance}
        };

        private VoiceClientModuleController()
        {
            Initial();
            
        }

        private async void Initial()
        {
            
        }
        
        /// <summary>
        /// Double-checked locking. The outer null test skips the lock once the instance exists. The
        /// inner test stops a thread that waited on the lock from constructing a second instance.
        /// </summary>
        public static VoiceClientModuleController Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new VoiceClientModuleController();
                        }
                    }
                }
                return _sInstance;
            }
        }

        public void Initial(Dispatcher dispatcher)
        {
            Logger.Instance.Info(ClassName, "Initial", "Begin");

            var result = false;

            // Cleared first, so a call with a null dispatcher leaves the controller uninitialized
            // even after an earlier success. In that case the previous CurrentDispatcher is kept,
            // but ProcessOperation returns early anyway.
            IsInitialized = false;
            if (dispatcher != null)
            {
                CurrentDispatcher = dispatcher;
                IsInitialized = true;
                result = true;
            }
            else
            {
                Logger.Instance.Error(ClassName, "Initial", "Application.Current.Didpatcher is null, why?");
            }

            Logger.Instance.Info(ClassName, "Initial", "End, result={0}", result.ToString());
        }

        /// <summary>
        /// After this, ProcessOperation rejects every call until Initial is given a dispatcher
        /// again.
        /// </summary>
        public void UnInitial()
        {
            Logger.Instance.Info(ClassName, "UnInitial", "Begin");

            CurrentDispatcher = null;
            IsInitialized = false;

            Logger.Instance.Info(ClassName, "UnInitial", "End");
        }
        #endregion

        #region Instance methods

        /// <summary>
        /// Returns false, with a user-facing reply in response, when the controller is not
        /// initialized, the service is unknown or an exception escapes. Otherwise it returns the
        /// module's ParseMessage result and leaves response empty.
        /// </summary>
        public bool ProcessOperation(string service, string message, ushort serialNum, out string response)
        {
            Logger.Instance.Info(ClassName, "ProcessOperation", "Begin and service is {0}, message is {1}", service, message);
            response = "";
            bool result = true;
            if (!IsInitialized)
            {
                Logger.Instance.Error(ClassName, "ProcessOperation", "ModuleClientController isn't initianlized.");
                response = "我还没有准备好呢，一会儿再试试吧";
                return false;
            }
            
            try
            {
                // A null service throws here on ToLower. The catch below then gives the generic
                // failure reply.
                var msgHandler = _clientModules.ContainsKey(service.ToLower()) ? _clientModules[service.ToLower()] : null;
                if (msgHandler == null)
                {
                    result = false;
                    response = "没有找到相关的事情处理";
                }
                else
                {
                    result = msgHandler.ParseMessage(message, serialNum);
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ProcessOperation", "End, Failed for {0}", ex.Message);
                result = false;
                response = "处理失败，换个说法试一下吧";
                return result;
            }

            Logger.Instance.Info(ClassName, "ProcessOperation", "End");

            return result;
        }

        public bool HasActivedVideo()
        {
            Logger.Instance.Info(ClassName, "HasActivedVideo", "Begin");
            return LocalAppManager.Instance.HasActivedVideo();
        }
        #endregion

        /// <summary>
        /// Only UWP items raise UninstallEvent_UWP. Other app types are ignored without any result,
        /// and a null item throws.
        /// </summary>
        public void UninstallApp(UninstallAppItem item)
        {
            if (item.Type == AppType.UWP)
            {
                UninstallEvent_UWP?.Invoke(this, item);
            }
        }

        internal void UninstallAppExecute(UninstallAppItem item)
        {

        }

        internal void TranslationEventExecute(bool isStart)
        {
            TranslationEvent?.Invoke(this, isStart);
        }

        internal void DictationEventExecute(bool isStart)
        {
            DictationEvent?.Invoke(this, isStart);
        }

        internal void MediaCardEventExecute(MediaCardMessageInfo info, ushort serialNum)
        {
            MediaCardModuleEvent?.Invoke(this, new MediaCardModuleEventArgs
            {
                Info = info,
                SerialNum = serialNum
            });
        }

        internal void AIMeetingEventExecute(AIMeetingMessageInfo info, ushort serialNum)
        {
            AIMeetingModuleEvent?.Invoke(this, new AIMeetingModuleEventArgs
            {
                Info = info,
                SerialNum = serialNum
            });
        }

        /// <summary>
        /// Builds the status reply with MessageAssembler and sends it only while the channel is
        /// connected. When the channel is disconnected, the reply is dropped with only the log
        /// lines. A failed send is logged but not reported to the caller.
        /// </summary>
        public void ResponseOfOperation(ServiceType type, string action, int status, ushort serialNum, string keyword, string response = "", string data = "")
        {
            var msg = Message.MessageAssembler.ResponseStatus(type, action, status, keyword, response, data);
            Logger.Instance.Info(ClassName, "ResponseOfOperation", "Begin and msg is : {0}", msg);
            if (Message.ChannelClient.Instance.State == Message.ChannelState.ChannelConnected && !Message.ChannelClient.Instance.ResponseMessage(msg, serialNum))
            {
                var errorResponse = "发送消息失败";
                Logger.Instance.Error(ClassName, "ResponseOfOperation", "send message error occur {0}", errorResponse);
            }
            Logger.Instance.Info(ClassName, "ResponseOfOperation", "End");
        }

        /// <summary>
        /// 发送消息给service服务
        /// </summary>
        /// <param name="callback">callback</param>
        public bool SendMessageToService(ClientMessage message, MessageCallback callback = null)
        {
            // Returns false for a null message, for a failed channel send, or for any exception
            // from serialization or sending. The message is serialized with Json.NET, and callback
            // is passed to ChannelClient unchanged.
            try
            {
                Logger.Instance.Info(ClassName, "SendMessageToService", "Begin.");
                if (message == null)
                {
                    return false;
                }

                string msg = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                if (!Message.ChannelClient.Instance.SendMessage(msg, callback))
                {
                    Logger.Instance.Error(ClassName, "SendMessageToService", "ChannelClient sendMessage Failed ");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "SendMessageToService", "Failed for {0}", ex.Message);
                return false;
            }

            Logger.Instance.Info(ClassName, "SendMessageToService", "End");

            // Reaching here means the message was serialized and handed to the channel.
            return true;
        }
    }
}
