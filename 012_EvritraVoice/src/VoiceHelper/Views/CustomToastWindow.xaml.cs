/*
 * Shows a small toast in the bottom-right of the work area that fades in, stays five seconds and
 * fades out. ShowMessage sets the text, shows and positions the window and plays the fade-in. The
 * countdown starts when the fade-in finishes and pauses while the pointer is over the window. The
 * timer and the close button both end in ClosePrivate, whose fade-out hides the window instead of
 * closing it, so one instance can be shown again. Releasing a mouse button on the toast opens a
 * store URI and then fades out.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Input;
using Evritra.Voice.VoiceHelper.ViewModel;
using Evritra.Voice.VoiceHelper.Controls;
using Evritra.Voice.VoiceHelper.Common;
using System.Windows.Interop;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceHelper.Views
{
    /// <summary>
    /// CustomToastWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomToastWindow : Window
    {
        #region Fields

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so CloseAuto can start animations directly.
        /// </summary>
        DispatcherTimer _autoCloseTimer = new DispatcherTimer();
        private static string ClassName = typeof(CustomToastWindow).Name;

        Storyboard _sbFadeIn;
        Storyboard _sbFadeOut;
        Storyboard _sbScaleOut;
        #endregion

        #region Constructor

        public CustomToastWindow()
        {
            InitializeComponent();

            // FindResource throws when a key is missing. The as-cast yields null for a resource of
            // another type, which the later null checks allow for.
            _sbFadeIn = this.FindResource("FadeInStory") as Storyboard;
            _sbFadeOut = this.FindResource("FadeOutStory") as Storyboard;
            _sbScaleOut = this.FindResource("ScaleOutStory") as Storyboard;

            _autoCloseTimer.Tick += CloseAuto;
            _autoCloseTimer.Interval = TimeSpan.FromSeconds(5);
            this.MouseEnter += CustomToastWindow_MouseEnter;
            this.MouseLeave += CustomToastWindow_MouseLeave;
            // Losing focus restarts the countdown, as the pointer leaving does.
            Deactivated += CustomToastWindow_Deactivated;
            this.MouseUp += CustomToastWindow_MouseUp;
        }
        #endregion

        #region Event Handlers       
        private void CustomToastWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                if (_autoCloseTimer != null)
                {
                    _autoCloseTimer.Stop();
                    _autoCloseTimer.Start();
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(CustomToastWindow_Deactivated), "Exception={0}", ex.Message);
            }
        }
        private void CustomToastWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (_autoCloseTimer != null)
                {
                    _autoCloseTimer.Stop();
                    _autoCloseTimer.Start();
                }
                btnClose.Visibility = Visibility.Collapsed;
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName,nameof(CustomToastWindow_MouseLeave),"Exception={0}",ex.Message);
            }
        }
        private void CustomToastWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (_autoCloseTimer != null)
                {
                    _autoCloseTimer.Stop();
                }
                // The close button is visible only while the pointer is over the toast, and the
                // countdown is halted for that time. MouseLeave hides the button and starts a full
                // five seconds again.
                btnClose.Visibility = Visibility.Visible;
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(CustomToastWindow_MouseEnter), "Exception={0}", ex.Message);
            }

        } 

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseManual();
        }

        private void CustomToastWindow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string store_uri = "ms-windows-store://pdp/?PFN=E046963F.EvritraVoice_k1h2ywk1493x8";
            ViewModelManager.Instance.NavigateUri(store_uri);
            // Thread.Sleep pauses the UI thread for one second after the URI is handed off and
            // before the fade-out begins.
            Thread.Sleep(1000);
            CloseManual();
        }

        #endregion

        #region Public Methods
        public void ShowMessage(string message)
        {
            try
            {

                MessageText.Text = message;

                // For a toast already on screen, sbGridRoot is put back to X 364 and Y 0 and the
                // window is hidden, so the following Show and fade-in begin again from those
                // values.
                if (this.IsVisible)
                {
                    sbGridRoot.X = 364;
                    sbGridRoot.Y = 0;
                    Hide();
                }
                Show();
                if (_autoCloseTimer != null) {
                    _autoCloseTimer.Stop();
                    _autoCloseTimer.Start();
                }

                // Positioning runs after Show and uses the window's Width and Height as they stand
                // then.
                UpdatePosition();
                if (_sbFadeIn != null) {
                    // Removing before adding keeps a single Completed handler when messages arrive
                    // in quick succession. The handler also detaches itself once it runs.
                    _sbFadeIn.Completed -= SbFadeIn_Completed;
                    _sbFadeIn.Completed += SbFadeIn_Completed;
                    _sbFadeIn.Begin();
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(CustomToastWindow_MouseLeave), "Exception={0}", ex.Message);
            }
        }
        #endregion

        #region Inner Methods

        private void CloseAuto(object sender, EventArgs e)
        {
            try
            {
                if (_autoCloseTimer != null)
                {
                    _autoCloseTimer.Stop();
                }
                ClosePrivate();
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(CloseAuto), "Exception={0}", ex.Message);
            }
        }

        private void SbFadeIn_Completed(object sender, EventArgs e)
        {
            try
            {
                
                if (_autoCloseTimer != null)
                {
                    // Started again once the fade-in has played, so the five seconds count from
                    // the end of the animation.
                    _autoCloseTimer.Start();
                }
                if (_sbFadeIn != null) {
                    _sbFadeIn.Completed -= SbFadeIn_Completed;
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(SbFadeIn_Completed), "Exception={0}", ex.Message);
            }
        }

        private void SbFadeOut_Completed(object sender, EventArgs e)
        {
            try
            {
                if (_sbFadeOut != null) {
                    _sbFadeOut.Completed -= SbFadeOut_Completed;
                }
                
                // Hide is queued instead of called inside the storyboard's Completed callback. The
                // visibility check covers a window already hidden by then.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.IsVisible)
                    {
                        // Hiding instead of closing keeps the instance usable, since a closed WPF
                        // window cannot be shown again and MainWindow reuses this one.
                        Hide();
                    }
                }));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(SbFadeOut_Completed), "Exception={0}", ex.Message);
            }
        }

        private void CloseManual()
        {
            try
            {
                if (_autoCloseTimer != null)
                {
                    _autoCloseTimer.Stop();
                }
                ClosePrivate();
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(CloseManual), "Exception={0}", ex.Message);
            }
        }
        /// <summary>
        /// Shared by the timer path and the manual path, and each stops the timer first so no tick
        /// arrives during the fade-out.
        /// </summary>
        private void ClosePrivate()
        {
            try
            {
                if (_sbFadeOut != null) {
                    _sbFadeOut.Completed -= SbFadeOut_Completed;
                    _sbFadeOut.Completed += SbFadeOut_Completed;
                    _sbFadeOut.Begin();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(ClosePrivate), "Exception={0}", ex.Message);
            }
        }
        #endregion

        #region Update Position

        private void UpdatePosition()
        {
            try
            {
                double offsetX = 16;
                double offsetY = 12;

                // Places the right and bottom edges 16 and 12 units inside the work area. With a
                // 1920 by 1040 work area and a 300 by 100 window, Left = 1920 − 300 − 16 = 1604
                // and Top = 1040 − 100 − 12 = 928.
                this.Left = SystemParameters.WorkArea.Width - this.Width - offsetX;
                this.Top = SystemParameters.WorkArea.Height - this.Height - offsetY;
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, nameof(UpdatePosition), "Exception={0}", ex.Message);
            }
        }

        #endregion

    }
}
