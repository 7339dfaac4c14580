/*
 * Fills bindable properties for a titled entry from a JSON reply: title, a link to the full page,
 * summary text and an optional image. ParseMessage keeps going after a missing piece, so it can
 * update some properties and still return false.
 */
using System;
using Evritra.Voice.Common;
using Newtonsoft.Json.Linq;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public class WikiViewModel:VoiceViewModelBase
    {
        /// <summary>
        /// Each field starts empty rather than null; a value a reply leaves out keeps whatever an
        /// earlier message set.
        /// </summary>
        private string _wikiTips = string.Empty;
        private string _wikiTitle = string.Empty;
        private string _wikiBriefImageSource = string.Empty;
        private string _wikiContent = string.Empty;
        private string _wikiAddress = string.Empty;
        private string _wikiAddressUri = string.Empty;
        public WikiViewModel()
            :base()
        {
            // Tells the base class which service this view model serves.
            ModelServiceType = ServiceType.TP_WIKI;
        }
        public string WikiTips { get { return _wikiTips; } set { _wikiTips = value; OnPropertyChanged("WikiTips"); } }
        /// <summary>
        /// 文字标题
        /// </summary>
        public string WikiTitle { get { return _wikiTitle; } set { _wikiTitle = value; OnPropertyChanged("WikiTitle"); } }
        /// <summary>
        /// 简介图片
        /// </summary>
        public string WikiBriefImageSource { get { return _wikiBriefImageSource; } set { _wikiBriefImageSource = value; OnPropertyChanged("WikiBriefImageSource"); } }
        /// <summary>
        /// 文字内容
        /// </summary>
        public string WikiContent { get { return _wikiContent; } set { _wikiContent = value; OnPropertyChanged("WikiContent"); } }
        /// <summary>
        /// 文字地址
        /// </summary>
        public string WikiAddress { get { return _wikiAddress; } set { _wikiAddress = value; OnPropertyChanged("WikiAddress"); } }
        /// <summary>
        /// Target of the link whose fixed label is held in WikiAddress.
        /// </summary>
        public string WikiAddressUri { get { return _wikiAddressUri; } set { _wikiAddressUri = value; OnPropertyChanged("WikiAddressUri"); } }
        public override bool ParseMessage(string content)
        {
            // Starts true, and any missing required part sets it to false without stopping the
            // parse. Title, web link and summary are required; the image is optional.
            bool result = true;
            try
            {
                Logger.Instance.Info("WikiViewModel", "ParseMessage", "Begin with content = {0}",content);
                JObject root = JObject.Parse(content);
                if (root == null)
                {
                    result = false;
                }
                else
                {
                    // Title and summary are lower-cased before display.
                    string title = root["title"] == null ? "" : root["title"].ToString().ToLower();
                    if (string.IsNullOrEmpty(title))
                    {
                        result = false;
                    }
                    else
                    {
                        WikiTitle = title;
                    }
                    // Without "webEntry" both link properties keep their previous values and the
                    // result becomes false.
                    string webUrl= root["webEntry"] == null ? "" : root["webEntry"].ToString();
                    if (string.IsNullOrEmpty(webUrl))
                    {
                        result = false;
                    }
                    else
                    {
                        WikiAddress = "查看完整内容>>";
                        WikiAddressUri = webUrl;
                    }
                    if (root["content"] != null)
                    {
                        // The "content" value is turned back into text and parsed again. A value
                        // that is not a JSON object makes the parse throw, and the catch turns
                        // that into false.
                        JObject contentList = JObject.Parse(root["content"].ToString());
                        if (contentList == null)
                        {
                            result = false;
                        }
                        else
                        {
                            string briefStr = contentList["summary"] == null ? "" : contentList["summary"].ToString().ToLower();
                            if (string.IsNullOrEmpty(briefStr))
                            {
                                result = false;
                            }
                            else
                            {
                                WikiContent = briefStr;
                            }
                            // An absent image leaves result untouched and keeps the earlier image.
                            string imgUrl = contentList["firstimg"] == null ? "" : contentList["firstimg"].ToString();
                            if (!string.IsNullOrEmpty(imgUrl))
                            {
                                WikiBriefImageSource = imgUrl;
                            }
                        }
                    }

                    // Set even when parts were missing, so the tip line appears whatever the
                    // result.
                    WikiTips = "以下是您要的资料";
                }
            }
            catch (Exception ex)
            {
                // Any parse or lookup exception ends the method with false; properties set before
                // it stay set.
                Logger.Instance.Error("WikiViewModel", "ParseMessage", "Failed for {0}", ex.Message);
                result = false;
            }
            return result;
        }
    }
}
