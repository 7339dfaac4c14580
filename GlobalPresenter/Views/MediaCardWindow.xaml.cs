/*
 * Lends the window's browser to the media card view model. The view model gets delegates that run
 * script in the page and wrap the reply. Its wait handle is signalled when the window loads, after
 * each page load, and when navigation throws. ViewHost forwards the view model's window events to
 * OnViewModelEvent on the UI thread.
 */
using System;
using System.Windows;
using Evritra.Voice.Common;
using Evritra.Voice.Common.MediaCard;
using Evritra.Voice.VoiceViewModel.Model;
using Evritra.Voice.VoiceViewModel.ViewModel.MediaCard;

namespace GlobalPresenter.Views
{
    /// <summary>
    /// Shows a media card's page. The view model waits for the window at each step (shown, page
    /// loaded): each is signalled with SetEventWaitHandle.
    /// </summary>
    public partial class MediaCardWindow : Window
    {
        private readonly MediaCardViewModel _viewModel;

        public MediaCardWindow(MediaCardViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            // InvokeScript may return null; ?.ToString then passes null on to ParseWebResponse.
            viewModel.InvokeScriptEvent = script => Browser.InvokeScript(script)?.ToString();
            // Card messages and common commands both run their Message as script in the page and
            // differ only in the message type recorded in the result.
            viewModel.ProcessMediaCardInfoEvent = info => RunInPage(MessageInfoType.MediaCard, info.Message);
            viewModel.ProcessCommonCmdInfoEvent = info => RunInPage(MessageInfoType.CommonCommand, info.Message);
            Loaded += (s, e) => _viewModel.SetEventWaitHandle();
            // LoadCompleted fires once per navigation, so each UpdateWebContent that navigates is
            // followed by one signal.
            Browser.LoadCompleted += (s, e) => _viewModel.SetEventWaitHandle();
        }

        /// <summary>
        /// Runs the card's call in its page; the page's reply is the answer.
        /// </summary>
        private MCProcessResultInfo RunInPage(MessageInfoType type, string call)
        {
            MCProcessResult result = _viewModel.ParseWebResponse(_viewModel.InvokeScriptEvent(call), out string response);
            return new MCProcessResultInfo { MsgType = type, Result = result, Response = response };
        }

        /// <summary>
        /// Opens the card's page at the card's size.
        /// </summary>
        public void UpdateWebContent(MediaCardInfo info)
        {
            try
            {
                // The size changes only when both dimensions are positive; a card with 0 width
                // keeps the window's current size.
                if (info.WebWidth > 0 && info.WebHeight > 0)
                {
                    Width = info.WebWidth;
                    Height = info.WebHeight;
                }
                Browser.Navigate(new Uri(info.WebUrl));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(MediaCardWindow), "UpdateWebContent", "Failed for {0}", ex.Message);
                // The handle is signalled on failure too, so the view model waiting for the page
                // load is released.
                _viewModel.SetEventWaitHandle();
            }
        }

        public void OnViewModelEvent(MediaCardWindowEventArgs e)
        {
            switch (e.Type)
            {
                case MediaCardWindowEventType.UpdateWebContent:
                    // Data is cast with as, so a non-MediaCardInfo becomes null and fails inside
                    // UpdateWebContent's try, where it is logged and signalled.
                    UpdateWebContent(e.Data as MediaCardInfo);
                    break;
                case MediaCardWindowEventType.ExcuteWebMethod:
                    // The script's return value is discarded here.
                    _viewModel.InvokeScriptEvent?.Invoke(e.Data as string);
                    break;
                // Event types without a case, ShowWindow among them, do nothing here; ViewHost
                // handles ShowWindow itself.
                case MediaCardWindowEventType.BringWindowToTop:
                    Activate();
                    break;
                case MediaCardWindowEventType.CloseWindow:
                    Close();
                    break;
            }
        }
    }
}
