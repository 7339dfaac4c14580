/*
 * Names five media-card window events, valued 0 to 4 in order.
 */
namespace Evritra.Voice.VoiceViewModel.Model
{
    public enum MediaCardWindowEventType
    {
        ShowWindow,
        UpdateWebContent,
        ExcuteWebMethod,
        BringWindowToTop,
        CloseWindow
    }
}
