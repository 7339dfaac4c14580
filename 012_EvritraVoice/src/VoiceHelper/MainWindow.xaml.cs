/*
 * Runs the helper's main window and turns requests from the shared ViewModelManager singleton into
 * UI actions. A command string is handed over once at construction, and later strings from other
 * processes arrive as WM_COPYDATA messages caught by a window hook. Both paths go through
 * HandleCommandLineArgs, whose MainWindowEvent is handled here on the dispatcher to show a reused
 * toast or close the window. Closing detaches the handler and shuts the whole application down.
 */
using Evritra.Voice.Common;
using Evritra.Voice.VoiceHelper;
using Evritra.Voice.VoiceHelper.Views;
using Evritra.Voice.VoiceHelper.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;

namespace Evritra.Voice.VoiceHelper
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Fields

        /// <summary>
        /// Created on the first toast request and reused afterwards, since the toast only hides
        /// itself after fading out.
        /// </summary>
        private CustomToastWindow _toastWindow;

         const string ClassName = nameof(MainWindow);
        #endregion

        #region Constructor
        public MainWindow(string args)
        {
            InitializeComponent();
            Initial(args);
        }
        #endregion

        /// <summary>
        /// Removing before adding keeps one subscription on the singleton even if this runs again.
        /// The args are processed only after the handler is attached, so a toast they raise reaches
        /// this window.
        /// </summary>
        void Initial(string args)
        {
            Logger.Instance.Info(ClassName, nameof(Initial), "Begin");
            // remove event handler
            ViewModelManager.Instance.MainWindowEvent -= Instance_MainWindowEvent;
            // add event handler
            ViewModelManager.Instance.MainWindowEvent += Instance_MainWindowEvent;
            ViewModelManager.Instance.HandleCommandLineArgs(args);
            Logger.Instance.Info(ClassName, nameof(Initial), "End");
        }
        void UnInitial()
        {
            Logger.Instance.Info(ClassName, nameof(UnInitial), "Begin");
            // remove event handler
            ViewModelManager.Instance.MainWindowEvent -= Instance_MainWindowEvent;
            Logger.Instance.Info(ClassName, nameof(UnInitial), "End");
        }
        #region Event handlers
        private void Instance_MainWindowEvent(object sender, MainWindowEventArgs e)
        {
            // The event can be raised from the singleton's timer thread, so the work is queued
            // onto this window's UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.Type)
                {
                    case MainWindowEventType.ShowToast:
                        if (_toastWindow == null)
                        {
                            _toastWindow = new CustomToastWindow();
                        }
                        // A non-string Args value becomes a null message.
                        _toastWindow?.ShowMessage(e.Args as string);
                        break;
                    case MainWindowEventType.CloseClient:
                        // Close leads to OnClosing and OnClosed below, which detach the handler
                        // and end the application.
                        Close();
                        break;
                    default:
                        break;
                }
            }));
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only from this point on, so the hook is added here and not
            // in the constructor.
            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            source?.AddHook(WindowProc);
        }

        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeHelper.WM_COPYDATA)
            {
                string uri = NativeHelper.PraseMessage(lParam);
                Logger.Instance.Info(ClassName, nameof(WindowProc), "Receive WM_COPYDATA={0}", uri);
                ViewModelManager.Instance.HandleCommandLineArgs(uri);
            }
            // handled is never set, so every message, WM_COPYDATA included, also goes on to
            // default processing.
            return IntPtr.Zero;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The application shuts down only explicitly, so without this the process would keep
            // running after the window closes.
            Application.Current.Shutdown();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            UnInitial();
            base.OnClosing(e);
        }

        #endregion

    }

}
