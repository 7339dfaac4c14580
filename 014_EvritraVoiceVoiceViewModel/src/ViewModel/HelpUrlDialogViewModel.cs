/*
 * Fills the four texts of a help dialogue that shows a link, taking them from a JSON message.
 * ParseMessage reads the "url", "headstring", "urlstring" and "tailstring" fields and sets the
 * matching bound properties. Any field that is missing or empty is replaced by a default: a fixed
 * address for Url and localized resource strings for the three text parts. The method returns true
 * once all four are set and false when the content cannot be parsed.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.Service;
using System;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evritra.Voice.DataModels;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public class HelpUrlDialogViewModel : VoiceViewModelBase
    {
        private static readonly string ClassName = "UrlDialogViewModel";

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

        /// <summary>
        /// Each of these text properties raises a change notification under its own name so the
        /// bound view updates.
        /// </summary>
        private string _headString;
        /// <summary>
        /// HeadString
        /// </summary>
        public string HeadString
        {
            get { return _headString; }
            set
            {
                _headString = value;
                OnPropertyChanged("HeadString");
            }
        }

        private string _urlString;
        /// <summary>
        /// UrlString
        /// </summary>
        public string UrlString
        {
            get { return _urlString; }
            set
            {
                _urlString = value;
                OnPropertyChanged("UrlString");
            }
        }

        private string _tailString;
        /// <summary>
        /// TailString
        /// </summary>
        public string TailString
        {
            get { return _tailString; }
            set
            {
                _tailString = value;
                OnPropertyChanged("TailString");
            }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public HelpUrlDialogViewModel()
        {
            ModelServiceType = ServiceType.HelpUrl;

        }



        /// <summary>
        /// Parse message
        /// </summary>
        /// <param name="content"></param>
        public override bool ParseMessage(string content)
        {
            // Starts false so any early exit or exception reports failure; it becomes true only
            // after all four properties are assigned.
            var ret = false;

            try
            {
                Logger.Instance.Info(ClassName, "ParseMessage", "Begin with content = {0}", new object[] {content});

                var contentObj = JObject.Parse(content);
                if (contentObj == null)
                {
                    return ret;
                }

                // The null-conditional reads give null for absent keys, and the fallbacks below
                // treat a key holding an empty string the same way.
                var url = contentObj["url"]?.ToString();
                var headString = contentObj["headstring"]?.ToString();
                var urlString = contentObj["urlstring"]?.ToString();
                var tailString = contentObj["tailstring"]?.ToString();

                // Example: {"url":"","headstring":"Hi"} keeps "Hi" as HeadString, but Url gets the
                // fixed address and UrlString and TailString get their resource strings.
                Url = string.IsNullOrEmpty(url) ? "https://assistant.example/" : url;
                HeadString = string.IsNullOrEmpty(headString) ? StringResources.UrlHelpDialog_HeadString : headString;
                UrlString = string.IsNullOrEmpty(urlString) ? StringResources.UrlHelpDialog_UrlString : urlString;
                TailString = string.IsNullOrEmpty(tailString) ? StringResources.UrlHelpDialog_TailString : tailString;

                ret = true;

            }
            catch (Exception ex)
            {
                // Malformed JSON or a non-object root makes JObject.Parse throw before anything is
                // assigned, so the properties keep their old values and false is returned.
                Logger.Instance.Error(ClassName, "ParseMessage", "Exception={0}", new object[] { ex.Message });
                ret = false;
            }

            return ret;
        }

    }
}
