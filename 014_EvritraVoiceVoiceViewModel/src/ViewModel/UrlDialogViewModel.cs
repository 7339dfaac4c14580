using Evritra.Voice.Common;
using Evritra.Voice.Common.AppControl;
using Newtonsoft.Json.Linq;
using System;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    /// <summary>
    /// Shows a server reply with a link. Depending on its flags, it can hide the link or open it in
    /// the default browser.
    /// </summary>
    public class UrlDialogViewModel : VoiceViewModelBase
    {
        private static readonly string ClassName = typeof(UrlDialogViewModel).Name;

        #region Element
        private string _url;
        /// <summary>
        /// Url
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                OnPropertyChanged("Url");
            }
        }

        private string _content;
        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                OnPropertyChanged("Content");
            }
        }

        /// <summary>
        /// AutoRun
        /// </summary>
        public bool UrlAutoRun { get; set; }
        
        /// <summary>
        /// ShowUrl
        /// </summary>
        public bool ShowUrl { get; set; }
        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        public UrlDialogViewModel()
        {
            ModelServiceType = ServiceType.Url;

        }



        /// <summary>
        /// Parse message
        /// </summary>
        /// <param name="content"></param>
        public override bool ParseMessage(string content)
        {
            var ret = false;

            try
            {
                Logger.Instance.Info(ClassName, "ParseMessage", "Begin with content = {0}", new object[] {content});

                var contentObj = JObject.Parse(content);
                if (contentObj != null)
                {
                    var url = contentObj["url"]?.ToString();
                    var autoRun = contentObj["autorun"]?.ToString();
                    var reply = contentObj["reply"]?.ToString();
                    var showUrl = contentObj["showurl"]?.ToString();

                    // The link is shown unless "showurl" is "false", in any letter case.
                    ShowUrl = true;
                    if (!String.IsNullOrEmpty(showUrl) && showUrl.Equals("false", StringComparison.OrdinalIgnoreCase))
                        ShowUrl = false;
                    // UrlAutoRun is set anew for each message and is on only when "autorun" is "true".
                    UrlAutoRun = false;
                    if (!String.IsNullOrEmpty(autoRun) && autoRun.Equals("true", StringComparison.OrdinalIgnoreCase))
                        UrlAutoRun = true;

                    // The URL text is removed from the reply so it is not shown twice. If there is
                    // no reply, Content becomes null.
                    Content = string.IsNullOrEmpty(url) ? reply : reply?.Replace(url, "");
                    // When the link is hidden, Url is left unchanged and keeps the previous
                    // message's value.
                    if (ShowUrl)
                    {
                        Url = url;
                    }

                    if (UrlAutoRun)
                    {
                        OpenUrl(url);
                    }
                    ret = true;
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ParseMessage", "Exception={0}", new object[] { ex.Message });
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Opens the URL in the default handler, maximized. Empty URLs, and anything that is not
        /// absolute http or https after encoding, are logged and ignored.
        /// </summary>
        private void OpenUrl(string url)
        {
            try
            {
                Logger.Instance.Info(ClassName, "OpenUrl", "Begin with url={0}.", new object[] { url });

                if (string.IsNullOrEmpty(url))
                {
                    return;
                }

                var encodedUrl = StringHelper.UrlEncodeUTF8(url);
                // The scheme is checked on the encoded string, the same one passed to
                // Process.Start, so the check applies to what is actually launched.
                if (!IsWebUrl(encodedUrl))
                {
                    Logger.Instance.Error(ClassName, "OpenUrl", "Unsupported url={0}.", new object[] { url });
                    return;
                }

                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(encodedUrl)
                {
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized
                });
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "OpenUrl", "Exception={0}", new object[] { ex.Message });
            }
        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
