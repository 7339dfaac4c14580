/*
 * Names six appointment view-model events, valued 0 through 5 in order.
 */
namespace Evritra.Voice.VoiceViewModel.Model
{
    public enum AppointmentViewModelEventType
    {
        Show,
        Hide,
        Join,
        AFOR,
        CreateFollowUp,
        Reject
    }
}
