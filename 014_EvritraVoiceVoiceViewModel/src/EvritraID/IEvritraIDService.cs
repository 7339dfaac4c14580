/*
 * Contract for signing an account in and out, exposing login state, account data and callback
 * properties, plus the option struct and the callback delegate shapes used around it. The
 * interface has no access modifier, so it is internal to its assembly.
 */
using Evritra.Voice.DataModels.UI;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.EvritraID
{
    interface IEvritraIDInterface
    {
        void DisposeInstance();
        Task LoginEvritraID(Window owner=null);

        Task LogOutEvritraID();

        EvritraIDData EvritraID { get; set; }

        EvritraIDLoginStatus LoginStatus { get; set; }

        bool IsInitialized { get; set; }

        bool IsChinaEndPoint { get; set; }

        Action InitializedEvent { get; set; }

        Action<Uri, string, Action<EvritraIDData>> LogonUrlResponse { get; set; }

        Task Initialize();

        void RefreshToken();

        Action<string,int> LogInSuccessEvent { get; set; }
        Action<int> LogOutEvent { get; set; }
        string S_EvritraAppID { get; set; }
    }

    public enum EvritraIDLoginStatus
    {
        /// <summary>
        /// UnKnow is 0, so an unset status reads as unknown rather than offline.
        /// </summary>
        UnKnow = 0,
        OFFLINE = 1,
        ONLINE = 2
    }

    public struct LoginOptions
    {
        /// <summary>
        /// When the struct is default-constructed, its ints are zero, its strings null and the
        /// three IntPtr fields IntPtr.Zero.
        /// </summary>
        public int Portal;
        public string CustomPhotoFullPath;
        public string LoginTxt;
        public string RealmImg;
        public string MainColor;
        public string Hideqq;
        public string Hidesina;
        public string UserType;
        public string UAgreementTxt;
        public string UAgreementUrl;
        public int countdown;
        public int countdown_default_action;
        public int lang;
        public IntPtr preserve1;
        public IntPtr preserve2;
        public IntPtr preserve3;
        public int version;
    }
    /// <summary>
    /// The login callback takes a string and an error code, and the logout callback only an error
    /// code; these match the parameter shapes of LogInSuccessEvent and LogOutEvent.
    /// </summary>
    public delegate void LOGIN_CALLBACK(string st,int errorCode);
    public delegate void LOGOUT_CALLBACK(int errorCode);
}
