/*
 * Keeps one shared record of where the floating ball window and the voice panel sit on screen,
 * plus a static reader for the ball position saved through RegistryManager. Callers reach the
 * state through the lazily created Instance, then call SetBallPosition or SetVoicePanelPosition.
 * Each setter replaces BallPosition or VoicePanelPosition with a fresh OwnerPositionInfo rather
 * than editing the old one. Both setters write the same DPI flag, so it holds whatever the last
 * setter call passed. GetBallPosition is static and reads saved values without touching either
 * in-memory field.
 */
using Evritra.Voice.Common;
using System;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.Common
{
    public class WindowPositionHelper
    {
        /// <summary>
        /// Created on the first read of Instance; the private constructor leaves that as the only
        /// way an instance comes to exist.
        /// </summary>
        private static WindowPositionHelper _instance;
        public OwnerPositionInfo BallPosition;
        public OwnerPositionInfo VoicePanelPosition;
        /// <summary>
        /// Guards creation of _instance so concurrent first reads of Instance build a single
        /// object.
        /// </summary>
        private static object _sLock = new object();
        /// <summary>
        /// Shared by both setters; each call overwrites it with its own argument, which defaults to
        /// true.
        /// </summary>
        private bool _isCorrespond2DPI = true;
        
        public static WindowPositionHelper Instance
        {
            get
            {
                // The outer null test skips the lock once the instance exists; the inner test
                // under the lock stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (_sLock)
                    {
                        if (null == _instance)
                        {
                            _instance = new WindowPositionHelper();
                        }
                    }
                }
                return _instance;
            }
        }

        private WindowPositionHelper()
        {

        }

        public void SetBallPosition(double ballLeft, double ballTop, Size ballSize, bool isCorrespond2DPI = true)
        {
            Logger.Instance.Info("WindowPositionHelper", "SetBallPosition", "Begin and ballx is {0}, ballY is {1}, ballsizex is {2}, ballsizeY is {3}", ballLeft, ballTop, ballSize.Width, ballSize.Height);
            BallPosition = new OwnerPositionInfo();
            _isCorrespond2DPI = isCorrespond2DPI;
            // When the flag is true, left and top pass through MonitorScaleManager.GetDPIValue;
            // when false they are stored as given. Width and height are never passed through it in
            // either case.
            if (!_isCorrespond2DPI)
            {
                BallPosition.Left = ballLeft;
                BallPosition.Top = ballTop;
            }
            else
            {
                BallPosition.Left = MonitorScaleManager.GetDPIValue(ballLeft);
                BallPosition.Top = MonitorScaleManager.GetDPIValue(ballTop);
            }
            // The stored size is the given size reduced by 70 in width and 35 in height, e.g. 200
            // x 100 becomes 130 x 65; a size below that gives a negative dimension, which the WPF
            // Size constructor rejects with an exception.
            BallPosition.LocalSize = new Size(ballSize.Width - 70, ballSize.Height - 35);
            Logger.Instance.Info("WindowPositionHelper", "SetBallPosition", "End");


        }

        /// <summary>
        /// Fills a new OwnerPositionInfo from the saved array: items 0 and 1 are left and top,
        /// items 2 and 3 are width and height. A null array, one with fewer than four items, or any
        /// exception from the read leaves the default-constructed object, so callers always get a
        /// non-null result; items past the fourth are ignored.
        /// </summary>
        public static OwnerPositionInfo GetBallPosition()
        {
            OwnerPositionInfo ownerPosition = new OwnerPositionInfo();
            try
            {
                double[] savedPosition = Evritra.Voice.Common.RegistryManager.GetBallPosition();
                if (savedPosition != null && savedPosition.Length >= 4)
                {
                    ownerPosition.Left = savedPosition[0];
                    ownerPosition.Top = savedPosition[1];
                    ownerPosition.LocalSize = new Size(savedPosition[2], savedPosition[3]);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("RegisterHelper", "GetBallPosition", "failed for {0}", ex.Message);
            }

            return ownerPosition;
        }

        public void SetVoicePanelPosition(double voicePanelLeft, double voicePanelTop, Size voicePanelSize, bool isCorrespond2DPI = true)
        {
            Logger.Instance.Info("WindowPositionHelper", "SetVoicePanelPosition", "Begin and voicepanelx is {0}, voicepaneltop is {1}, ballsizex is {2}, ballsizeY is {3}", voicePanelLeft, voicePanelTop, voicePanelSize.Width, voicePanelSize.Height);
            VoicePanelPosition = new OwnerPositionInfo();
            _isCorrespond2DPI = isCorrespond2DPI;
            if (!_isCorrespond2DPI)
            {
                VoicePanelPosition.Left = voicePanelLeft;
                VoicePanelPosition.Top = voicePanelTop;
            }
            else
            {
                VoicePanelPosition.Left = MonitorScaleManager.GetDPIValue(voicePanelLeft);
                VoicePanelPosition.Top = MonitorScaleManager.GetDPIValue(voicePanelTop);
            }
            // Unlike the ball, the panel size is stored exactly as passed in.
            VoicePanelPosition.LocalSize = new Size(voicePanelSize.Width, voicePanelSize.Height);
            Logger.Instance.Info("WindowPositionHelper", "SetVoicePanelPosition", "End");
        }

        public void SetOwnerBottomCenter(out double left, out double top, EM_Placement ownerType)
        {
            left = 0;
            top = 0;
            switch (ownerType)
            {
                case EM_Placement.Screen:
                    break;
                case EM_Placement.Ball:
                    break;
                case EM_Placement.VoicePanel:
                    break;
                default:
                    break;
            }
        }
    }
}
