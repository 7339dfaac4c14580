/*
 * Runs a single shared TCP server that accepts clients on a background thread, cuts framed
 * packages out of each client's byte stream, and dispatches them. AcceptClientProc starts the
 * listener, issues one asynchronous accept per pass and then blocks on _tcpListenDone.
 * AcceptClientCallback, StopChannel or CheckChannel set that event to release the loop. Each
 * accepted client gets a ClientContext whose read chain feeds ReadCache. Incoming requests are
 * raised through ChannelMessageEvent, and incoming responses are matched by serial number to
 * callbacks that SendMessage stored in _messageCbList. A pending callback is finished either by
 * its response or, after 10 seconds, by its timer with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using Evritra.Voice.Common;
using Evritra.Voice.Message;


namespace Evritra.Voice.ModulePlugin
{
    public class ChannelServer
    {
        /// <summary>
        /// Default value only; StartChannel overwrites it before the accept thread creates the
        /// listener.
        /// </summary>
        private int _tcpPort = 8346;
        /// <summary>
        /// Moves from unstart to starting in StartChannel, then to started on the accept thread
        /// once the listener is running. StopChannel sets it back to unstart.
        /// </summary>
        SocketState _socketState;

        TcpListener _tcpListener;
        /// <summary>
        /// Manual-reset event that the accept loop blocks on between passes. Setting it wakes the
        /// loop to issue the next accept, to retry after an error, or to notice the exit flag.
        /// </summary>
        EventWaitHandle _tcpListenDone;

        /// <summary>
        /// Written by StopChannel and StartChannel on caller threads and read by the accept thread
        /// and the I/O callbacks.
        /// </summary>
        volatile bool _isSocketExit;

        /// <summary>
        /// Pending request callbacks keyed by serial number. PushCallback, PopupCallback and
        /// OnSendMessageTimer access it while holding a lock on the dictionary itself.
        /// </summary>
        Dictionary<UInt16, MessageCallbackItem> _messageCbList;
        /// <summary>
        /// Starts at 1 and PushCallback increments it before use, so the first serial handed out is
        /// 2.
        /// </summary>
        UInt16 _lastSerialnum;

        static ChannelServer _sInstance = null;
        static readonly Object _sLock = new Object();
        static int HEADER_SIZE = Marshal.SizeOf(typeof(ChannelPackageHeader));

        public event ChannelNotifyEventHanler ChannelNotifyEvent;
        public event ChannelMessageEventHanler ChannelMessageEvent;

        private ChannelServer()
        {
            _socketState = SocketState.unstart;
            _tcpListenDone = new ManualResetEvent(false);

            _messageCbList = new Dictionary<UInt16, MessageCallbackItem>();
            _lastSerialnum = 1;
        }

        /// <summary>
        /// If the channel was never stopped, the finalizer stops it so the accept loop's exit flag
        /// gets raised.
        /// </summary>
        ~ChannelServer()
        {
            if (!_isSocketExit)
            {
                StopChannel();
            }
        }

        /// <summary>
        /// Double-checked locking creates the one instance lazily; later reads skip the lock.
        /// </summary>
        public static ChannelServer Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ChannelServer();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Returns false if a start is already in progress or done. Otherwise it records the port
        /// and hands host to a background thread. A true result therefore means only that the
        /// thread was launched, and TcpStarted signals that the listener is actually running. host
        /// goes through IPAddress.Parse, so it must be a literal address.
        /// </summary>
        public bool StartChannel(string host = "127.0.0.1", int port = 8346)
        {
            if (_socketState == SocketState.started ||
                _socketState == SocketState.starting)
            {
                Logger.Instance.Warn("ChannelServer", "StartSocket", "Socket has start");
                return false;
            }
            _tcpPort = port;

            _socketState = SocketState.starting;
            _isSocketExit = false;

            Thread tr = new(AcceptClientProc)
            {
                Name = "TcpListen",
                IsBackground = true
            };
            tr.Start(host);

            return true;
        }

        public void StopChannel()
        {
            // The flag is raised before the event is set so that the woken loop sees it and
            // leaves.
            _isSocketExit = true;
            _tcpListenDone.Set();

            if (_tcpListener != null)
            {
                // Stopping the listener ends any outstanding accept. The callback then finds the
                // exit flag and returns.
                _tcpListener.Stop();
                _tcpListener = null;
            }
            _socketState = SocketState.unstart;
            
            Logger.Instance.Info("ChannelServer", "StopSocket", "end");
        }

        /// <summary>
        /// Wakes the accept loop early when the listener is missing or not started, so a retry need
        /// not wait out the 10 s or 600 s error delay.
        /// </summary>
        public void CheckChannel()
        {
            if (_tcpListener == null || _socketState != SocketState.started)
            {
                _tcpListenDone.Set();
            }
        }

        private void AcceptClientProc(Object data)
        {
            Logger.Instance.Info("ChannelServer", "AcceptClientProc", "Listen started");
            
            string host = data as string;
            // Counts failed passes. The first five failures each wait up to 10 s and later ones up
            // to 600 s, and either wait ends early if the event is set.
            int acceptErrTUTimes = 0;
            while (!_isSocketExit)
            {
                try
                {
                    Logger.Instance.Info("ChannelServer", "AcceptClientProc", "Start _tcpListener");
                    // The reset happens before the accept is issued, so a Set coming from the
                    // callback always lands after it and is not lost.
                    _tcpListenDone.Reset();

                    if (_tcpListener == null)
                    {
                        _tcpListener = new TcpListener(IPAddress.Parse(host), _tcpPort);
                    }

                    // Only the first pass after StartChannel starts the listener; later passes
                    // reuse the running one.
                    if (_socketState == SocketState.starting)
                    {
                        _tcpListener.Start();

                        _socketState = SocketState.started;
                        ChannelNotifyEvent?.Invoke(ChannelEvent.TcpStarted, host);
                    }

                    // Accept connect
                    AsyncCallback cb = new(AcceptClientCallback);
                    _tcpListener.BeginAcceptTcpClient(cb, _tcpListener);

                    // Blocks until one of AcceptClientCallback, StopChannel or CheckChannel sets
                    // the event, so at most one accept is outstanding at a time.
                    _tcpListenDone.WaitOne();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("ChannelServer", "AcceptClientProc", "EX : " + ex.Message);
                    if (acceptErrTUTimes < 5)
                    {
                        acceptErrTUTimes += 1;
                        _tcpListenDone.WaitOne(10000);
                    }
                    else
                    {
                        //accept has break base system, sleep 10min to wake up re-open listener
                        _tcpListenDone.WaitOne(600 * 1000);
                    }
                }
            }
            // Raised once the loop has ended, which happens only after the exit flag is set.
            ChannelNotifyEvent?.Invoke(ChannelEvent.TcpStopped, null);
        }

        private void AcceptClientCallback(IAsyncResult ar)
        {
            string sDevIp = "";
            try
            {
                // Signal the main thread to continue.
                _tcpListenDone.Set();

                // An accept completed by StopChannel arrives here with the flag already set, so
                // nothing further is touched.
                if (_isSocketExit)
                {
                    Logger.Instance.Info("ChannelServer", "AcceptClientCallback", "socket exit");
                    return;
                }

                if (_tcpListener == null)
                {
                    Logger.Instance.Error("ChannelServer", "AcceptClientCallback", "listener is NULL");
                    return;
                }

                TcpClient client = _tcpListener.EndAcceptTcpClient(ar);
                if (client.Client.RemoteEndPoint is not IPEndPoint endpoint)
                {
                    Logger.Instance.Error("ChannelServer", "AcceptClientCallback", "Can't query remote IP ");
                    return;
                }

                sDevIp = endpoint.Address.ToString();

                // A new client has connected.
                Logger.Instance.Info("ChannelServer", "AcceptClientCallback", "Accept connect IP {0}", sDevIp);
                // The Id is a local timestamp down to hundredths of a second; Name is not set
                // here.
                ClientContext context = new()
                {
                    Client = client,
                    Id = DateTime.Now.ToString("yyyyMMddHHmmssff")
                };

                // Connect handlers run before the first read is issued, so no data for this client
                // is dispatched until they return.
                ChannelNotifyEvent?.Invoke(ChannelEvent.TcpConnect, context);

                // Starts this client's read chain; each TcpReadCallback issues the next read.
                context.NetStream.BeginRead(context.readBuffer, 0, context.readBuffer.Length,new AsyncCallback(TcpReadCallback), context);
            }
            catch (OperationCanceledException ex)
            {
                Logger.Instance.Info("ChannelServer", "AcceptClientCallback", "OperationCanceledException {0} - {1}", sDevIp, ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ChannelServer", "AcceptClientCallback", "Exception {0} - {1}", sDevIp, ex.Message);
            }
        }

        /// <summary>
        /// Without a callback the serial is 0, and PopupCallback never matches 0, so any response
        /// to such a message is only logged. Locking ctx keeps SendMessage and ResponseMessage from
        /// interleaving package bytes on one stream. encrypt changes only the type byte. A callback
        /// registered before a failed write stays pending until its timer cancels it.
        /// </summary>
        public bool SendMessage(ClientContext ctx,string message, MessageCallback callback = null, bool encrypt = false)
        {
            try
            {
                if (ctx == null)
                {
                    Logger.Instance.Error("ChannelServer", "SendMessage", "device is NULL");
                    return false;
                }

                lock (ctx)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(message);

                    UInt16 serialnum = 0;
                    if (callback != null)
                    {
                        serialnum = this.PushCallback(callback);
                    }

                    Logger.Instance.Debug("ChannelServer", "SendMessage",
                        string.Format("serialnum {0}, message {1}", serialnum, message));

                    byte type = (byte)PackageType.Request;
                    if (encrypt)
                    {
                        type = (byte)PackageType.RequestEncrypt;
                    }

                    byte[] cacheBuffer = ChannelPackage.PackageBuffer(type, serialnum, buffer, buffer.Length);

                    Logger.Instance.Debug("ChannelServer", "SendMessage", string.Format("buffer len [{0}]", cacheBuffer.Length));
                    ctx.NetStream.Write(cacheBuffer, 0, cacheBuffer.Length);
                    return true;
                }           
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ChannelServer", "SendMessage", "Send Message Exception : " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Echoes the caller's serialnum so the peer can match this response to its pending
        /// request.
        /// </summary>
        public bool ResponseMessage(ClientContext ctx, string message,UInt16 serialnum, bool encrypt = false)
        {
            try
            {
                if (ctx == null)
                {
                    Logger.Instance.Error("ChannelServer", "ResponseMessage", "device is NULL");
                    return false;
                }
 
                lock (ctx)
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(message);

                    byte type = (byte)PackageType.Response;
                    if (encrypt)
                    {
                        type = (byte)PackageType.ResponseEncrypt;
                    }

                    byte[] cacheBuffer = ChannelPackage.PackageBuffer(type, serialnum, buffer, buffer.Length);

                    Logger.Instance.Debug("ChannelServer", "ResponseMessage", string.Format("buffer len [{0}]", cacheBuffer.Length));
                    ctx.NetStream.Write(cacheBuffer, 0, cacheBuffer.Length);
                    return true;
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ChannelServer", "ResponseMessage", "Exception : " + ex.Message);
            }
            return false;
        }

        private void TcpReadCallback(IAsyncResult ar)
        {
            ClientContext context = ar.AsyncState as ClientContext;
            if (context == null)
            {
                Logger.Instance.Error("ChannelServer", "TcpReadCallback", "ClientContext is null");
                return;
            }

            try
            {
                int readSize = context.NetStream.EndRead(ar);
                Logger.Instance.Debug("ChannelServer", "TcpReadCallback", "Recv TCP data {0}", readSize);

                // A zero-byte read means the peer closed the connection. TcpDisconnect is raised
                // and no further read is issued.
                if (readSize <= 0)
                {
                    //Remove all Listener & disconnect
                    Logger.Instance.Info("ChannelServer", "TcpReadCallback", "client {0} closed", context.Name);
                    ChannelNotifyEvent?.Invoke(ChannelEvent.TcpDisconnect, context);
                    return;
                }
                // Once IsConnectExit is true, the chain ends after this read without parsing or
                // reading again.
                if (context.IsConnectExit)
                {
                    Logger.Instance.Info("ChannelServer", "TcpReadCallback", "Exit read {0}", context.Name);
                    return;
                }

                Logger.Instance.Debug(context.Name, context.Id, System.Text.Encoding.UTF8.GetString(context.readBuffer, 0, readSize));
                // Only the readSize bytes actually received are appended; the rest of readBuffer
                // holds stale data.
                context.ReadCache.AddRange(context.readBuffer.Take(readSize));

                // Cuts out as many whole packages as the cache holds and keeps any leftover bytes
                // for the next read.
                while (context.ReadCache.Count > HEADER_SIZE)
                {
                    byte[] hdrBuf = new byte[HEADER_SIZE];
                    context.ReadCache.CopyTo(0,hdrBuf, 0, hdrBuf.Length);
                    ChannelPackageHeader hdr = ChannelPackage.GetHeader(hdrBuf);
                    // A wrong flag means framing is lost, and with no way to resynchronise the
                    // whole cache is discarded.
                    if (hdr.flag != ChannelPackage.PACK_FLAG)
                    {
                        Logger.Instance.Info("ChannelServer", "TcpReadCallback", "header flag check failed");
                        context.ReadCache.Clear();
                        break;
                    }

                    // A content length of zero, a negative one, or one above 4 MiB also discards
                    // the cache rather than waiting for data that may never come.
                    if (hdr.contentLength <= 0 || hdr.contentLength > ChannelPackage.MAX_CONTENT_LENGTH)
                    {
                        Logger.Instance.Error("ChannelServer", "TcpReadCallback", "can't found header in cache");
                        context.ReadCache.Clear();
                        break;
                    }

                    // An incomplete package leaves the cache untouched. For example, with
                    // contentLength 100 and HEADER_SIZE + 60 bytes cached, the loop waits; once 40
                    // or more bytes arrive the package is cut and any surplus starts the next one.
                    if (context.ReadCache.Count - HEADER_SIZE < hdr.contentLength)
                    {
                        break;
                    }

                    //Remove package from cache                    
                    byte[] onePackage = new byte[HEADER_SIZE + hdr.contentLength];
                    context.ReadCache.CopyTo(0, onePackage, 0, onePackage.Length);
                    context.ReadCache.RemoveRange(0, onePackage.Length);

                    byte[] content = ChannelPackage.UnpackageBuffer(hdr, onePackage);
                    if (content == null)
                    {
                        Logger.Instance.Error("ChannelClient", "TcpReadCallback", "Unpackage Error");
                        context.ReadCache.Clear();
                        break;
                    }

                    // Type values outside the four handled ones reach default and the package is
                    // dropped.
                    PackageType type = (PackageType)hdr.type;

                    string recvMessage = System.Text.Encoding.UTF8.GetString(content, 0, content.Length);

                    switch (type)
                    {
                        case PackageType.Request:
                        case PackageType.RequestEncrypt:
                            if (ChannelMessageEvent != null)
                            {
                                // The handler receives hdr.serialnum, which it passes to
                                // ResponseMessage so the peer can match the reply.
                                ChannelMessageEvent.Invoke(context, recvMessage, hdr.serialnum);
                                Logger.Instance.Debug("ChannelServer", "TcpReadCallback", "Recv Request {0}", recvMessage);
                            }
                            break;
                        case PackageType.Response:
                        case PackageType.ResponseEncrypt:
                            Logger.Instance.Debug("ChannelServer", "TcpReadCallback", "Recv Response {0}", recvMessage);
                            // PopupCallback removes the entry and disposes its timer before the
                            // callback runs with Response.
                            MessageCallback cb = this.PopupCallback(hdr.serialnum);
                            if (cb != null)
                            {
                                cb(MsgFinishReason.Response, recvMessage);
                            }
                            else
                            {
                                Logger.Instance.Warn("ChannelServer", "TcpReadCallback",
                                    string.Format("Response no callback serialnum {0}", hdr.serialnum));
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Every later read may fill the whole buffer, matching the size of the first read.
                context.NetStream.BeginRead(context.readBuffer, 0, ClientContext.MAX_BUFFER_SZIE, new AsyncCallback(TcpReadCallback), context);
            }
            catch (Exception ex)
            {
                Logger.Instance.Warn("ChannelServer", "TcpReadCallback", "Exception {0} disconnect - {1}", context.Name, ex.Message);
                // Any exception in the read, the parsing or the event handlers is treated as a
                // disconnect, and the read chain stops.
                ChannelNotifyEvent?.Invoke(ChannelEvent.TcpDisconnect, context);
            }
        }

        /// <summary>
        /// Increments the serial, wraps 0 and 0xffff back to 1, then walks upward past serials
        /// still pending. For example, a last value of 0xfffe becomes 0xffff and resets to 1; if 1
        /// is pending, 2 is tried next. Each new entry's timer fires once after 10 s. If every
        /// serial up to 0xfffe is pending, all pending callbacks are cancelled, the list is cleared
        /// and serial 1 is reused.
        /// </summary>
        private UInt16 PushCallback(MessageCallback callbak)
        {
            if (_messageCbList == null || callbak == null)
            {
                return 0;
            }

            lock (_messageCbList)
            {
                // serial numbers 0 and 0xffff are reserved
                _lastSerialnum += 1;
                if (_lastSerialnum >= 0xffff || _lastSerialnum == 0)
                {
                    Logger.Instance.Info("ChannelClient", "PushCallback", "serial number is 0xff");
                    _lastSerialnum = 1;
                }

                do
                {
                    if (!_messageCbList.ContainsKey(_lastSerialnum))
                    {
                        MessageCallbackItem item = new()
                        {
                            Callback = callbak,
                            OverTimer = new Timer(new TimerCallback(OnSendMessageTimer), _lastSerialnum, 10000, -1)
                        };
                        _messageCbList.Add(_lastSerialnum, item);
                        Logger.Instance.Info("ChannelClient", "PushCallback", string.Format("Add Msg callback {0}", _lastSerialnum));

                        return _lastSerialnum;
                    }

                    _lastSerialnum += 1;
                } while (_lastSerialnum < 0xffff);

                Logger.Instance.Error("ChannelClient", "PushCallback", "Callback list overflow, empty list.");
                foreach (MessageCallbackItem item in _messageCbList.Values)
                {
                    item.OverTimer.Dispose();
                    if (item.Callback != null)
                    {
                        item.Callback(MsgFinishReason.Cancel, null);
                    }
                }
                _messageCbList.Clear();
                _lastSerialnum = 1;

                MessageCallbackItem oneItem = new()
                {
                    Callback = callbak,
                    OverTimer = new Timer(new TimerCallback(OnSendMessageTimer), _lastSerialnum, 10000, 10000)
                };
                _messageCbList.Add(_lastSerialnum, oneItem);

                return _lastSerialnum;
            }
        }

        /// <summary>
        /// Returns null for serial 0 or for an unknown serial, such as one whose timer has already
        /// fired.
        /// </summary>
        private MessageCallback PopupCallback(UInt16 serialnum)
        {
            if (_messageCbList == null || serialnum == 0)
            {
                return null;
            }

            lock (_messageCbList)
            {
                if (_messageCbList.ContainsKey(serialnum))
                {
                    MessageCallbackItem ctx = _messageCbList[serialnum];
                    _messageCbList.Remove(serialnum);

                    ctx.OverTimer.Dispose();

                    return ctx.Callback;
                }
            }

            return null;
        }

        /// <summary>
        /// obj is the serial boxed when the timer was created. The entry is removed and its
        /// callback gets Cancel under the list lock, so this cannot race with PopupCallback over
        /// the same entry.
        /// </summary>
        private void OnSendMessageTimer(object obj)
        {
            try
            {
                lock (_messageCbList)
                {
                    UInt16 count = Convert.ToUInt16(obj);
                    Logger.Instance.Warn("ChannelServer", "OnSendMessageTimer", string.Format("message {0} Timeout", count));
                    if (_messageCbList.ContainsKey(count))
                    {
                        MessageCallbackItem item = _messageCbList[count];
                        item.OverTimer.Dispose();
                        _messageCbList.Remove(count);

                        if (item.Callback != null)
                        {
                            item.Callback(MsgFinishReason.Cancel, null);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error("ChannelServer", "OnSendMessageTimer", "Exception : " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Per-connection state: readBuffer receives each raw read, and ReadCache holds bytes that do
    /// not yet form a whole package.
    /// </summary>
    public class ClientContext
    {
        public const int MAX_BUFFER_SZIE = 4096;

        public byte[] readBuffer = new byte[MAX_BUFFER_SZIE];
        public List<byte> ReadCache = new();

        public ClientContext()
        {
            IsRegistered = false;
            ClientType = ClientType.ClientTypeUnknown;
        }

        public TcpClient Client { get; set; }
        /// <summary>
        /// Returns null when no client is set or it is no longer connected. SendMessage and
        /// ResponseMessage then fail inside their try blocks and return false.
        /// </summary>
        public NetworkStream NetStream
        {
            get
            {
                if (Client != null && Client.Connected)
                {
                    return Client.GetStream();
                }
                return null;
            }
        }
        public string Name { get; set; }
        public string Id { get; set; }
        public ClientType ClientType { get; set; }

        public bool IsRegistered { get; set; }
        /// <summary>
        /// When true, TcpReadCallback stops the read chain after its next completed read.
        /// </summary>
        public bool IsConnectExit { get; set; }
    }

    
}
