/*
 * Turns media card messages into MediaCardMessageInfo objects and passes them to the controller,
 * which raises MediaCardModuleEvent. ParseMessage delegates to ParseMessageInfo, which reads
 * content.module. From it, ParseMessageInfo builds either a card description or a common command
 * carrying the raw content JSON. A card description holds size, behaviour, DPI index and a target
 * URL from CombineUrl. A message that becomes neither gets a status 1 reply instead of an event.
 * Robot cards get a URL carrying device data, either as plain query parameters or as an encrypted,
 * Base64 and URL-encoded data parameter.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Common.MediaCard;
using Evritra.Voice.Localization.Skills;
using Evritra.Voice.VoiceClientModule;
using Newtonsoft.Json.Linq;
using System;
using System.Web;

namespace Evritra.Voice.VoiceModuleClient.Module.MediaCard
{
    class ModuleClientMediaCard:VoiceClientModule.Module.ModuleClient
    {

        #region Ctor

        private static string ClassName = typeof(ModuleClientMediaCard).Name;

        private static ModuleClientMediaCard _sInstance;

        private ModuleClientMediaCard()
        {
            Type = ServiceType.MediaCard;
        }

        /// <summary>
        /// Same double-checked locking as the controller. _sLock is declared below but is
        /// initialized before the getter first uses it.
        /// </summary>
        public static ModuleClientMediaCard Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new ModuleClientMediaCard();
                        }
                    }
                }
                return _sInstance;
            }
        }
        #endregion

        private static object _sLock = new object();

        /// <summary>
        /// Returns false only when an exception escapes. An unusable message still returns true
        /// after a status 1 reply with action "unknown". A usable one raises the event
        /// synchronously, and no reply is sent from here.
        /// </summary>
        public override bool ParseMessage(string message, ushort serialNum)
        {
            Logger.Instance.Info(ClassName, "ParseMessage", "Begin");
            bool rsp = true;
            try
            {
                MediaCardMessageInfo info = ParseMessageInfo(message);
                if (info == null)
                {
                    string fromSecreenShot = "mediacard";
                    string sAction = "unknown";
                    string sResult = "该功能暂时不可用";
                    ResponseOfOperation(ServiceType.MediaCard, sAction, 1, serialNum, fromSecreenShot, sResult);
                }
                else
                {
                    VoiceClientModuleController.Instance.MediaCardEventExecute(info, serialNum);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ParseMessage", "Failed for {0}", ex.Message);
                return false;
            }

            Logger.Instance.Info(ClassName, "ParseMessage", "End");
            return rsp;
        }

        /// <summary>
        /// Returns null for an empty message, for invalid JSON (JObject.Parse throws and the catch
        /// returns null), for a missing content object, and for a missing or unknown module. Module
        /// names are compared case-insensitively.
        /// </summary>
        private MediaCardMessageInfo ParseMessageInfo(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    Logger.Instance.Error(ClassName, "ParseMessageInfo", "message is null or empty");
                    return null;
                }

                var jObject = Newtonsoft.Json.Linq.JObject.Parse(message);
                if (jObject == null)
                {
                    Logger.Instance.Error(ClassName, "ParseMessageInfo", "jObject is null");
                    return null;
                }

                var jContent = jObject["content"];
                if (jContent == null)
                {
                    Logger.Instance.Error(ClassName, "ParseMessageInfo", "jContent is null");
                    return null;
                }

                var sModule = jContent["module"]?.ToString();
                if (string.IsNullOrEmpty(sModule))
                {
                    Logger.Instance.Error(ClassName, "ParseMessageInfo", "sModule is null or empty");
                    return null;
                }

                MediaCardMessageInfo info = new MediaCardMessageInfo();

                // Card renderer path. Each field below has a fallback, so a card is built even
                // from an almost empty content object.
                if (sModule.Equals("H5_CARD_RENDERER", StringComparison.OrdinalIgnoreCase))
                {
                    info.Type = MessageInfoType.MediaCard;

                    string typeKey = "type";
                    string type = jContent["mediaInfo"]?[typeKey]?.ToString();
                    MediaCardInfo mediaCardInfo = new MediaCardInfo();
                    if (!string.IsNullOrEmpty(type))
                    {
                        // Normalized before use, so a raw "csRobot" becomes "Robot" and takes the
                        // Robot branches both here and in CombineUrl.
                        mediaCardInfo.Type = MediaCardTypeConverter.TypeNormalization(type);
                    }
                    else
                    {
                        mediaCardInfo.Type = "unknown";
                    }

                    // Called after normalization because CombineUrl rewrites the URL only for the
                    // normalized Robot type. For other types it returns entryPage.url as given,
                    // possibly null.
                    string url = CombineUrl(jContent, mediaCardInfo.Type);
                    mediaCardInfo.WebUrl = url;

                    // Sets DPIAdaptationIndex. A Robot card with isXiaoxin equal to "true" in any
                    // case gets 1 and sets IsXiaoxin, and other Robot cards get 2. Vod gets 1, and
                    // every other type, including "unknown", gets 0.
                    if (mediaCardInfo.Type.Equals("Robot", StringComparison.OrdinalIgnoreCase))
                    {
                        string typeValue = jContent["mediaInfo"]?["content"]?["isXiaoxin"]?.ToString();
                        if (!string.IsNullOrEmpty(typeValue) && typeValue.Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            mediaCardInfo.DPIAdaptationIndex = 1;
                            mediaCardInfo.IsXiaoxin = true;
                        }
                        else
                        {
                            mediaCardInfo.DPIAdaptationIndex = 2;
                        }
                    }
                    else if (mediaCardInfo.Type.Equals("Vod", StringComparison.OrdinalIgnoreCase))
                    {
                        mediaCardInfo.DPIAdaptationIndex = 1;
                    }
                    else
                    {
                        mediaCardInfo.DPIAdaptationIndex = 0;
                    }

                    string actionKey = "action";
                    string action = jContent[actionKey]?.ToString();
                    // Only action "play", in any case, makes the card active with web script
                    // enabled. A missing or different action gives a static card.
                    if (!string.IsNullOrEmpty(action) && action.Equals("play", StringComparison.OrdinalIgnoreCase))
                    {
                        mediaCardInfo.ActionType = ActionType.ActionActive;
                        mediaCardInfo.IsWebScriptAvailable = true;
                    }
                    else
                    {
                        mediaCardInfo.ActionType = ActionType.ActionStatic;
                        mediaCardInfo.IsWebScriptAvailable = false;
                    }

                    string widthKey = "width";
                    string width = jContent["entryPage"]?[widthKey]?.ToString();
                    // Width and height fall back to 380 and 600 when missing or not numeric. They
                    // are parsed with the current culture's number format.
                    if (!string.IsNullOrEmpty(width) && double.TryParse(width, out double nWidth))
                    {
                        mediaCardInfo.WebWidth = nWidth;
                    }
                    else
                    {
                        mediaCardInfo.WebWidth = 380;
                    }

                    string heightKey = "height";
                    string height = jContent["entryPage"]?[heightKey]?.ToString();
                    if (!string.IsNullOrEmpty(height) && double.TryParse(height, out double nHeight))
                    {
                        mediaCardInfo.WebHeight = nHeight;
                    }
                    else
                    {
                        mediaCardInfo.WebHeight = 600;
                    }
                    
                    mediaCardInfo.Message = jContent.ToString();

                    info.MediaCardInfo = mediaCardInfo;
                }
                else if (sModule.Equals("common", StringComparison.OrdinalIgnoreCase))
                {
                    // Common commands carry only the raw content JSON; nothing is extracted here.
                    info.Type = MessageInfoType.CommonCommand;

                    CommonCommandInfo commandInfo = new CommonCommandInfo();
                    commandInfo.Message = jContent.ToString();

                    info.CommonCmdInfo = commandInfo;
                }
                else
                {
                    Logger.Instance.Error(ClassName, "ParseMessageInfo", "unknown command");
                    return null;
                }

                return info;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "ParseMessageInfo", "Exception={0}", ex.Message);
                return null;
            }
        }
        
        /// <summary>
        /// Starts from entryPage.url and returns it unchanged unless sType is Robot, in any case.
        /// isXiaoxin then decides between the two Robot URL forms.
        /// </summary>
        private string CombineUrl(JToken jContent, string sType)
        {
            string urlkey = "url";
            string url = jContent["entryPage"]?[urlkey]?.ToString() ;

            if (!string.IsNullOrEmpty(sType) && sType.Equals("Robot", StringComparison.OrdinalIgnoreCase))
            {
                string xiaoxin = jContent["mediaInfo"]?["content"]?["isXiaoxin"]?.ToString();
                string input = jContent["mediaInfo"]?["content"]?["input"]?.ToString();
                string machine = NativeWrapper.GetProductSN();
                if (!string.IsNullOrEmpty(xiaoxin) && xiaoxin.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    // The serial number and input are URL-encoded so spaces, & or = in them cannot
                    // break the query string. version and ver_gj are sent empty.
                    machine = HttpUtility.UrlEncode(machine);
                    string oriInput = HttpUtility.UrlEncode(input);
                    url = string.Format("{0}?channel={1}&sn={2}&version=&ver_gj=&firstQuestion={3}&opentag=false", url, "xiangguanjia", machine, oriInput);
                }
                else
                {
                    // Most of the twelve comma-separated fields are the literal text "null". Only
                    // sn, timestamp, query and auth carry values.
                    string type = "null";
                    string brand = "null";
                    string sn = machine;
                    string os = "null";
                    string battery_level = "null";
                    string screen_reader_status = "null";
                    string low_network = "null";
                    string nickname = "null";
                    string location = "null";
                    // Local time, formatted with the current culture's default pattern.
                    string timestamp = DateTime.Now.ToString();
                    // Encoding the input first turns any comma in it into %2C, so the encrypted
                    // list keeps exactly twelve fields.
                    string query = HttpUtility.UrlEncode(input);
                    string auth = "false";

                    string content = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", type, brand, sn, os, battery_level, screen_reader_status, low_network, nickname, location, timestamp, query, auth);
                    // The RSA output is Base64 and may contain +, / and =, hence the URL encoding
                    // before it becomes the data parameter.
                    string encryData = RSAEncryptHelper.RSAEncrypt(content);
                    encryData = HttpUtility.UrlEncode(encryData);

                    url = string.Format("{0}?channel={1}&data={2}", url, "xiangguanjia", encryData);
                }

            }

            return url;
        }
    }
}
