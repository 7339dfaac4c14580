/*
 * Drives one media card window through MediaCardWindowEvent and holds the current MediaCardInfo. A
 * manual-reset wait handle lets the view report, through SetEventWaitHandle, that a requested step
 * is done. ProcessMediaCardInfo shows or raises the window, waits, asks the view to load the
 * card's web content, and waits again. If the card allows a web script, it then runs the
 * host-supplied ProcessMediaCardInfoEvent on the UI dispatcher. ProcessCommonCmdInfo skips that
 * handshake and calls its own handler the same way, and ParseWebResponse turns the page's JSON
 * reply into an MCProcessResult.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.MediaCard;
using Evritra.Voice.VoiceViewModel.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.ViewModel.MediaCard
{
    public class MediaCardViewModel : ViewModelBase
    {
        private static String ClassName = typeof(MediaCardViewModel).Name;
        private String _mediaCardType;

        /// <summary>
        /// The view answers ShowWindow and UpdateWebContent requests by calling SetEventWaitHandle
        /// when done; without that call ProcessMediaCardInfo times out and fails.
        /// </summary>
        public event EventHandler<MediaCardWindowEventArgs> MediaCardWindowEvent;
        public event EventHandler<float> DPIChangedEvent;
        public event EventHandler<Size> DisplayChangedEvent;

        //媒体卡窗口显示及切换网页等待信号
        private EventWaitHandle _eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

        //媒体卡数据
        public MediaCardInfo Info { get; private set; }

        //媒体卡数据，处理逻辑由业务层自己实现
        public Func<MediaCardInfo, MCProcessResultInfo> ProcessMediaCardInfoEvent;

        //待办事项媒体卡数据，处理逻辑由业务层自己实现
        public Func<CommonCommandInfo, MCProcessResultInfo> ProcessCommonCmdInfoEvent;

        //异步执行RPA脚本处理逻辑，由业务层自己实现
        public Func<string, string> InvokeScriptEvent;

        //媒体卡类型
        public string MediaCardType
        {
            get { return _mediaCardType; }

            set
            {
                _mediaCardType = value;
                OnPropertyChanged("MediaCardType");
            }
        }

        //执行动作
        public ActionType ActionType
        {
            // Both read-through properties fall back to defaults when Info is null, which
            // ProcessMediaCardInfo allows.
            get { return (Info != null) ? Info.ActionType : ActionType.NONE; }
        }

        //验证是否可以执行脚本
        public bool IsWebScriptAvailable
        {
            get { return (Info != null) ? Info.IsWebScriptAvailable : false; }
        }

        /// <summary>
        /// info must not be null, because its Type is read first.
        /// </summary>
        public MediaCardViewModel(MediaCardInfo info)
        {
            MediaCardType = info.Type;
            Info = info;

            Init();
        }

        public void Init()
        {
        }

        public void UnInit()
        {
        }

        //显示媒体卡窗口
        public void BringWindowToTop()
        {
            MediaCardWindowEvent?.Invoke(this, new MediaCardWindowEventArgs() { Type = MediaCardWindowEventType.BringWindowToTop });
        }

        /// <summary>
        /// DPI变化
        /// </summary>
        /// <param name="scale"></param>
        public void OnDPIChanged(float scale)
        {
            // Forwarded to the view unchanged; no DPI or display state is kept here.
            DPIChangedEvent?.Invoke(this, scale);
        }

        /// <summary>
        /// 屏幕分辨率变化
        /// </summary>
        /// <param name="screenWidth"></param>
        /// <param name="screenHeight"></param>
        public void OnDisplayChanged(double screenWidth, double screenHeight)
        {
            DisplayChangedEvent?.Invoke(this, new Size(screenWidth, screenHeight));
        }

        /// <summary>
        /// Returns a result preset to FAILED with the failure text unless every step succeeds, and
        /// it can block up to 7 s (2000 ms plus 5000 ms) on the two waits. Info and MediaCardType
        /// are replaced even when a later step fails.
        /// </summary>
        public MCProcessResultInfo ProcessMediaCardInfo(MediaCardInfo info, bool isNewWindow = false)
        {
            MediaCardType = info?.Type;
            Info = info;

            MCProcessResultInfo resultInfo = new MCProcessResultInfo()
            {
                MsgType = MessageInfoType.MEDIACARD,
                Result = MCProcessResult.FAILED,
                Response = "处理失败"
            };

            // For a new window the handle is reset before ShowWindow, so the 2 s wait below lasts
            // until the view reports the window is shown. For an existing window it is not reset
            // here, so the wait passes at once if the signal from the last content update is still
            // set.
            if (isNewWindow)
            {
                //信号置为等待态
                _eventWaitHandle.Reset();

                if (MediaCardWindowEvent != null)
                {
                    MediaCardWindowEvent.Invoke(this, new MediaCardWindowEventArgs() { Type = MediaCardWindowEventType.ShowWindow, Data = info });
                }
                else
                {
                    Logger.Instance.Error(ClassName, "ProcessMediaCardInfo", "Windows event is not registered(ShowWindow)");
                    return resultInfo;
                }
            }

            //将窗口置于屏幕顶层
            BringWindowToTop();

            //等待窗口UI事件执行
            if (!_eventWaitHandle.WaitOne(2000))
            {
                // A timeout returns the preset FAILED result without asking for content.
                Logger.Instance.Error(ClassName, "ProcessMediaCardInfo", "ShowWindow signal timeout");
                return resultInfo;
            }

            //将信号置为等待态
            _eventWaitHandle.Reset();

            // The handle was reset just before, so the 5 s wait below ends only on the signal for
            // this content update.
            if (MediaCardWindowEvent != null)
            {
                MediaCardWindowEvent.Invoke(this, new MediaCardWindowEventArgs() { Type = MediaCardWindowEventType.UpdateWebContent, Data = info });
            }
            else
            {
                Logger.Instance.Error(ClassName, "ProcessMediaCardInfo", "Windows event is not registered(UpdateWebContent)");
                return resultInfo;
            }

            if (!_eventWaitHandle.WaitOne(5000))
            {
                Logger.Instance.Error(ClassName, "ProcessMediaCardInfo", "UpdateWebContent signal timeout");
                return resultInfo;
            }

            // Cards that do not allow a web script finish as COMPELETED once their content has
            // loaded.
            if (!IsWebScriptAvailable)
            {
                resultInfo.Result = MCProcessResult.COMPELETED;
                resultInfo.Response = "已完成";

                return resultInfo;
            }

            //因为脚本是跑在VoiceUI进程中，web通过js与Natvie通信，所以脚本执行需要放到UI线程中执行
            Application.Current.Dispatcher.Invoke(() =>
            {
                //调用媒体卡处理
                if (ProcessMediaCardInfoEvent != null)
                {
                    // Dispatcher.Invoke blocks the caller until this runs on the UI thread, so the
                    // handler's result is what gets returned. With no handler registered, the
                    // preset FAILED result is returned.
                    resultInfo = ProcessMediaCardInfoEvent(info);
                }
            });

            return resultInfo;
        }

        /// <summary>
        /// Raises the window but does not wait for any view signal; a null command returns FAILED
        /// without calling the handler.
        /// </summary>
        public MCProcessResultInfo ProcessCommonCmdInfo(CommonCommandInfo info)
        {
            //将窗口置于屏幕顶层
            BringWindowToTop();

            MCProcessResultInfo resultInfo = new MCProcessResultInfo()
            {
                MsgType = MessageInfoType.COMMAND,
                Result = MCProcessResult.FAILED,
                Response = "处理失败"
            };

            if (info == null)
            {
                return resultInfo;
            }

            //因为脚本是跑在VoiceUI进程中，web通过js与Natvie通信，所以脚本执行需要放到UI线程中执行
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ProcessCommonCmdInfoEvent != null)
                {
                    resultInfo = ProcessCommonCmdInfoEvent(info);
                }
            });

            return resultInfo;
        }

        /// <summary>
        /// Reads "text" into response, or null when it is absent. A "result" of "0" maps to
        /// COMPELETED, "1" to FAILED, and "2", any other value or a missing key to WAITING. Empty
        /// or unparsable input gives FAILED with the failure text. For example,
        /// {"result":"1","text":"x"} returns FAILED with response "x", and a numeric 0 also matches
        /// "0" because the token's text is compared.
        /// </summary>
        public MCProcessResult ParseWebResponse(string webResult, out string response)
        {
            try
            {
                if (String.IsNullOrEmpty(webResult))
                {
                    response = "处理失败";
                    return MCProcessResult.FAILED;
                }

                JObject jsonObj = JObject.Parse(webResult);
                if (jsonObj == null)
                {
                    response = "处理失败";
                    return MCProcessResult.FAILED;
                }

                response = jsonObj["text"]?.ToString();

                switch (jsonObj["result"]?.ToString())
                {
                    case "0":
                        return MCProcessResult.COMPELETED;
                    case "1":
                        return MCProcessResult.FAILED;
                    case "2":
                    default:
                        return MCProcessResult.WAITING;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(ClassName, "ParseWebResponse", "Exception={0}", e.Message);
                response = "处理失败";
                return MCProcessResult.FAILED;
            }
        }

        /// <summary>
        /// Releases whatever wait is pending in ProcessMediaCardInfo. Being manual-reset, the
        /// handle stays signalled until the next Reset there.
        /// </summary>
        public void SetEventWaitHandle()
        {
            _eventWaitHandle.Set();
        }

        public void CloseWindow()
        {
            MediaCardWindowEvent?.Invoke(this, new MediaCardWindowEventArgs() { Type = MediaCardWindowEventType.CloseWindow });
        }
    }
}
