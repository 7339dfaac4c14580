using Evritra.Voice.Common;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// content and actions of a notification
    /// </summary>
    public class NotificationInfo
    {
        /// <summary>
        /// content show in the notification pre text,
        /// to make UI adapt the content length, 
        /// you must add TextWrapping="Wrap" TextTrimming="CharacterEllipsis" in the notification template
        /// </summary>
        public string PreText { get; set; }

        /// <summary>
        /// string show in the notification hyper link
        /// </summary>
        public string LinkText { get; set; }

        /// <summary>
        /// action of hyper link
        /// </summary>
        public Action HyperLinkAction { get; set; } = null;


        /// <summary>
        /// action invoke when close notification
        /// </summary>
        public Action CloseNotifiCationAction { get; set; } = null;

        /// <summary>
        /// hyper link command, bind this in xaml
        /// </summary>
        public DelegateCommand HyperLinkCommand { get; set; } = null;

        /// <summary>
        /// close command bind this in xaml
        /// </summary>
        public DelegateCommand CloseNotificationCommand { get; set; } = null;

        /// <summary>
        /// Both commands can always execute; a click with no action set does nothing.
        /// </summary>
        public NotificationInfo()
        {
            // The commands call whatever action is set when they run, so HyperLinkAction and
            // CloseNotifiCationAction may be set or replaced after construction.
            HyperLinkCommand = new DelegateCommand(OnHyperLinkClick, (b) => { return true; });
            CloseNotificationCommand = new DelegateCommand(OnCloseNotification, (b) => { return true; });
        }

        private void OnHyperLinkClick(object obj)
        {
            // A null action is skipped, so binding the command without setting an action is
            // harmless.
            HyperLinkAction?.Invoke();
        }

        private void OnCloseNotification(object obj)
        {
            CloseNotifiCationAction?.Invoke();
        }
    }
}
