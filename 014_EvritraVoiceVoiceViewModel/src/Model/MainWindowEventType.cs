/*
 * Lists thirteen main-window event kinds, valued 0 to 12 by declaration order, so inserting a
 * member renumbers every later one.
 */
namespace Evritra.Voice.VoiceViewModel.Model
{
    public enum MainWindowEventType
    {
        RefreshSoftwareHotKey,
        CloseClient,
        ShowOOBE,
        ShowOOBEFromSettings,
        ReconnectToService,
        ShowNotifyIconContextMenu,
        ShowNotifyIcon,
        ChangeNotifyIcon,
        ChangeNotifyIconContentxMenu,
        ChangeNotifyIconTextLeftBtn,
        ChangeNotifyIconTextRightBtn,
        ChangeModuleFeatures,
        UWPAutoUpdateSettingChanged
    }
}
