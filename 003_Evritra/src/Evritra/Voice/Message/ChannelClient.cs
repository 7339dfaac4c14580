/*
 * Keeps one TCP channel to a local service on a background thread: ChannelProc connects, sends the
 * register request, then stays in ReadProc splitting the byte stream into packages until the
 * connection fails or is closed, and after ReconnectInterval tries again unless Stop was called or
 * registration was refused. Each outgoing request with a callback gets a serial number from
 * PushCallback, which stores the callback with a one-shot timer. An answer, the timer or a lost
 * channel removes that entry under the list's lock, so each callback runs at most once. Writes
 * from any thread go through Write under _sendLock, which also guards _stream and _client against
 * CloseConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Evritra.Voice.Common;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.Message
{
    /// <summary>
    /// The state of the client's channel to the service.
    /// </summary>
    public enum ChannelState
    {
        ChannelDisconnected = 0,
        ChannelConnecting,
        ChannelConnected,
        /// <summary>
        /// Set only from the register callback; ChannelProc keeps this state instead of
        /// ChannelDisconnected and stops connecting again.
        /// </summary>
        ChannelRegisterFailed,
    }

    /// <summary>
    /// A request or push from the service: the JSON message and the serial number an answer must
    /// carry (0 when the service waits for none).
    /// </summary>
    public delegate void ChannelClientMessageHandler(string message, ushort serialnum);

    /// <summary>
    /// The client side of the service's channel (ModulePlugin's ChannelServer): connects to it,
    /// registers under a client name, sends requests whose answers come back to a callback by
    /// serial number, answers the service's requests, and connects again when the service comes
    /// back. A request unanswered for MessageTimeout ends with MsgFinishReason.Cancel.
    /// </summary>
    public class ChannelClient
    {
        private static readonly string ClassName = nameof(ChannelClient);

        /// <summary>
        /// Created once by Instance. _sLock also serializes Start, Stop and the moment ChannelProc
        /// adopts a new connection.
        /// </summary>
        private static ChannelClient _sInstance;
        private static readonly object _sLock = new object();

        private static readonly int HEADER_SIZE = ChannelPackage.HeaderSize;

        /// <summary>
        /// Requests waiting for an answer, keyed by serial number. It is locked on itself because
        /// the reading thread, timer threads and senders all touch it.
        /// </summary>
        private readonly Dictionary<ushort, MessageCallbackItem> _messageCbList = new Dictionary<ushort, MessageCallbackItem>();
        /// <summary>
        /// Last serial number handed out; PushCallback keeps it in 1..0xfffe.
        /// </summary>
        private ushort _lastSerialnum = 1;

        /// <summary>
        /// Set by Stop and reset by Start; ChannelProc polls it between attempts and waits on it
        /// for ReconnectInterval.
        /// </summary>
        private readonly ManualResetEvent _exitEvent = new ManualResetEvent(false);
        /// <summary>
        /// Serializes whole packages on the stream so two senders never interleave bytes, and makes
        /// Write and CloseConnection see _stream consistently.
        /// </summary>
        private readonly object _sendLock = new object();
        private Thread _channelThread;
        private TcpClient _client;
        private NetworkStream _stream;
        private string _name;
        private string _host;
        private int _port;

        /// <summary>
        /// Pairs a callback with the timer that cancels it; whoever removes the entry disposes the
        /// timer.
        /// </summary>
        private struct MessageCallbackItem
        {
            public MessageCallback Callback;
            public Timer OverTimer;
        }

        private ChannelClient()
        {
            State = ChannelState.ChannelDisconnected;
        }

        /// <summary>
        /// Double-checked creation: the unlocked test skips the lock once the instance exists, and
        /// the second test inside the lock stops two racing threads from each creating one.
        /// </summary>
        public static ChannelClient Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ChannelClient();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// ChannelConnected once the service has accepted the register request.
        /// </summary>
        public ChannelState State { get; private set; }

        /// <summary>
        /// In milliseconds: how long a request waits for its answer (10 seconds, as the service).
        /// </summary>
        public int MessageTimeout { get; set; } = 10000;

        /// <summary>
        /// In milliseconds: the wait before connecting again after the channel was lost.
        /// </summary>
        public int ReconnectInterval { get; } = 5000;

        /// <summary>
        /// A request or push from the service. It is raised on the channel's reading thread, so a
        /// handler that takes long hands its work on.
        /// </summary>
        public event ChannelClientMessageHandler ChannelMessageEvent;

        /// <summary>
        /// Raised by SetState only when the state changes, on whatever thread changed it: the
        /// channel thread, a timer thread or the caller of Stop.
        /// </summary>
        public event EventHandler<ChannelState> ChannelStateEvent;

        /// <summary>
        /// Connects to the service's channel and registers as name ("floatingpoint" for the main
        /// client, "music" for the music app); keeps connecting again until Stop.
        /// </summary>
        public bool Start(string name, string host = "127.0.0.1", int port = 8346)
        {
            // Under _sLock so two concurrent Starts cannot both see no thread and start two loops.
            lock (_sLock)
            {
                // A second Start, even with another name, is refused while the loop exists; Stop
                // clears _channelThread so Start can run again.
                if (_channelThread != null)
                {
                    Logger.Instance.Warn(ClassName, "Start", "Channel has start");
                    return false;
                }

                _name = name;
                _host = host;
                _port = port;
                // Clears the Set left by an earlier Stop; without it the new loop would exit at
                // once.
                _exitEvent.Reset();
                _channelThread = new Thread(ChannelProc)
                {
                    Name = "ChannelClient",
                    IsBackground = true
                };
                _channelThread.Start();
                return true;
            }
        }

        /// <summary>
        /// Closes the channel; the requests still waiting end with Cancel.
        /// </summary>
        public void Stop()
        {
            Thread thread;
            lock (_sLock)
            {
                // The thread is taken and cleared under the lock, so only one Stop joins it and a
                // Start can follow.
                thread = _channelThread;
                _channelThread = null;
                _exitEvent.Set();
                // Closing the client makes the blocked read in ReadProc fail, so the loop leaves
                // ReadProc, cancels the waiting callbacks and then sees the exit event.
                CloseConnection();
            }

            // Waits at most 2 seconds; the loop may still be inside Connect, which is why
            // ChannelProc checks the exit event again before adopting a connection.
            thread?.Join(2000);
            SetState(ChannelState.ChannelDisconnected);
            Logger.Instance.Info(ClassName, "Stop", "end");
        }

        /// <summary>
        /// Sends a request; callback, if any, gets the service's answer or Cancel.
        /// </summary>
        public bool SendMessage(string message, MessageCallback callback = null)
        {
            // Ordinary requests wait for registration; Register itself calls Send directly because
            // State is not yet ChannelConnected at that point.
            if (State != ChannelState.ChannelConnected)
            {
                Logger.Instance.Error(ClassName, "SendMessage", "Channel is not connected");
                return false;
            }

            return Send(PackageType.Request, message, callback);
        }

        /// <summary>
        /// Answers the service's request of serial number serialnum.
        /// </summary>
        public bool ResponseMessage(string message, ushort serialnum)
        {
            // Needs only an open stream, not a registered state; the serial number given is echoed
            // unchanged so the service can match the answer.
            return Write(PackageType.Response, serialnum, message);
        }

        #region Channel

        private void ChannelProc()
        {
            Logger.Instance.Info(ClassName, "ChannelProc", "begin");
            // Each pass is one connection attempt: connect, register, read until lost, clean up,
            // then wait or stop.
            while (!_exitEvent.WaitOne(0))
            {
                try
                {
                    SetState(ChannelState.ChannelConnecting);
                    TcpClient client = new TcpClient();
                    // Blocks until connected or throws; a failure goes to the catch and counts as
                    // a lost channel like any other.
                    client.Connect(_host, _port);
                    lock (_sLock)
                    {
                        // Stop may have run during Connect. Without this check the new connection
                        // would be stored after Stop's CloseConnection and stay open.
                        if (_exitEvent.WaitOne(0))
                        {
                            client.Close();
                            break;
                        }
                        _client = client;
                        _stream = client.GetStream();
                    }

                    Logger.Instance.Info(ClassName, "ChannelProc", "Connected {0}:{1}", _host, _port);
                    // Only queues the register request; its answer arrives through ReadProc, which
                    // must already be running on this thread.
                    Register();
                    // Returns when the service closes the connection; a read failure throws
                    // instead, including the one caused by CloseConnection.
                    ReadProc(_stream);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Warn(ClassName, "ChannelProc", "Channel lost - {0}", ex.Message);
                }

                CloseConnection();
                // A refused registration keeps its state so the check below can see it.
                if (State != ChannelState.ChannelRegisterFailed)
                {
                    SetState(ChannelState.ChannelDisconnected);
                }
                // The serial numbers of the old connection mean nothing on the next one, so every
                // waiting request ends with Cancel here.
                CancelCallbacks();

                // A refused name will be refused again.
                if (State == ChannelState.ChannelRegisterFailed || _exitEvent.WaitOne(ReconnectInterval))
                {
                    break;
                }
            }
            Logger.Instance.Info(ClassName, "ChannelProc", "end");
        }

        private void Register()
        {
            JObject request = new JObject
            {
                { "msg", "connect" },
                { "command", "register" },
                { "content", new JObject { { "name", _name }, { "type", _name } } }
            };

            // Both "name" and "type" carry the client name.
            Send(PackageType.Request, request.ToString(), (reason, msg) =>
            {
                JToken content = null;
                if (reason == MsgFinishReason.OK)
                {
                    content = JObject.Parse(msg)["content"];
                }

                if (content != null && content["result"]?.ToString() == "success")
                {
                    SetState(ChannelState.ChannelConnected);
                    Logger.Instance.Info(ClassName, "Register", "Registered as {0}", _name);
                }
                else
                {
                    Logger.Instance.Error(ClassName, "Register", "Register as {0} failed: {1}", _name, msg);
                    // A finished exchange whose content is not "success" sets
                    // ChannelRegisterFailed, which ends the loop. A timeout or cancel sets
                    // ChannelDisconnected, so another attempt follows after ReconnectInterval.
                    SetState(reason == MsgFinishReason.OK ? ChannelState.ChannelRegisterFailed : ChannelState.ChannelDisconnected);
                    // Ends ReadProc on the channel thread so ChannelProc moves on to its cleanup.
                    CloseConnection();
                }
            });
        }

        private void ReadProc(NetworkStream stream)
        {
            byte[] readBuffer = new byte[4096];
            // Holds bytes across reads, because one read may end inside a package or hold several
            // packages.
            List<byte> readCache = new List<byte>();

            while (true)
            {
                int readSize = stream.Read(readBuffer, 0, readBuffer.Length);
                if (readSize <= 0)
                {
                    Logger.Instance.Info(ClassName, "ReadProc", "service closed");
                    return;
                }

                readCache.AddRange(readBuffer.Take(readSize));

                // Takes as many whole packages as the cache holds. Example: with content length
                // 10, nothing is taken until header size plus 10 bytes are cached, and leftover
                // bytes stay for the next read.
                while (readCache.Count > HEADER_SIZE)
                {
                    byte[] hdrBuf = readCache.GetRange(0, HEADER_SIZE).ToArray();
                    ChannelPackageHeader hdr = ChannelPackage.GetHeader(hdrBuf);
                    // A bad flag or a content length outside 1..MAX_CONTENT_LENGTH means the
                    // stream cannot be resynchronized, so everything buffered is dropped and
                    // reading goes on with fresh data.
                    if (hdr.flag != ChannelPackage.PACK_FLAG || hdr.contentLength <= 0 || hdr.contentLength > ChannelPackage.MAX_CONTENT_LENGTH)
                    {
                        Logger.Instance.Error(ClassName, "ReadProc", "header check failed");
                        readCache.Clear();
                        break;
                    }

                    if (readCache.Count - HEADER_SIZE < hdr.contentLength)
                    {
                        break;
                    }

                    byte[] onePackage = readCache.GetRange(0, HEADER_SIZE + hdr.contentLength).ToArray();
                    readCache.RemoveRange(0, onePackage.Length);

                    // Requests and answers, plain or of the encrypt type, all go through
                    // UnpackageBuffer with their header before being read as UTF-8.
                    byte[] content = ChannelPackage.UnpackageBuffer(hdr, onePackage);
                    string recvMessage = Encoding.UTF8.GetString(content, 0, content.Length);

                    switch ((PackageType)hdr.type)
                    {
                        case PackageType.Request:
                        case PackageType.RequestEncrypt:
                            Logger.Instance.Debug(ClassName, "ReadProc", "Recv Request {0}", recvMessage);
                            try
                            {
                                // A throwing handler is logged and ignored so it cannot end the
                                // reading loop and drop the connection.
                                ChannelMessageEvent?.Invoke(recvMessage, hdr.serialnum);
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.Error(ClassName, "ReadProc", "Message handler failed - {0}", ex.Message);
                            }
                            break;
                        case PackageType.Response:
                        case PackageType.ResponseEncrypt:
                            Logger.Instance.Debug(ClassName, "ReadProc", "Recv Response {0}", recvMessage);
                            // Removing the entry also stops its timer. An answer arriving after
                            // the timeout finds no entry and is only logged.
                            MessageCallback cb = PopupCallback(hdr.serialnum);
                            if (cb != null)
                            {
                                cb(MsgFinishReason.Response, recvMessage);
                            }
                            else
                            {
                                Logger.Instance.Warn(ClassName, "ReadProc", "Response no callback serialnum {0}", hdr.serialnum);
                            }
                            break;
                        // Other package types are skipped; their bytes are already consumed.
                        default:
                            break;
                    }
                }
            }
        }

        private bool Send(PackageType type, string message, MessageCallback callback)
        {
            // Serial number 0 marks a request that expects no answer, so nothing is registered for
            // it.
            ushort serialnum = callback != null ? PushCallback(callback) : (ushort)0;
            if (Write(type, serialnum, message))
            {
                return true;
            }

            // Unregisters the callback of a failed write so neither its timer nor CancelCallbacks
            // invokes it; it returns null without a lookup for serial number 0.
            PopupCallback(serialnum);
            return false;
        }

        private bool Write(PackageType type, ushort serialnum, string message)
        {
            try
            {
                lock (_sendLock)
                {
                    // Read under the lock that CloseConnection takes, so a write never starts on a
                    // stream that is being closed.
                    NetworkStream stream = _stream;
                    if (stream == null)
                    {
                        Logger.Instance.Error(ClassName, "Write", "Channel is not connected");
                        return false;
                    }

                    byte[] buffer = Encoding.UTF8.GetBytes(message);
                    byte[] package = ChannelPackage.PackageBuffer((byte)type, serialnum, buffer, buffer.Length);
                    stream.Write(package, 0, package.Length);
                    Logger.Instance.Debug(ClassName, "Write", "serialnum {0}, message {1}", serialnum, message);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Write", "Exception : " + ex.Message);
                return false;
            }
        }

        private void CloseConnection()
        {
            lock (_sendLock)
            {
                // Nulled first, so any Write after this point fails cleanly instead of using the
                // closed stream.
                _stream = null;
                _client?.Close();
                _client = null;
            }
        }

        private void SetState(ChannelState state)
        {
            if (State != state)
            {
                State = state;
                ChannelStateEvent?.Invoke(this, state);
            }
        }

        #endregion

        #region Callbacks

        private ushort PushCallback(MessageCallback callback)
        {
            lock (_messageCbList)
            {
                // serial numbers 0 and 0xffff are reserved
                do
                {
                    _lastSerialnum += 1;
                    if (_lastSerialnum >= 0xffff || _lastSerialnum == 0)
                    {
                        _lastSerialnum = 1;
                    }
                } while (_messageCbList.ContainsKey(_lastSerialnum));

                _messageCbList.Add(_lastSerialnum, new MessageCallbackItem
                {
                    Callback = callback,
                    OverTimer = new Timer(OnSendMessageTimer, _lastSerialnum, MessageTimeout, Timeout.Infinite)
                });
                return _lastSerialnum;
            }
        }

        private MessageCallback PopupCallback(ushort serialnum)
        {
            lock (_messageCbList)
            {
                // Remove, dispose and return all happen under the lock, so the answer, the timer
                // and CancelCallbacks can never all get the same callback.
                if (serialnum != 0 && _messageCbList.TryGetValue(serialnum, out MessageCallbackItem item))
                {
                    _messageCbList.Remove(serialnum);
                    item.OverTimer.Dispose();
                    return item.Callback;
                }
            }
            return null;
        }

        private void OnSendMessageTimer(object obj)
        {
            ushort serialnum = (ushort)obj;
            Logger.Instance.Warn(ClassName, "OnSendMessageTimer", "message {0} Timeout", serialnum);
            // Runs on a timer thread. If the answer already removed the entry, nothing is invoked.
            PopupCallback(serialnum)?.Invoke(MsgFinishReason.Cancel, null);
        }

        private void CancelCallbacks()
        {
            List<MessageCallbackItem> items;
            lock (_messageCbList)
            {
                // The entries are copied and cleared under the lock, and the callbacks then run
                // outside it so a slow callback does not block other threads sending or receiving.
                items = _messageCbList.Values.ToList();
                _messageCbList.Clear();
            }

            foreach (MessageCallbackItem item in items)
            {
                item.OverTimer.Dispose();
                item.Callback?.Invoke(MsgFinishReason.Cancel, null);
            }
        }

        #endregion
    }
}
