/*
 * Holds one process-wide set of service endpoint URLs and a bearer token, and wraps each endpoint
 * in an async method that returns the raw response body as a string. SetLanguage chooses one of
 * the LoadUrl* methods from a server type and an endpoint region. Each LoadUrl* method assigns all
 * seven URL fields, so the latest call fully replaces the previous choice. A URL set must be
 * loaded and CuiToken set before any request, because every request method returns null at once
 * when its URL or the token is null or whitespace. Each request runs a blocking HttpWebRequest on
 * the thread pool, reads the body as UTF-8, logs it, and yields null when it catches an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Evritra.Voice.Common;

namespace Evritra.Voice.VoiceViewModel
{
    /// <summary>
    /// All members are static, so every caller in the process shares one endpoint selection and one
    /// token, and nothing here locks them.
    /// </summary>
    public class CuiRequestAgent
    {
        #region private properties
        /// <summary>
        /// Endpoint URLs for the currently loaded environment. They stay null until SetLanguage or
        /// a LoadUrl* method runs, and each request method checks only its own field.
        /// </summary>
        private static string _urlAccountInfo;
        private static string _urlVoiceToTextConfig;

        private static string _urlCodeCharge;

        private static string _urlWebpagePurchase;

        private static string _urlStoreAdAccessToken;
        private static string _urlStorePurchaseCharge;
        private static string _urlStorePurchaseFulfill;

        #endregion

        #region public properties
        /// <summary>
        /// Most requests send this token in the Authorization header, while
        /// GetWebpagePaymentAddress sends it in the form body. While it is null or whitespace,
        /// every request method returns null without contacting a server.
        /// </summary>
        public static string CuiToken { get; set; }
        #endregion

        #region public methods

        /// <summary>
        /// Chooses a URL set from serverType and endpoint, comparing both case-insensitively.
        /// Within a server type only "cn" changes the choice, and "eu" loads the same set as any
        /// other endpoint. Both strings must be non-null because Equals is called on them.
        /// Examples: ("CN", _, "Stage") loads LoadUrlAliPrd; ("us", _, "QA") loads LoadUrlUdsQa;
        /// ("eu", _, "live") reaches the last branch and loads LoadUrlUdsPrd.
        /// </summary>
        public static void SetLanguage(string endpoint, string language, string serverType)
        {
            if (serverType.Equals("stage", StringComparison.OrdinalIgnoreCase))
            {
                // For the stage server type, a cn endpoint loads the Ali production set, because
                // no separate Ali staging loader is called.
                if (endpoint.Equals("cn", StringComparison.OrdinalIgnoreCase))
                {
                    LoadUrlAliPrd();
                }
                else if (endpoint.Equals("eu", StringComparison.OrdinalIgnoreCase))
                {
                    LoadUrlUdsStage();
                }
                else
                {
                    LoadUrlUdsStage();
                }
            }
            else if (serverType.Equals("pvt", StringComparison.OrdinalIgnoreCase) || serverType.Equals("qa", StringComparison.OrdinalIgnoreCase))
            {
                if (endpoint.Equals("cn", StringComparison.OrdinalIgnoreCase))
                {
                    LoadUrlAliPvt();
                }
                else if (endpoint.Equals("eu", StringComparison.OrdinalIgnoreCase))
                {
                    LoadUrlUdsQa();
                }
                else
                {
                    LoadUrlUdsQa();
                }
            }
            else if (serverType.Equals("dev", StringComparison.OrdinalIgnoreCase))
            {
                // dev also maps cn to the Ali private set, the same as pvt and qa.
                if (endpoint.Equals("cn", StringComparison.OrdinalIgnoreCase))
                {
                    LoadUrlAliPvt();
                }
                else if (endpoint.Equals("eu", StringComparison.OrdinalIgnoreCase))
                {
                    LoadUrlUdsDev();
                }
                else
                {
                    LoadUrlUdsDev();
                }
            }
            else
            {
                // Any serverType not matched above is treated as production: cn loads the Ali
                // production set, and every other endpoint loads the UDS production set.
                if (endpoint.Equals("cn", StringComparison.OrdinalIgnoreCase))
                {
                    LoadUrlAliPrd();
                }
                else if (endpoint.Equals("eu", StringComparison.OrdinalIgnoreCase))
                {
                    LoadUrlUdsPrd();
                }
                else
                {
                    LoadUrlUdsPrd();
                }
            }
        }

        /// <summary>
        /// Assigns all seven URL fields for the cn production hosts. The webpage purchase URL here
        /// points at a different host from the other six.
        /// </summary>
        public static void LoadUrlAliPrd()
        {
            /// settings of web url.
            _urlVoiceToTextConfig = @"https://cuiapi.cn.example/setting/v2.0/lang/config";
            _urlAccountInfo = @"https://cuiapi.cn.example/fusionservice/bsi/v1.0/accountInfo";

            /// Code Charge 
            _urlCodeCharge = @"https://cuiapi.cn.example/fusionservice/coderedeem/v1.0";


            /// Purchase
            _urlWebpagePurchase = @"https://smart.cn.example/audioservice/ide/getPayURL";

            /// Store Purchase.
            _urlStoreAdAccessToken = @"https://cuiapi.cn.example/fusionservice/translatorpay/v1.2/mscollectiontoken";
            // Charge requests are POSTed to this base path itself, with no further segment
            // appended. The access-token and fulfill URLs sit beneath the same path.
            _urlStorePurchaseCharge = @"https://cuiapi.cn.example/fusionservice/translatorpay/v1.2/";
            _urlStorePurchaseFulfill = @"https://cuiapi.cn.example/fusionservice/translatorpay/v1.2/querymsorders";
        }
        /// <summary>
        /// Private cn set, reached from pvt, qa and dev. Like every loader, it overwrites all seven
        /// fields.
        /// </summary>
        public static void LoadUrlAliPvt()
        {
            _urlVoiceToTextConfig = @"https://pvtcuiapi.cn.example/setting/v2.0/lang/config";
            _urlAccountInfo = @"https://pvtcuiapi.cn.example/fusionservice/bsi/v1.0/accountInfo";

            /// Code Charge 
            _urlCodeCharge = @"https://pvtcuiapi.cn.example/fusionservice/coderedeem/v1.0";

            /// Purchase 
            _urlWebpagePurchase = @"https://cmsdev.cn.example/musicSearch/ide/getPayURL";

            /// Store Purchase.
            _urlStoreAdAccessToken = @"https://pvtcuiapi.cn.example/fusionservice/translatorpay/v1.2/mscollectiontoken";
            _urlStorePurchaseCharge = @"https://pvtcuiapi.cn.example/fusionservice/translatorpay/v1.2/";
            _urlStorePurchaseFulfill = @"https://pvtcuiapi.cn.example/fusionservice/translatorpay/v1.2/querymsorders";



        }

        /// <summary>
        /// UDS production set, chosen for non-cn endpoints when serverType is not stage, pvt, qa or
        /// dev.
        /// </summary>
        public static void LoadUrlUdsPrd()
        {
            _urlVoiceToTextConfig = @"https://api.naea1.uds.example/cui/fusionservice/setting/v1.0/lang/config";
            _urlAccountInfo = @"https://api.naea1.uds.example/cui/fusionservice/fusionservice/bsi/v1.0/accountInfo";
            //#license code charge.
            _urlCodeCharge = @"https://api.naea1.uds.example/cui/fusionservice/fusionservice/coderedeem/v1.0/";
            //#WebPage Payment.
            _urlWebpagePurchase = @"";
            //#Store Payment.
            _urlStoreAdAccessToken = @"https://api.naea1.uds.example/cui/fusionservice/fusionservice/translatorpay/v1.2/mscollectiontoken";
            _urlStorePurchaseCharge = @"https://api.naea1.uds.example/cui/fusionservice/fusionservice/translatorpay/v1.2/";
            _urlStorePurchaseFulfill = @"https://api.naea1.uds.example/cui/fusionservice/fusionservice/translatorpay/v1.2/querymsorders";
        }

        /// <summary>
        /// UDS staging set, chosen for non-cn endpoints when serverType is stage.
        /// </summary>
        public static void LoadUrlUdsStage()
        {
            _urlVoiceToTextConfig = @"https://api.naea1.uds-stage.example/cui/fusionservice/setting/v1.0/lang/config";
            _urlAccountInfo = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/bsi/v1.0/accountInfo";
            //#license code charge.
            _urlCodeCharge = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/coderedeem/v1.0/";
            //#WebPage Payment.
            _urlWebpagePurchase = @"";
            //#Store Payment.
            _urlStoreAdAccessToken = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/translatorpay/v1.2/mscollectiontoken";
            _urlStorePurchaseCharge = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/translatorpay/v1.2/";
            _urlStorePurchaseFulfill = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/translatorpay/v1.2/querymsorders";

        }

        /// <summary>
        /// Assigns exactly the same seven values as LoadUrlUdsStage, so pvt and qa reach the same
        /// hosts as stage for non-cn endpoints.
        /// </summary>
        public static void LoadUrlUdsQa()
        {
            _urlVoiceToTextConfig = @"https://api.naea1.uds-stage.example/cui/fusionservice/setting/v1.0/lang/config";
            _urlAccountInfo = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/bsi/v1.0/accountInfo";
            //#license code charge.
            _urlCodeCharge = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/coderedeem/v1.0/";
            //#WebPage Payment.
            _urlWebpagePurchase = @"";
            //#Store Payment.
            _urlStoreAdAccessToken = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/translatorpay/v1.2/mscollectiontoken";
            _urlStorePurchaseCharge = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/translatorpay/v1.2/";
            _urlStorePurchaseFulfill = @"https://api.naea1.uds-stage.example/cui/fusionservice/fusionservice/translatorpay/v1.2/querymsorders";


        }

        /// <summary>
        /// UDS dev set, chosen only for non-cn endpoints when serverType is dev.
        /// </summary>
        public static void LoadUrlUdsDev()
        {
            _urlVoiceToTextConfig = @"https://cuiapi.naea1.uds-dev.example/cui/fusionservice/setting/v1.0/lang/config";
            _urlAccountInfo = @"https://cuiapi.naea1.uds-dev.example/cui/fusionservice/fusionservice/bsi/v1.0/accountInfo";

            // #license code charge.
            _urlCodeCharge = @"https://cuiapi.naea1.uds-dev.example/cui/fusionservice/fusionservice/coderedeem/v1.0/";

            // #WebPage Payment.
            _urlWebpagePurchase = @"";

            // #Store Payment.
            _urlStoreAdAccessToken = @"https://cuiapi.naea1.uds-dev.example/cui/fusionservice/fusionservice/translatorpay/v1.2/mscollectiontoken";
            _urlStorePurchaseCharge = @"https://cuiapi.naea1.uds-dev.example/cui/fusionservice/fusionservice/translatorpay/v1.2/";
            _urlStorePurchaseFulfill = @"https://cuiapi.naea1.uds-dev.example/cui/fusionservice/fusionservice/translatorpay/v1.2/querymsorders";
        }

        /// <summary>
        /// GET  host/fusionservice/bsi/v1.0/accountInfo
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetAccountInformation()
        {

            // Every request method starts with this guard. Without a loaded URL or a token, it
            // returns null before any thread-pool work or network call, so callers get the same
            // null as for a failed request.
            if (string.IsNullOrWhiteSpace(_urlAccountInfo) || string.IsNullOrWhiteSpace(CuiToken))
            {
                return null;
            }

            string respString = null;

            // HttpWebRequest is used synchronously here, so the whole exchange runs on a
            // thread-pool thread and the awaiting caller, such as a UI thread, is not blocked.
            // respString is captured by the lambda and read after the await.
            await Task.Run(() =>
            {
                try
                {
                    // The URL field and CuiToken are read again here, after the guard. A
                    // concurrent SetLanguage call or token change in between therefore applies to
                    // this request.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_urlAccountInfo);
                    request.Method = "GET";
                    request.ContentType = @"application/json;charset=UTF-8";
                    // The token is sent as a bearer credential; for example, token abc gives the
                    // header value "Bearer abc".
                    request.Headers.Add("Authorization", "Bearer " + CuiToken);

                    // GetResponse throws a WebException for error status codes as well as for
                    // connection failures. A 4xx or 5xx reply therefore ends in the catch block
                    // instead of returning its body.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                    // Reads the entire body at once as UTF-8 and returns it unparsed for the
                    // caller to interpret.
                    respString = myStreamReader.ReadToEnd();
                    response.Close();
                    myStreamReader.Close();
                    myResponseStream.Close();
                    Logger.Instance.Info("CuiRequestAgent", "GetAccountInformation", respString);

                }
                catch (Exception ex)
                {
                    // Resetting here ensures a null result even when the failure happens after
                    // ReadToEnd, for example while closing or logging. Only this method and
                    // GetADAccessToken reset it, so the others can return the body even though an
                    // error was logged.
                    respString = null;
                    Logger.Instance.Error("CuiRequestAgent", "GetAccountInformation", ex.Message);
                }
            });

            // The result is the raw response text, or null for a missing URL, a missing token or
            // any caught failure. Callers cannot tell these cases apart from the return value.
            return respString;
        }

        public static async Task<string> GetVoiceToTextConfig()
        {

            // Same guard and request flow as GetAccountInformation, sent to the voice-to-text
            // configuration URL.
            if (string.IsNullOrWhiteSpace(_urlVoiceToTextConfig) || string.IsNullOrWhiteSpace(CuiToken))
            {
                return null;
            }

            string respString = null;

            await Task.Run(() =>
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_urlVoiceToTextConfig);
                    request.Method = "GET";
                    request.ContentType = @"application/json;charset=UTF-8";
                    request.Headers.Add("Authorization", "Bearer " + CuiToken);

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                    respString = myStreamReader.ReadToEnd();
                    response.Close();
                    myStreamReader.Close();
                    myResponseStream.Close();
                    // This call is logged under the name GetLanguageList, so log searches must use
                    // that name.
                    Logger.Instance.Info("CuiRequestAgent", "GetLanguageList", respString);

                }
                catch (Exception ex)
                {
                    // respString is not reset here, so it stays null unless the failure came after
                    // the body was read.
                    Logger.Instance.Error("CuiRequestAgent", "GetLanguageList", ex.Message);
                }
            });

            return respString;
        }



        /// <summary>
        /// Partner subscription license code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static async Task<string> ChargebyCode(string code)
        {

            // Posts a license code for redemption, behind the same guard as the other methods.
            if (string.IsNullOrWhiteSpace(_urlCodeCharge) || string.IsNullOrWhiteSpace(CuiToken))
            {
                return null;
            }

            string respString = null;

            await Task.Run(() =>
            {
                // Builds the JSON body by plain concatenation, placing code between the quotes as
                // given. For example, code AB12 gives {"license_code": "AB12"}.
                string data = "{\"license_code\": \"" + code + "\"}";
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_urlCodeCharge);
                    request.Method = "POST";
                    request.ContentType = @"application/json;charset=UTF-8";
                    request.Headers.Add("Authorization", "Bearer " + CuiToken);

                    // The body is written, flushed and closed before GetResponse, so the complete
                    // payload is in place when the response is requested. The writer encodes the
                    // string as UTF-8 to match the declared charset.
                    StreamWriter requestStream = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("utf-8"));
                    requestStream.Write(data);
                    requestStream.Flush();
                    requestStream.Close();

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                    respString = myStreamReader.ReadToEnd();
                    response.Close();
                    myStreamReader.Close();
                    myResponseStream.Close();
                    Logger.Instance.Info("CuiRequestAgent", "ChargebyCode", " return " + respString);

                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("CuiRequestAgent", "ChargebyCode", ex.Message);
                }
            });

            return respString;
        }

        /// <summary>
        /// Web page payment address
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetWebpagePaymentAddress()
        {

            // Same guard as the other methods, but this endpoint takes the token in the request
            // body, not in a header.
            if (string.IsNullOrWhiteSpace(_urlWebpagePurchase) || string.IsNullOrWhiteSpace(CuiToken))
            {
                return null;
            }

            string respString = null;

            await Task.Run(() =>
            {
                // Single-field form body with the token appended as given; for example, token abc
                // yields cuiToken=abc.
                string data = "cuiToken=" + CuiToken;
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_urlWebpagePurchase);
                    request.Method = "POST";
                    // Form encoding is declared and no Authorization header is added, unlike every
                    // other request method here.
                    request.ContentType = @"application/x-www-form-urlencoded";

                    StreamWriter requestStream = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("utf-8"));
                    requestStream.Write(data);
                    requestStream.Flush();
                    requestStream.Close();

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                    respString = myStreamReader.ReadToEnd();
                    response.Close();
                    myStreamReader.Close();
                    myResponseStream.Close();
                    Logger.Instance.Info("CuiRequestAgent", "GetPaymentAddress", " return " + respString);

                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("CuiRequestAgent", "GetPaymentAddress", ex.Message);
                }
            });

            return respString;
        }

        public static async Task<string> GetADAccessToken()
        {
            // Fetches a token for store purchases, using the same GET flow as
            // GetAccountInformation.
            if (string.IsNullOrWhiteSpace(_urlStoreAdAccessToken) || string.IsNullOrWhiteSpace(CuiToken))
            {
                return null;
            }

            string respString = null;

            await Task.Run(() =>
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_urlStoreAdAccessToken);
                    request.Method = "GET";
                    request.ContentType = @"application/json;charset=UTF-8";
                    request.Headers.Add("Authorization", "Bearer " + CuiToken);

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                    respString = myStreamReader.ReadToEnd();
                    response.Close();
                    myStreamReader.Close();
                    myResponseStream.Close();
                    // Unlike the other methods, this one does not write the response body to the
                    // log, only a fixed message.
                    Logger.Instance.Info("CuiRequestAgent", "GetADAccessToken", "token response received");

                }
                catch (Exception ex)
                {
                    respString = null;
                    Logger.Instance.Error("CuiRequestAgent", "GetADAccessToken", ex.Message);
                }
            });

            return respString;
        }


        /// <summary>
        /// Posts the caller's data unchanged as the request body under a JSON content type, so data
        /// must already be serialized JSON. The request goes to the charge base URL as is.
        /// </summary>
        public static async Task<string> RequestPurchaseCharge(string data)
        {

            if (string.IsNullOrWhiteSpace(_urlStorePurchaseCharge) || string.IsNullOrWhiteSpace(CuiToken))
            {
                return null;
            }

            string respString = null;

            await Task.Run(() =>
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_urlStorePurchaseCharge);
                    request.Method = "POST";
                    request.ContentType = @"application/json;charset=UTF-8";
                    request.Headers.Add("Authorization", "Bearer " + CuiToken);

                    StreamWriter requestStream = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("utf-8"));
                    requestStream.Write(data);
                    requestStream.Flush();
                    requestStream.Close();

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                    respString = myStreamReader.ReadToEnd();
                    response.Close();
                    myStreamReader.Close();
                    myResponseStream.Close();
                    Logger.Instance.Info("CuiRequestAgent", "PurchasePostRequest", respString);

                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("CuiRequestAgent", "PurchasePostRequest", ex.Message);
                }
            });

            return respString;
        }

        public static async Task<string> QueryAndFulfillAddon(string data)
        {

            // Same flow as RequestPurchaseCharge, sent to the order query and fulfill URL. This is
            // the only method that logs an error when its guard fails.
            if (string.IsNullOrWhiteSpace(_urlStorePurchaseFulfill) || string.IsNullOrWhiteSpace(CuiToken))
            {
                Logger.Instance.Error("CuiRequestAgent", "QueryAndFulfillAddon", "url or token missing");
                return null;
            }

            string respString = null;

            await Task.Run(() =>
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_urlStorePurchaseFulfill);
                    request.Method = "POST";
                    request.ContentType = @"application/json;charset=UTF-8";
                    request.Headers.Add("Authorization", "Bearer " + CuiToken);

                    StreamWriter requestStream = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("utf-8"));
                    requestStream.Write(data);
                    requestStream.Flush();
                    requestStream.Close();


                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream myResponseStream = response.GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                    respString = myStreamReader.ReadToEnd();
                    response.Close();
                    myStreamReader.Close();
                    myResponseStream.Close();
                    Logger.Instance.Info("CuiRequestAgent", "QueryAndFulfillAddon", respString);

                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("CuiRequestAgent", "QueryAndFulfillAddon", ex.Message);
                }
            });

            // Same result contract as the other request methods: the raw body text, or null.
            return respString;
        }



        #endregion

    }
}
