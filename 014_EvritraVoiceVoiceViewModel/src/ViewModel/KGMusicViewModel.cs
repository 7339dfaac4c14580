/*
 * Builds the prompt shown when a music command cannot be carried out and reports it back as an
 * operation result. ParseMessage maps the JSON "type" to ResponseString and TailString and joins
 * them into one message. It passes that message to ViewModelManager.ResponseOfOperation with this
 * service type, code 0 and the current SerialNum.
 */
using Evritra.Voice.Common;
using Newtonsoft.Json.Linq;
using System;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public class KGMusicViewModel : VoiceViewModelBase
    {
        private static string ClassName = typeof(KGMusicViewModel).Name;

        #region Element

        private string _tailString;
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
        public KGMusicViewModel()
        {
            ModelServiceType = ServiceType.KGMusic;
        }

        /// <summary>
        /// Parse message
        /// </summary>
        /// <param name="content"></param>
        public override bool ParseMessage(string content)
        {
            Logger.Instance.Info(ClassName, "ParseMessage", "Begin");

            var ret = true;

            try
            {
                var contentObj = JObject.Parse(content);
                // A missing "type" is handled as "appnotinstalled". Any value other than the two
                // cases leaves ResponseString and TailString as they were.
                var type = contentObj["type"] == null ? "appnotinstalled" : contentObj["type"].ToString();
                switch(type)
                {
                    case "appnotinstalled":
                        ResponseString = "应用未安装，请点击";
                        TailString = "安装应用";
                        break;
                    case "appuncompatible":
                        ResponseString = "您的音乐播放器不支持语音命令，请点击";
                        TailString = "安装应用";
                        break;
                    default:
                        break;
                }

                // Concatenates ResponseString, the fixed word between them and TailString into the
                // text sent with the operation result.
                var operationMessage = ResponseString + "这里" + TailString;

                ViewModelManager.Instance.ResponseOfOperation(ServiceType.KGMusic, 0, SerialNum, "酷狗音乐", operationMessage);


            }
            catch(Exception ex)
            {
                // Errors, including invalid JSON, are only logged; ret stays true, so the method
                // still returns true.
                Logger.Instance.Error(ClassName, "ParseMessage", "failed for {0}", new object[] { ex.Message });

            }
            Logger.Instance.Info(ClassName, "ParseMessage", "End");

            return ret;
        }
    }
}
