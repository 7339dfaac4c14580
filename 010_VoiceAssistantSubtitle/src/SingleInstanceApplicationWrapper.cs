using System;
using System.Windows;
using Evritra.Voice.Common;
using Microsoft.VisualBasic.ApplicationServices;

namespace VoiceAssistantSubtitle
{
    /// <summary>
    /// Runs SubtitleApp once per user session: a second start of the executable ends at once and
    /// brings the running window forward instead.
    /// </summary>
    public class SingleInstanceApplicationWrapper : WindowsFormsApplicationBase
    {
        private static readonly string ClassName = nameof(SingleInstanceApplicationWrapper);

        private SubtitleApp _app;

        public SingleInstanceApplicationWrapper()
        {
            this.IsSingleInstance = true;
        }

        /// <summary>
        /// The first start: runs the WPF application until it ends. Returning false ends the
        /// wrapper without starting a Windows Forms message loop.
        /// </summary>
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            Logger.Instance.LoadConfig("QUATAVIK", "VoiceAssistantSubtitle", "VoiceAssistantSubtitle", "OFF");
            Logger.Instance.Info(ClassName, nameof(OnStartup), "Begin");
            this._app = new SubtitleApp();
            this._app.Run();
            return false;
        }

        /// <summary>
        /// A later start: the running window is restored and activated.
        /// </summary>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            Logger.Instance.Info(ClassName, nameof(OnStartupNextInstance), "Begin");
            this._app?.Dispatcher.BeginInvoke(new Action(() =>
            {
                Window window = this._app.MainWindow;
                if (window == null)
                {
                    return;
                }
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Show();
                window.Activate();
            }));
        }
    }
}
