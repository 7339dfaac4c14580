/*
 * Runs a floating subtitle window that shows source text and its translation from a
 * SubtitleViewModel, which is also its DataContext. The constructor hooks the service proxy's
 * callbacks before calling SetProxy, then sizes and centers the window from a saved width. Loaded
 * adds the native style change, session and power hooks, and the topmost state. When text changes,
 * the inner ScrollViewers of the two TextBoxes are found in their templates, cached in fields and
 * animated to the bottom, and new target text can start a delayed fade-out. Resize, mouse-up and
 * popup-close handlers pull the window back above the taskbar, and several clicks are also
 * reported to QUATAVIKLudp.Instance.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Evritra.Voice.Common;
using Microsoft.Win32;
using VoiceAssistantSubtitle.ViewModel;
using Evritra.Voice.Common.LUDP;
using Evritra.Voice.VoiceViewModel.Model.Translator;
using VoiceAssistantSubtitle.Controls;
using VoiceAssistantSubtitle.NamedPipeClient;
using Evritra.Voice.VoiceViewModel.ViewModel.Subtitle;

namespace VoiceAssistantSubtitle.Views
{
    /// <summary>
    /// SubtitleMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SubtitleMainWindow : Window
    {
        #region Fields

        /// <summary>
        /// 屏幕高度
        /// </summary>
        private static double ScreenHeight = SystemParameters.PrimaryScreenHeight;

        /// <summary>
        /// 任务栏高度
        /// </summary>
        private static double TaskbarHeight = ScreenHeight - SystemParameters.WorkArea.Height;

        /// <summary>
        /// The class name.
        /// </summary>
        private static string ClassName = "SubtitleMainWindow";

        /// <summary>
        /// WindowStyle常量
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// 最大化窗口的常量
        /// </summary>
        private const int WS_MAXIMIZEBOX = 0x10000;

        /// <summary>
        /// 获取窗体属性
        /// </summary>
        /// <param name="hWnd">窗体的Handle</param>
        /// <param name="nIndex">索引</param>
        /// <returns></returns>
        [DllImport("User32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Winapi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern Int32 GetWindowLong(IntPtr hWnd, Int32 nIndex);

        /// <summary>
        /// 设置窗体属性
        /// </summary>
        /// <param name="hWnd">窗体的Handle</param>
        /// <param name="nIndex">索引</param>
        /// <param name="dwNewLong"></param>
        /// <returns></returns>
        [DllImport("User32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Winapi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern Int32 SetWindowLong(IntPtr hWnd, Int32 nIndex, Int32 dwNewLong);

        /// <summary>
        /// WindowFashion Animation
        /// </summary>
        private BeginStoryboard _beginHideTools = new BeginStoryboard();

        private BeginStoryboard _beginVisTools = new BeginStoryboard();

        /// <summary>
        /// 文本开始滚动时间
        /// </summary>
        private DateTimeOffset _loadedTime;

        /// <summary>
        /// Created when the field is initialized, so it exists before the constructor body runs and
        /// subscribes to its events; every handler in the window reads or writes this one instance.
        /// </summary>
        private SubtitleViewModel _viewModel = new SubtitleViewModel();

        /// <summary>
        /// 源文本scrollviewer
        /// </summary>
        private ScrollViewer _sourceTextScrollViewer;

        /// <summary>
        /// 翻译后文本scrollviewer
        /// </summary>
        private ScrollViewer _targetTextScrollViewer;

        #endregion

        #region Constructor

        /// <summary>
        /// 构造函数
        /// </summary>
        public SubtitleMainWindow()
        {
            Logger.Instance.Info(ClassName, "SubtitleWindow", "Constructor Begin");
            // InitializeComponent must run first, because the later steps use named elements and
            // InitWindowPosition assigns a Width that must not be overwritten by the XAML value.
            this.InitializeComponent();
            this.PreviewMouseLeftButtonUp += this.Window_PreviewMouseLeftButtonUp;
            this.SizeChanged += this.Window_SizeChanged;
            // The callbacks are subscribed inside InitServiceProxy before SetProxy is called, so
            // events raised once the proxy is set already have handlers.
            this.InitServiceProxy();
            this._viewModel.TranslateStarted += this.OnTranslateStarted;
            this.DataContext = this._viewModel;
            // Runs after InitializeComponent, so the saved or default width and the
            // bottom-centered position win over the sizes set in markup.
            this.InitWindowPosition();
            Logger.Instance.Info(ClassName, "SubtitleWindow", "Constructor End");
        }

        #endregion

        #region Methods

        #region Event

        /// <summary>
        /// Closed
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            Logger.Instance.Info(ClassName, nameof(Window_Closed), "start");
            // Runs after Window_Closing has executed SaveSettingCommand, so settings are saved
            // before the view model's data is cleared.
            this._viewModel.ClearData();
        }

        /// <summary>Window_Loaded 窗体初始化事件.</summary>
        ///
        /// <param name="sender">事件发生者</param>
        /// <param name="e">事件参数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            Logger.Instance.Info(ClassName, nameof(Window_Loaded), "Begin");

            // Records the moment the window finished loading; the value is stored here and read
            // nowhere else in this window.
            this._loadedTime = DateTimeOffset.Now;

            // fix bug#31134
            // resotre the top-most attribute when the window was closed because of the matters of monitor.
            this.Topmost = false;

            // fix bug#33265 remove maximize button 
            IntPtr windowPtr = new WindowInteropHelper(sender as Window).Handle;
            // The native handle only exists once the window's HwndSource has been created, which
            // is why this style change is made in Loaded and not in the constructor.
            int v = GetWindowLong(windowPtr, GWL_STYLE);
            // Clears only the WS_MAXIMIZEBOX bit and keeps every other style bit; for example, a
            // style of 0x16CF0000 becomes 0x16CE0000.
            SetWindowLong(windowPtr, GWL_STYLE, v & ~WS_MAXIMIZEBOX);

            // Tells the service proxy that the client has started; this happens after the proxy
            // was set up in the constructor.
            ServiceProxyManager.Instance.SetState(ClientState.Started);
            // add sessionswitch handler
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(this.SystemEvents_SessionSwitch);
            // System events are subscribed here but not unsubscribed in the code shown, so the
            // handlers stay attached for as long as the window lives.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(this.SystemEvents_PowerModeChanged);
            // Gives the view model an empty current item, so FadeOutWindow can read
            // CurrentTranslateItem.SourceText without a null item.
            this._viewModel.CurrentTranslateItem = new TranslateItem();

            // Together with the false assignment above, every load takes Topmost through a change
            // from false to true, which applies the topmost state again.
            this.Topmost = true;
            // Source text changes reach this window through the view model event instead of a
            // TextChanged handler; OnSourcetextChanged then scrolls the source box.
            this._viewModel.OnSourceTextChanged += OnSourcetextChanged;

            Logger.Instance.Info(ClassName, nameof(Window_Loaded), "End");

        }

        /// <summary>
        /// 鼠标进入窗体事件
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            // Instance FadeIn when mouse enter window
            if (this.Resources["FadeInAnimation"] != null)
            {
                // The resource is looked up twice, once for the null check and once for the cast,
                // and the as-cast leaves a resource that is not a Storyboard unused.
                Storyboard fadeInAnimation = this.Resources["FadeInAnimation"] as Storyboard;
                if (fadeInAnimation != null)
                {
                    fadeInAnimation.Begin();
                }
            }
        }

        /// <summary>
        /// 鼠标离开窗体事件
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            this.FadeOutWindow();
        }

        /// <summary>
        /// 窗口淡出动画
        /// </summary>
        private void FadeOutWindow()
        {
            // The fade-out is skipped while no source text is shown or while the mouse is over
            // either popup, so the window stays visible while the user works in a popup.
            if (this.Resources["FadeOutAnimation"] != null)
            {
                Storyboard fadeOutAniamtion = this.Resources["FadeOutAnimation"] as Storyboard;
                if (fadeOutAniamtion != null && !string.IsNullOrEmpty(this._viewModel.CurrentTranslateItem.SourceText)
                    && !this.SourceTargetTextPopup.IsMouseOver
                    && !this.TextSettingPopup.IsMouseOver)
                {
                    // The handlers are attached on each call, to the one shared Storyboard
                    // resource.
                    fadeOutAniamtion.Completed += this.Storyboard_Completed;
                    fadeOutAniamtion.CurrentTimeInvalidated += this.Storyboard_CurrentTimeInvalidated;
                    // BeginTime delays the start of the fade, so it begins three seconds after
                    // this call and not right away.
                    fadeOutAniamtion.BeginTime = TimeSpan.FromSeconds(3);
                    fadeOutAniamtion.Begin();
                }
            }
        }

        /// <summary>
        /// 字幕窗口鼠标移动事件处理
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down, and this check keeps ordinary
            // mouse movement from trying to drag the window.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    this.DragMove();

                }
                catch (Exception ex)
                {
                    // DragMove can throw when the button state changes during the drag; the error
                    // is logged and the move is simply dropped.
                    Logger.Instance.Error(ClassName, nameof(Window_MouseMove), ex.Message);
                }

            }
        }

    #endregion

        #region Event

        /// <summary>
        /// 源文本高度发生改变时 动态显示源文本和翻译文本
        /// </summary>
        private void OnSourcetextChanged()
        {
            // The ScrollViewer inside the TextBox template is looked up lazily and cached; the
            // Loaded handler may already have filled it, and the lookup returns null while the
            // template is not yet applied.
            if (this._sourceTextScrollViewer == null)
            {
                this._sourceTextScrollViewer = this.GetVisualElement(this.CurrentSourceTB, "PART_ContentHost") as ScrollViewer;
            }

            if (this._sourceTextScrollViewer != null)
            {
                this.BeginScrollViewerScrollAnimation(this._sourceTextScrollViewer);
            }
        }

        /// <summary>
        /// TextBox的内容发生变化时
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void CurrentTargetTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same lazy lookup and caching as for the source box, so the tree search runs once
            // after the template exists.
            if (this._targetTextScrollViewer == null)
            {
                this._targetTextScrollViewer = this.GetVisualElement(this.CurrentTargetTB, "PART_ContentHost") as ScrollViewer;
            }

            if (this._targetTextScrollViewer != null)
            {
                this.BeginScrollViewerScrollAnimation(this._targetTextScrollViewer);
            }

            // A fade-out is started only when the mouse is outside the window and the translation
            // is not empty. For example, a text cleared to empty leaves the window visible.
            if (!this.IsMouseOver && !string.IsNullOrEmpty(this.CurrentTargetTB.Text))
            {
                this.FadeOutWindow();
            }
        }

        /// <summary>
        /// CurrentSourceTB loaded事件处理.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void CurrentSourceTB_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the TextBox template is applied, so the search can find the
            // PART_ContentHost ScrollViewer and cache it for the scroll animations.
            this._sourceTextScrollViewer = (this.GetVisualElement(this.CurrentSourceTB, "PART_ContentHost") as ScrollViewer);
        }

        /// <summary>
        /// CurrentTargetTB loaded事件处理
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void CurrentTargetTB_Loaded(object sender, RoutedEventArgs e)
        {
            this._targetTextScrollViewer = (this.GetVisualElement(this.CurrentTargetTB, "PART_ContentHost") as ScrollViewer);
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first FrameworkElement, in
        /// pre-order, whose Name equals elementName, or null when nothing matches. Children that
        /// are not FrameworkElements are skipped along with their whole subtrees.
        /// </summary>
        private FrameworkElement GetVisualElement(FrameworkElement parent, string elementName)
        {
            FrameworkElement visualElement = null;
            for (int childenCount = 0; childenCount < VisualTreeHelper.GetChildrenCount(parent); childenCount++)
            {
                FrameworkElement childeElement = VisualTreeHelper.GetChild(parent, childenCount) as FrameworkElement;
                if (childeElement != null)
                {
                    // A matching child is returned at once; otherwise the search goes down into
                    // that child before trying its next sibling.
                    if (childeElement.Name != null && childeElement.Name.Equals(elementName))
                    {
                        visualElement = childeElement;
                        break;
                    }
                    else
                    {
                        visualElement = this.GetVisualElement(childeElement, elementName);
                        // Stops at the first match from a subtree, so a deeper element with the
                        // same name in an earlier branch wins over later siblings.
                        if (visualElement != null)
                        {
                            break;
                        }
                    }
                }
            }
            return visualElement;
        }

        /// <summary>
        /// 显示源文本和翻译后的文本按钮的点击事件
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnDisplayBtnClicked(object sender, RoutedEventArgs e)
        {
            // Only opens the popup; Popup_Closed later moves the window back above the taskbar if
            // the popup changed where it sits.
            this.SourceTargetTextPopup.IsOpen = true;
        }

        /// <summary>
        /// 文本设置按钮的点击事件
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnTextSettingBtnClicked(object sender, RoutedEventArgs e)
        {
            this.TextSettingPopup.IsOpen = true;
        }

        /// <summary>
        /// 链接到设置界面
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void NavigateToSettingWindow(object sender, RoutedEventArgs e)
        {
            Logger.Instance.Info(ClassName, nameof(NavigateToSettingWindow), "Begin");
            // The click is reported to QUATAVIKLudp.Instance before the settings window is
            // requested from the service proxy.
            QUATAVIKLudp.Instance.Ludp_Subtitle_SettingClick();
            ServiceProxyManager.Instance.OpenSettingsWindow();
        }

        /// <summary>
        /// 关闭窗体，但是不推出应用程序，因为还有系统托盘中的文本字幕。
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnCloseWindowBtnClick(object sender, RoutedEventArgs e)
        {
            Logger.Instance.Info(ClassName, nameof(OnCloseWindowBtnClick), "Begin");

            QUATAVIKLudp.Instance.Ludp_Subtitle_CloseClick();

            // The string argument "close" is passed to the same command that the start/stop button
            // runs with null.
            this._viewModel.StartStopCommand.Execute("close");
            // Saves the width with the current culture's number format; InitWindowPosition reads
            // it back with double.TryParse, which uses the current culture as well.
            ClientConfigManager.Instance.Write("subtitle", "Subtitle_WindowWidth", this.Width.ToString());
            // The window itself is not closed here; the decision is handed to the service proxy's
            // CheckForCloseSubtitle.
            ServiceProxyManager.Instance.CheckForCloseSubtitle();
        }

        /// <summary>
        /// 翻译开始事件处理
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="args">EventArgs</param>
        private void OnTranslateStarted(object sender, EventArgs args)
        {
        }

        #endregion

        #region done------Init the subtitle view with script

        /// <summary>
        /// InitServiceProxy
        /// </summary>
        private void InitServiceProxy()
        {
            // The callbacks bring, in order: a view-model manager to load, single property updates
            // by name, the authorization flag, and an exit request.
            ServiceProxyManager.Instance.Callback.SendSubtitleViewModelEvent += this.Subtitle_ViewModelLoaded;
            ServiceProxyManager.Instance.Callback.PropertyChangedEvent += this.Subtitle_AutoSaveSelected;
            ServiceProxyManager.Instance.Callback.VSIStatusChanged += this.Subtitle_VSIStatusChanged;
            ServiceProxyManager.Instance.Callback.ExitAppEvent += this.Subtitle_ExitApp;

            ServiceProxyManager.Instance.SetProxy();
        }

        /// <summary>
        /// 初始化窗口Width和位置
        /// </summary>
        private void InitWindowPosition()
        {
            try
            {
                double result;
                // A missing or unparsable stored width falls back to 950.
                if (double.TryParse(ClientConfigManager.Instance.Read("subtitle", "Subtitle_WindowWidth", null), out result))
                {
                    Width = result;
                }
                else
                {
                    Width = 950;
                }

                // Centers the window horizontally in the work area and puts its top 150 units
                // above the work area's bottom. For example, a 1920 by 1040 work area with width
                // 950 gives Left = (1920 - 950) / 2 = 485 and Top = 1040 - 150 = 890.
                this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
                this.Top = SystemParameters.WorkArea.Height - 150;
            }
            catch (Exception e)
            {
                // Any failure while reading the configuration or setting the position is logged,
                // and the window keeps whatever size and position it had.
                Logger.Instance.Error(ClassName, nameof(Window_Loaded), e.Message);
            }
        }

        #endregion

        #region TextSettingControl

        /// <summary>
        /// 开始/停止字幕按钮的处理逻辑
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Passing null runs the command as a plain start/stop toggle, unlike the "close"
            // argument used by the close button.
            this._viewModel.StartStopCommand.Execute(null);
        }

        private void TextSettingControl_FontSizeChanged(object sender, RoutedEventArgs e)
        {
            // Measuring with unlimited space updates the desired sizes for the new font size
            // before scrolling, so ExtentHeight reflects the new layout.
            this.CurrentSourceTB.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            this.CurrentTargetTB.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            this.currentPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            this.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            if (this._sourceTextScrollViewer == null)
            {
                _sourceTextScrollViewer = (this.GetVisualElement(this.CurrentSourceTB, "PART_ContentHost") as ScrollViewer);
            }

            if (_sourceTextScrollViewer != null)
            {
                // Jumps to the bottom at once, with no animation, so the latest line stays visible
                // after a font size change.
                _sourceTextScrollViewer.ScrollToEnd();
            }

            if (this._targetTextScrollViewer == null)
            {
                this._targetTextScrollViewer = (this.GetVisualElement(this.CurrentTargetTB, "PART_ContentHost") as ScrollViewer);
            }

            if (this._targetTextScrollViewer != null)
            {
                this._targetTextScrollViewer.ScrollToEnd();
            }
        }

        #endregion

        #region 字幕展示动画

        /// <summary>
        /// When the source box is shown or hidden, the layout is measured again and only the
        /// translation box is scrolled, with the animation rather than a jump.
        /// </summary>
        private void CurrentSourceTB_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.CurrentSourceTB.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            this.CurrentTargetTB.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            this.currentPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            this.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            if (this._targetTextScrollViewer == null)
            {
                this._targetTextScrollViewer = this.GetVisualElement(this.CurrentTargetTB, "PART_ContentHost") as ScrollViewer;
            }

            if (this._targetTextScrollViewer != null)
            {
                this.BeginScrollViewerScrollAnimation(this._targetTextScrollViewer);
            }
        }

        /// <summary>
        /// Animates from the current VerticalOffset to ExtentHeight over 500 ms. For example, an
        /// offset of 40 with an extent of 200 moves 40 to 200 in half a second.
        /// </summary>
        private void BeginScrollViewerScrollAnimation(ScrollViewer scrollViewer)
        {
            try
            {
                DoubleAnimation scrollAnimtion = new DoubleAnimation();
                scrollAnimtion.From = scrollViewer.VerticalOffset;
                scrollAnimtion.To = scrollViewer.ExtentHeight;
                scrollAnimtion.Duration = new Duration(TimeSpan.FromMilliseconds(500));

                Storyboard scrollStory = new Storyboard();
                scrollStory.Children.Add(scrollAnimtion);
                Storyboard.SetTarget(scrollAnimtion, scrollViewer);
                // VerticalOffset is read-only in WPF, so the animation targets the attached
                // CurrentVerticalOffsetProperty on AnimateScrollViewer instead.
                Storyboard.SetTargetProperty(scrollAnimtion, new PropertyPath(AnimateScrollViewer.CurrentVerticalOffsetProperty));

                scrollStory.Begin();
            }
            catch (Exception e)
            {
                // A failure while building or starting the animation is logged and the text keeps
                // its current scroll position.
                Logger.Instance.Error(ClassName, nameof(BeginScrollViewerScrollAnimation), $"Failed for {e.Message}");
            }
        }
        #endregion

        /// <summary>
        /// 键值NotificationBar 的Visibility发生变化
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void NotificationBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reuses the mouse-enter fade-in each time the notification bar's visibility changes,
            // so the window becomes visible again; that handler ignores its arguments, so passing
            // nulls is allowed.
            this.Window_MouseEnter(null, null);
        }

        /// <summary>
        /// 窗口关闭时 保存setting值
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">CancelEventArgs</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs before Window_Closed, so settings are saved while the view model still holds
            // its data.
            this._viewModel.SaveSettingCommand.Execute(null);
        }

        #region Event from vsi

        /// <summary>
        /// Register the event
        /// </summary>
        /// <param name="sender">
        /// The sender
        /// </param>
        /// <param name="e">
        /// If <c>true</c> e.
        /// </param>
        private void Subtitle_VSIStatusChanged(object sender, bool e)
        {
            if (this._viewModel != null)
            {
                // Forwards the authorization flag from the service to the view model, where
                // bindings can react to it.
                this._viewModel.IsVsiAuthorized = e;
            }
        }

        /// <summary>
        /// The Subtitle_AutoSaveSelected.
        /// </summary>
        /// <param name="propertyName">
        /// The propertyName.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        private void Subtitle_AutoSaveSelected(string propertyName, object value)
        {
            Logger.Instance.Info(ClassName, nameof(Subtitle_AutoSaveSelected), $"Begin and ProperyName is {propertyName}, value is {value}");
            // Finds a public property of the view model by name through reflection; an unknown
            // name gives null and the update is ignored.
            var targetProperty = this._viewModel?.GetType()?.GetProperty(propertyName);
            if (targetProperty != null)
            {
                // The value must be assignable to the property's type; it is written with SetValue
                // and no conversion.
                targetProperty.SetValue(this._viewModel, value, null);
            }

            Logger.Instance.Info(ClassName, nameof(Subtitle_AutoSaveSelected), "end");
        }

        /// <summary>
        /// The SendTextSettingModelEvent.
        /// </summary>
        /// <param name="viewModel">
        /// The viewModel.
        /// </param>
        private void Subtitle_ViewModelLoaded(SubtitleViewModelManager viewModel)
        {
            // The display is reported to QUATAVIKLudp.Instance before the manager's data is loaded
            // into the view model.
            QUATAVIKLudp.Instance.Ludp_Subtitle_Display();
            this._viewModel.LoadData(viewModel);
        }

        /// <summary>
        /// The Subtitle_ExitApp.
        /// </summary>
        private void Subtitle_ExitApp()
        {
            // Closing the window runs Window_Closing and then Window_Closed, so settings are saved
            // and data is cleared on this path as well.
            this.Close();
        }
        #endregion

        #region sessionswitch
        /// <summary>
        /// 监听PowerModeChanged事件
        /// </summary>
        /// <param name="sender">
        /// The sender
        /// </param>
        /// <param name="e">
        /// The PowerModeChanged environment and arguments
        /// </param>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only Suspend changes anything here; on resume Topmost stays false until a session
            // unlock sets it to true again.
            if (PowerModes.Suspend == e.Mode)
            {
                // 进来休眠的时候，去掉置顶属性
                this.Topmost = false;

            }
        }

        /// <summary>
        /// Catch session state events
        /// </summary>
        /// <param name="sender">
        /// sender object
        /// </param>
        /// <param name="e">
        /// SessionSwitch args
        /// </param>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Logger.Instance.Info(ClassName, nameof(SystemEvents_SessionSwitch), $"begein session state is {e.Reason}");

            // Lock drops the topmost state and unlock restores it; every other switch reason
            // leaves Topmost unchanged.
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                //　I left my desk

                this.Topmost = false;

            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                // I returned to my desk
                this.Topmost = true;
            }

            Logger.Instance.Info(ClassName, nameof(SystemEvents_SessionSwitch), "end");
        }
        #endregion

        #region 字幕窗口位置固定
        /// <summary>
        /// Keeps the window's bottom edge above the taskbar. The limit is ScreenHeight -
        /// TaskbarHeight, both read once from the primary screen when the type is initialized, so
        /// later changes to the screen or the taskbar are not picked up.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        { //窗口大小改变后，若窗口底部低于任务栏顶部，则将其上移，防止出现字幕显示在屏幕之外情况
            // For example, a 1080 screen with a 40 taskbar gives a limit of 1040; with Top 950 and
            // Height 120 the bottom is 1070, which is over the limit, so Top becomes 1040 - 120 =
            // 920.
            if (this.Top + this.Height > ScreenHeight - TaskbarHeight)  //区分窗口上边距离屏幕顶部距离
            {
                this.Top = ScreenHeight - TaskbarHeight - this.Height;  //移动窗口位置
            }
            // The height goes back to following the content after each resize, so text and font
            // changes keep resizing the window vertically.
            this.SizeToContent = SizeToContent.Height;
        }

        /// <summary>
        /// 鼠标左键抬起时，防止窗口移出屏幕底部
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Runs in the tunneling Preview phase, after a DragMove drop, and pushes the window
            // back up by the same rule and numbers used in Window_SizeChanged.
            if (this.Top + this.Height > ScreenHeight - TaskbarHeight)  //判断窗口当前位置是否较低（窗口位于屏幕底部上稍微下面一点）
            {
                this.Top = ScreenHeight - TaskbarHeight - this.Height;  //移动窗口位置
            }
        }

        /// <summary>
        /// 弹出框关闭时，防止窗口移出屏幕底部
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void Popup_Closed(object sender, EventArgs e)
        {
            // A popup closing can leave the window too low, so the same bottom limit is applied
            // again here.
            if (this.Top + this.Height > ScreenHeight - TaskbarHeight)
            {
                this.Top = ScreenHeight - TaskbarHeight - this.Height;
            }
        }
        #endregion

        #region Ludp

        private void Hyperlink_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The hyperlink's command runs on the preview mouse-up, before the click event is
            // raised.
            this._viewModel.Notification.HyperLinkCommand.Execute(null);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// These three preview handlers only report the click to QUATAVIKLudp.Instance; the combo
        /// boxes and the content border still handle the mouse themselves.
        /// </summary>
        private void SourceLanguageComboBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            QUATAVIKLudp.Instance.Ludp_Subtitle_SourceLanguageClick();
        }

        private void TargetLanguageComboBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            QUATAVIKLudp.Instance.Ludp_Subtitle_DestinationLanguageClick();
        }

        private void ContentBroder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            QUATAVIKLudp.Instance.Ludp_Subtitle_ScreenClick();
        }
        #endregion

        #region Storyboard

        private void Storyboard_Completed(object sender, EventArgs e)
        {
        }
        private void Storyboard_CurrentTimeInvalidated(object sender, EventArgs e)
        {
        }

        private void Tb_main_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        #endregion

        #endregion
    }
}
