/*
 * Two uninstall view-model events: Show is 0 and Hide is 1.
 */
namespace Evritra.Voice.VoiceViewModel.Model
{
    public enum UWPUninstallViewModelEventType
    {
        Show,
        Hide
    }
}
