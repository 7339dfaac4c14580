/*
 * Wraps a native sign-in library through P/Invoke and keeps the signed-in account in one shared
 * EvritraIDData plus a LoginStatus value. Initialize registers the login and logout callbacks with
 * the native Init, then asks whether a session already exists and, if it does, fills in the token,
 * user id, name and head image. Later sign-in and sign-out requests go to the native functions,
 * and their results come back through LoginCallbackHandler and LogoutCallbackHandler. These
 * handlers update the shared data, forward it to the service through ViewModelManager, raise the
 * public events and set the QUATAVIKLudp IsLoginIn flag. Initialize has to run first, because the
 * other members read EvritraID, which is null until then.
 */
using Evritra.Account.SSO;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels.UI;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Evritra.Voice.VoiceViewModel.EvritraID
{
    using Common = Evritra.Voice.Common;
    /// <summary>
    /// This is a single process-wide wrapper around the native LsfSdk sign-in library. Every SDK
    /// call uses the same REALM, and the current account data is held in EvritraID.
    /// </summary>
    public class EvritraIDPRCInstance : IEvritraIDInterface
    {
        #region DLL Function 

        /// <summary>
        /// Passed as the realm argument to every native call in this class; GroupName is used only
        /// as the third argument of getSTByGroup.
        /// </summary>
        private const string REALM = "pcassistant.vendor.example";
        private const string GroupName = "pcassistant.vendor.example";

        /// <summary>
        /// Called once from Initialize with the two delegate fields; the defaults apply only to
        /// callers that leave arguments out.
        /// </summary>
        [DllImport("LsfSdk.dll", EntryPoint = "Init")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern int Init(string realm = "", LOGIN_CALLBACK login_listener = null, LOGOUT_CALLBACK logout_listener = null);

        [DllImport("LsfSdk.dll", EntryPoint = "Close")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern int Close();

        /// <summary>
        /// Returns a pointer to an ANSI string that GetLastError converts; the login and logout
        /// handlers read it after a failed callback.
        /// </summary>
        [DllImport("LsfSdk.dll", EntryPoint = "GetLsfLastError")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern IntPtr GetLsfLastError();

        /// <summary>
        /// GetEvritraIDLoginStatus treats any nonzero result as signed in.
        /// </summary>
        [DllImport("LsfSdk.dll", EntryPoint = "GetLoginStatusByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern int GetLoginStatusByGroup(string realm);

        /// <summary>
        /// The last argument points to an unmanaged LoginOptions_SDK block that the managed
        /// LoginByGroup overloads build.
        /// </summary>
        [DllImport("LsfSdk.dll", EntryPoint = "LoginByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern int LoginByGroup(string realm, IntPtr parentWindow, LOGIN_CALLBACK listener, System.IntPtr loginOptions);

        [DllImport("LsfSdk.dll", EntryPoint = "LogoutByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern int LogoutByGroup(string realm, LOGOUT_CALLBACK listener);

        /// <summary>
        /// GetSTByGroup always passes false for usecache.
        /// </summary>
        [DllImport("LsfSdk.dll", EntryPoint = "GetSTByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern IntPtr getSTByGroup(string realm, bool usecache, string groupName);

        [DllImport("LsfSdk.dll", EntryPoint = "GetLsfUserNameByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern IntPtr GetLsfUserNameByGroup(string realm);

        [DllImport("LsfSdk.dll", EntryPoint = "GetLsfUserIdByGroup")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern IntPtr GetLsfUserIdByGroup(string realm);

        /// <summary>
        /// The managed GetNickName and GetHeadPortrait overloads below call these with REALM and
        /// the stored token.
        /// </summary>
        [DllImport("LsfSdk.dll", EntryPoint = "GetNickName")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern IntPtr GetNickName(string realm, string st);

        [DllImport("LsfSdk.dll", EntryPoint = "GetHeadPortrait")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern IntPtr GetHeadPortrait(string realm, string st);

        #endregion

        #region Property and lock

        /// <summary>
        /// Used only to guard creation of the singleton.
        /// </summary>
        static object _lock = new object();
        /// <summary>
        /// These fields hold the delegates handed to native Init, so they stay reachable for as
        /// long as the singleton lives and the garbage collector cannot reclaim them while native
        /// code may still call them.
        /// </summary>
        private LOGIN_CALLBACK LoginCallback;
        private LOGOUT_CALLBACK LogoutCallback;
        /// <summary>
        /// Receives a token and a code; Initialize passes the stored token and 0 for an existing
        /// session, and the login callback passes the native st and errorCode unchanged.
        /// </summary>
        public Action<string, int> LogInSuccessEvent { get; set; }
        /// <summary>
        /// Receives the native logout code, where 0 takes the success path in
        /// LogoutCallbackHandler.
        /// </summary>
        public Action<int> LogOutEvent { get; set; }
        public Action InitializedEvent { get; set; }
        public Action<Uri, string, Action<EvritraIDData>> LogonUrlResponse { get; set; }
        public EvritraIDData EvritraID { get; set; }
        public bool IsChinaEndPoint { get; set; } = true;
        public EvritraIDLoginStatus LoginStatus { get; set; }
        public string S_EvritraAppID { get; set; }
        public bool IsInitialized { get; set; }

        #endregion

        #region Realm and singleton

        /// <summary>
        /// Created lazily by Instance; the constructor is private, so Instance is the only way to
        /// get an object.
        /// </summary>
        private static EvritraIDPRCInstance _instance;
        private EvritraIDPRCInstance() { }
        public static EvritraIDPRCInstance Instance
        {
            get
            {
                // The outer check skips the lock once the object exists. The inner check stops a
                // second thread that waited on the lock from creating another instance.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new EvritraIDPRCInstance();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion
        /// <summary>
        /// The body runs on a pool thread. EvritraID is recreated here with the configured
        /// S_EvritraAppID, so that ID must be set before this is called.
        /// </summary>
        public async Task Initialize()
        {
            await Task.Run(() =>
            {
                Logger.Instance.Info("EvritraIDPRCInstance", "Initialize", "Begin");

                try
                {
                    EvritraID = new EvritraIDData { AppID = this.S_EvritraAppID };
                    // The delegates are created and stored before Init runs, so the native side
                    // receives the same objects the fields keep alive.
                    LoginCallback = new LOGIN_CALLBACK(this.LoginCallbackHandler);
                    LogoutCallback = new LOGOUT_CALLBACK(this.LogoutCallbackHandler);
                    // Init runs synchronously on the WPF application's dispatcher thread while
                    // this pool thread waits. If Application.Current is null, the exception is
                    // caught below and LoginStatus keeps its previous value.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Init(REALM, LoginCallback, LogoutCallback);
                    });
                    // The token is read first, because GetNickName, GetHeadPortrait and the image
                    // request below all send EvritraID.Token.
                    if (GetEvritraIDLoginStatus() == EvritraIDLoginStatus.ONLINE)
                    {
                        EvritraID.Token = GetSTByGroup();
                        EvritraID.UserID = GetUserIdByGroup();
                        LoginStatus = EvritraIDLoginStatus.ONLINE;
                        string strNickName = this.GetNickName();
                        // The group user name is the fallback when the nickname is null or empty.
                        EvritraID.UserName = string.IsNullOrEmpty(strNickName) ? GetUserNameByGroup() : strNickName;
                        // On any failure this logs and leaves HeadImageUrl as it was, so the check
                        // below then fetches the native portrait instead.
                        GetEvritraUserHeaderImage();
                        if (string.IsNullOrEmpty(EvritraID.HeadImageUrl))
                        {
                            EvritraID.HeadImageUrl = this.GetHeadPortrait();
                        }
                        // Subscribers run on this pool thread, not the UI thread.
                        LogInSuccessEvent?.Invoke(EvritraID.Token, 0);

                        Common.LUDP.QUATAVIKLudp.Instance.IsLoginIn = true;
                    }
                    else
                    {
                        LoginStatus = EvritraIDLoginStatus.OFFLINE;
                    }
                    Logger.Instance.Info("EvritraIDPRCInstance", "Initialize", "EvritraID LonginStatus is {0}", LoginStatus);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("EvritraIDPRCInstance", "Initialize", "failed for {0}", ex.Message);
                }

                // This is set and InitializedEvent is raised even when the try block failed, so
                // being initialized does not mean a session was read.
                IsInitialized = true;
                InitializedEvent?.Invoke();
                Logger.Instance.Info("EvritraIDPRCInstance", "Initialize", "End");
            });
        }

        #region Another DLL Function and EvritraID Service

        public string GetNickName()
        {
            Logger.Instance.Info("EvritraIDPRCInstance", "GetNickName", "Begin");
            // Marshal.PtrToStringAnsi returns null for a zero pointer, so callers test the result
            // with string.IsNullOrEmpty.
            var strnickName = Marshal.PtrToStringAnsi(GetNickName(REALM, EvritraID.Token));
            Logger.Instance.Info("EvritraIDPRCInstance", "GetNickName", "End and nick name is {0}", strnickName);
            return strnickName;
        }
        public string GetHeadPortrait()
        {
            Logger.Instance.Info("EvritraIDPRCInstance", "GetHeadPortrait", "Begin");
            var headPortrait = Marshal.PtrToStringAnsi(GetHeadPortrait(REALM, EvritraID.Token));
            Logger.Instance.Info("EvritraIDPRCInstance", "GetHeadPortrait", "end and headPortrait is {0}", headPortrait);
            return headPortrait;
        }

        /// <summary>
        /// Sends the user id and token as a form POST, with the same string in the query and the
        /// body, and copies data.user.headimgurl from the JSON reply into EvritraID.HeadImageUrl.
        /// Any network, parse or missing-key error is logged and swallowed.
        /// </summary>
        private void GetEvritraUserHeaderImage()
        {
            Logger.Instance.Info("EvritraIDPRCInstance", "GetEvritraUserHeaderImage", "Begin");
            try
            {
                string HeaderUrl = "https://privilege.vendor.example/pc/login";
                string postData = "evritraId=" + EvritraID.UserID + "&token=" + EvritraID.Token;
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(HeaderUrl + "?" + postData);
                myHttpWebRequest.Method = "POST";
                myHttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                StreamWriter requestWriter = new StreamWriter(myHttpWebRequest.GetRequestStream(), Encoding.GetEncoding("utf-8"));
                requestWriter.Write(postData);
                requestWriter.Flush();
                // The request stream is written and closed before GetResponse, which sends the
                // request and waits for the reply.
                requestWriter.Close();
                HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                Stream myResponseStream = myHttpWebResponse.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                string json = myStreamReader.ReadToEnd();
                myHttpWebResponse.Close();
                myStreamReader.Close();
                myResponseStream.Close();

                // JObject.Parse throws on text that is not a JSON object, and that exception goes
                // to the catch below.
                JObject jsonObj = JObject.Parse(json);
                if (jsonObj != null)
                {
                    // If data, user or headimgurl is absent, the indexer yields null and ToString
                    // throws. The catch then leaves HeadImageUrl unchanged.
                    EvritraID.HeadImageUrl = jsonObj["data"]["user"]["headimgurl"].ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("EvritraIDPRCInstance", "GetEvritraUserHeaderImage", "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info("EvritraIDPRCInstance", "GetEvritraUserHeaderImage", "End");
        }

        #endregion

        #region Callback of EvritraID
        /// <summary>
        /// Native code calls this with the service token and a result code. The work runs on a
        /// started Task, so the native caller does not wait for the HTTP request and the native
        /// lookups.
        /// </summary>
        private void LoginCallbackHandler(string st, int errorCode)
        {
            Task task = new Task(() =>
            {
                Logger.Instance.Info("EvritraIDPRCInstance", "LoginCallbackHandler", "Begin.");
                // Here 0 is handled as failure and 1 as success. Any other value takes neither
                // branch, but the event is still raised and IsLoginIn becomes false.
                if (errorCode == 0)
                {
                    string errorInfo = GetLastError();
                    Logger.Instance.Error("EvritraIDPRCInstance", "LoginCallbackHandler", "Failed for {0}", errorInfo);
                    processErrorMessage(errorInfo);
                }
                else if (errorCode == 1)
                {
                    try
                    {
                        Common.LUDP.LudpWapper.Instance.Track(Common.LUDP.LudpWapper.Category.EvritraID, Common.LUDP.LudpWapper.Action.Login, new Tuple<string, string>("LoginLenovoid", "1"));
                        LoginStatus = EvritraIDLoginStatus.ONLINE;
                        // The token is stored before the lookups below, because the head-image
                        // request, GetHeadPortrait and GetNickName all read EvritraID.Token.
                        EvritraID.Token = st;
                        EvritraID.UserID = GetUserIdByGroup();
                        GetEvritraUserHeaderImage();
                        if (string.IsNullOrEmpty(EvritraID.HeadImageUrl))
                        {
                            EvritraID.HeadImageUrl = this.GetHeadPortrait();
                        }
                        string strNickName = this.GetNickName();
                        EvritraID.UserName = string.IsNullOrEmpty(strNickName) ? GetUserNameByGroup() : strNickName;
                        //Commit the EvritraID information.
                        ViewModelManager.Instance.SendMessageToService_EvritraIDInfo(EvritraID, "EvritraID_Login");
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error("EvritraIDPRCInstance", "LoginCallbackHandler", "Failed for {0}", ex.Message);
                    }
                }
                // Raised for every code, including failures, so subscribers must check the code
                // themselves.
                LogInSuccessEvent?.Invoke(st, errorCode);
                Common.LUDP.QUATAVIKLudp.Instance.IsLoginIn = errorCode == 1;
                Logger.Instance.Info("EvritraIDPRCInstance", "LoginCallbackHandler", "End.");
            });
            task.Start();
        }

        /// <summary>
        /// Unlike the login handler, this runs directly on the thread that calls it. Here 0 is the
        /// success code.
        /// </summary>
        private void LogoutCallbackHandler(int errorCode)
        {
            Logger.Instance.Info("EvritraIDPRCInstance", "LogoutCallbackHandler", "Begin.");
            if (errorCode == 0)
            {
                Common.LUDP.LudpWapper.Instance.Track(Common.LUDP.LudpWapper.Category.EvritraID, Common.LUDP.LudpWapper.Action.Logout, new Tuple<string, string>("LogoutLenovoid", "1"));
                // The data is cleared before it is sent, so the service receives an empty name, id
                // and token with the "EvritraID_Logout" tag.
                ClearEvritraIDInfo();
                //Commit the EvritraID information.
                ViewModelManager.Instance.SendMessageToService_EvritraIDInfo(EvritraID, "EvritraID_Logout");
            }
            else
            {
                string errorInfo = GetLastError();
                processErrorMessage(errorInfo);
                Logger.Instance.Error("EvritraIDPRCInstance", "LogoutCallbackHandler", "Failed for {0}", errorInfo);
            }
            LogOutEvent?.Invoke(errorCode);
            // Cleared whatever the outcome, including a failed logout.
            Common.LUDP.QUATAVIKLudp.Instance.IsLoginIn = false;
            Logger.Instance.Info("EvritraIDPRCInstance", "LogoutCallbackHandler", "End.");
        }

        private void processErrorMessage(string errorInfo)
        {
            try
            {
                if (errorInfo == "CLOSELOGIN_UI")
                {
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("EvritraIDManager", "processErrorMessage", "Failed for {0}", ex.Message);
            }
        }

        private string GetLastError()
        {
            return Marshal.PtrToStringAnsi(GetLsfLastError());
        }

        #endregion

        #region Functions

        /// <summary>
        /// Sends default options: Portal 0 and RealmImg set, while the other fields keep their
        /// default zero values.
        /// </summary>
        private int LoginByGroup(IntPtr parentWindow, LOGIN_CALLBACK callback)
        {
            LoginOptions_SDK loginOptions_SDK = default(LoginOptions_SDK);
            loginOptions_SDK.Portal = 0;
            loginOptions_SDK.RealmImg = Marshal.StringToBSTR("1");
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LoginOptions_SDK)));
            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure to release.
            Marshal.StructureToPtr(loginOptions_SDK, ptr, false);
            int result = LoginByGroup(REALM, parentWindow, callback, ptr);

            return result;
        }

        /// <summary>
        /// Copies each string option into a BSTR and the value fields as they are, marshals the
        /// struct into unmanaged memory, and frees that memory once the native call returns.
        /// </summary>
        private int LoginByGroup(IntPtr parentWindow, LOGIN_CALLBACK callback, LoginOptions loginOptions)
        {
            LoginOptions_SDK loginOptions_SDK;
            loginOptions_SDK.Portal = loginOptions.Portal;
            loginOptions_SDK.CustomPhotoFullPath = Marshal.StringToBSTR(loginOptions.CustomPhotoFullPath);
            loginOptions_SDK.LoginTxt = Marshal.StringToBSTR(loginOptions.LoginTxt);
            loginOptions_SDK.RealmImg = Marshal.StringToBSTR(loginOptions.RealmImg);
            loginOptions_SDK.MainColor = Marshal.StringToBSTR(loginOptions.MainColor);
            loginOptions_SDK.Hideqq = Marshal.StringToBSTR(loginOptions.Hideqq);
            loginOptions_SDK.Hidesina = Marshal.StringToBSTR(loginOptions.Hidesina);
            loginOptions_SDK.UserType = Marshal.StringToBSTR(loginOptions.UserType);
            loginOptions_SDK.UAgreementTxt = Marshal.StringToBSTR(loginOptions.UAgreementTxt);
            loginOptions_SDK.UAgreementUrl = Marshal.StringToBSTR(loginOptions.UAgreementUrl);
            loginOptions_SDK.countdown = loginOptions.countdown;
            loginOptions_SDK.countdown_default_action = loginOptions.countdown_default_action;
            loginOptions_SDK.lang = loginOptions.lang;
            loginOptions_SDK.version = loginOptions.version;
            loginOptions_SDK.preserve1 = loginOptions.preserve1;
            loginOptions_SDK.preserve2 = loginOptions.preserve2;
            loginOptions_SDK.preserve3 = loginOptions.preserve3;

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LoginOptions_SDK)));
            Marshal.StructureToPtr(loginOptions_SDK, ptr, false);
            int result = LoginByGroup(REALM, parentWindow, callback, ptr);
            Marshal.FreeHGlobal(ptr);

            return result;
        }

        private int LogOutByGroup(LOGOUT_CALLBACK listener)
        {
            return LogoutByGroup(REALM, listener);
        }

        private string GetSTByGroup()
        {
            Logger.Instance.Info("EvritraIDPRCInstance", "GetSTByGroup", "Begin");
            var st = Marshal.PtrToStringAnsi(getSTByGroup(REALM, false, GroupName));
            // Only whether the token is empty is logged, never its value.
            Logger.Instance.Info("EvritraIDPRCInstance", "GetSTByGroup", "End and ST is {0}", string.IsNullOrEmpty(st) ? "empty" : "present");
            return st;
        }

        private string GetUserNameByGroup()
        {
            return Marshal.PtrToStringAnsi(GetLsfUserNameByGroup(REALM));
        }

        private string GetUserIdByGroup()
        {
            return Marshal.PtrToStringAnsi(GetLsfUserIdByGroup(REALM));
        }

        /// <summary>
        /// Maps the native status to the enum: 0 gives OFFLINE, and any other value, such as 1 or
        /// -1, gives ONLINE.
        /// </summary>
        private EvritraIDLoginStatus GetEvritraIDLoginStatus()
        {
            int status = GetLoginStatusByGroup(REALM);
            if (status != 0)
                return EvritraIDLoginStatus.ONLINE;
            else
                return EvritraIDLoginStatus.OFFLINE;
        }

        /// <summary>
        /// Resets the account fields but keeps EvritraID.AppID. HeadImageUrl becomes null, which
        /// the IsNullOrEmpty checks treat the same as empty.
        /// </summary>
        public void ClearEvritraIDInfo()
        {
            Logger.Instance.Info("EvritraIDPRCInstance", "ClearEvritraIDInfo", "Begin");
            LoginStatus = EvritraIDLoginStatus.OFFLINE;
            LoginStatus = EvritraIDLoginStatus.OFFLINE;
            EvritraID.UserName = string.Empty;
            EvritraID.UserID = string.Empty;
            EvritraID.Token = string.Empty;
            EvritraID.HeadImageUrl = null;
            Logger.Instance.Info("EvritraIDPRCInstance", "ClearEvritraIDInfo", "End");
        }

        #endregion

        #region Interface:
        /// <summary>
        /// Runs synchronously despite returning a Task and discards the native result.
        /// WindowInteropHelper.Handle is IntPtr.Zero for a window not yet shown, which then behaves
        /// like passing no owner.
        /// </summary>
        public async Task LoginEvritraID(System.Windows.Window owner = null)
        {
            if (owner != null)
            {
                IntPtr window = new System.Windows.Interop.WindowInteropHelper(owner).Handle;
                this.LoginByGroup(window, null);
            }
            else
            {
                this.LoginByGroup(IntPtr.Zero, null);
            }
        }
        /// <summary>
        /// Runs synchronously and discards the native result; the logout outcome is handled in
        /// LogoutCallbackHandler.
        /// </summary>
        public async Task LogOutEvritraID()
        {
            LogOutByGroup(null);
        }

        public void DisposeInstance()
        {
        }

        public void RefreshToken()
        {
            // The token returned here is stored. The service receives EvritraID as it
            // currently stands, tagged "EvritraID_Login".
            EvritraID.Token = GetSTByGroup();
            ViewModelManager.Instance.SendMessageToService_EvritraIDInfo(EvritraID, "EvritraID_Login");
        }

        #endregion
    }
}
