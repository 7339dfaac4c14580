/*
 * Names four robot window events, valued 0 through 3 by declaration order.
 */
namespace Evritra.Voice.VoiceViewModel.Model
{
    public enum RobotViewModelEventType
    {
        ShowWindow,
        HideWindow,
        UpdateWebContent,
        BringWindowToTop

    }

}
