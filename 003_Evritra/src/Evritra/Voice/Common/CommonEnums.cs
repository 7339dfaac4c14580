using System;
using System.Runtime.Serialization;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// A message content whose Content is serialised as text and restored to ContentType.
    /// </summary>
    public interface IContentData
    {
        Type ContentType { get; set; }

        object Content { get; set; }

        bool UnSerializable { get; set; }
    }

    public enum EngineCognitionStatus
    {
        None = 0,
        Started,
        Recognizing,
        Recognized,
        Stopped,
        Error,
    }

    /// <summary>
    /// The AI meeting results; the module clients' names (Res_*) and the controller's names share values.
    /// </summary>
    public enum AIMeetingReVal
    {
        Failed = 0,
        FailedJoinMeetingDefault = Failed,
        Res_Default = Failed,
        Success = 1,
        SucceedJoinMeeting = Success,
        Res_Ok = Success,
        NoOnlineMeeting = 2,
        Res_NoMeeting = NoOnlineMeeting,
        PossibleSeveralMeetingAndNoMatchOne = 3,
        Res_Multiple = PossibleSeveralMeetingAndNoMatchOne,
        IsAfor = 4,
    }

    /// <summary>
    /// The audio sources of a speech session.
    /// </summary>
    public enum InputSourceType
    {
        NON = 0,
        MIC = 1,
        SPEAKER = 2,
        BOTH = 3,
    }

    public enum AppType
    {
        Win32 = 0,
        Desktop = Win32,
        DesktopApp = Win32,
        UWP = 1,
        UniversalApp = UWP,
        Office,
        WebSite,
        Folder,
        Systempage,
    }

    /// <summary>
    /// The nShowCmd values of ShellExecute.
    /// </summary>
    public enum ShowCommands
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_NORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOWMAXIMIZED = 3,
        SW_MAXIMIZE = 3,
        SW_SHOWNOACTIVATE = 4,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_SHOWMINNOACTIVE = 7,
        SW_SHOWNA = 8,
        SW_RESTORE = 9,
        SW_SHOWDEFAULT = 10,
        SW_FORCEMINIMIZE = 11,
    }

    /// <summary>
    /// The content types that the service sends to the main client's view models.
    /// </summary>
    public enum ServiceType
    {
        ServiceTypeUnknown = 0,
        TP_WEATHER,
        TP_WIKI,
        Dialogue,
        Help,
        HelpUrl,
        Url,
        KGMusic,
        AIMeeting,
        MediaCard,
        AppControl,
    }

    /// <summary>
    /// The state of the interactive console session. The service's names (NormalUser, Locked)
    /// and NativeHelper's (Desktop, LockScreen_LoggedIn) share values.
    /// </summary>
    public enum LogonState
    {
        LockScreen_NoLoggedIn = 0,
        Desktop = 1,
        NormalUser = Desktop,
        LockScreen_LoggedIn = 2,
        Locked = LockScreen_LoggedIn,
        AdminUser = 3,
    }

    public enum FileType
    {
        Word = 0,
        Excel,
        PowerPoint,
        PPT = PowerPoint,
        Txt,
        Notepad = Txt,
    }

    /// <summary>
    /// WMI classes read by WindowHelper.
    /// </summary>
    public enum WindowsAPIType
    {
        Win32_ComputerSystemProduct,
    }

    /// <summary>
    /// WMI property names read by WindowHelper.
    /// </summary>
    public enum WindowsAPIKeys
    {
        Version,
    }
}
